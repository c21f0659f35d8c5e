/*
 * Splits a parent Grid between a top pane view in row 0 and a bottom one in row 2, and lets the
 * user collapse them into one tabbed area. OnApplyTemplate fetches the template's pin checkbox and
 * tab buttons, finds both panes by grid row and wires their events, so it must run before any
 * handler. Checking the pin, by click or when the bottom pane is dragged to zero height, moves the
 * bottom pane into row 0 hidden and shows a right tab that swaps the visible pane. Unchecking puts
 * both panes back.
 */
namespace UnderGradFlash
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Input;

    public class PaneSplitter : GridSplitter
    {
        public static readonly DependencyProperty OrientationProperty;
        CheckBox maximizePin;
        /// <summary>
        /// Bottom row height saved by a maximizing click and reapplied on restore; null until the
        /// first such click.
        /// </summary>
        GridLength? restoreHeight;
        RadioButton leftTab;
        RadioButton splittedTab;
        RadioButton rightTab;
        PaneView topPane;
        PaneView bottomPane;
        /// <summary>
        /// When set, bottomPane_SizeChanged skips exactly one size change and then clears the flag.
        /// </summary>
        bool ignoreSizeChange;

        static PaneSplitter()
        {
            OrientationProperty = DependencyProperty.Register("Orientation", typeof(Orientation), typeof(GridSplitter), new PropertyMetadata(Orientation.Vertical, OrientationPropertyChanged));
        }

        public Orientation Orientation
        {
            get => (Orientation)GetValue(OrientationProperty);
            set => SetValue(OrientationProperty, value);
        }

        static void OrientationPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            PaneSplitter paneSplitter = (PaneSplitter)d;
            paneSplitter.OnOrientationChanged((Orientation)e.NewValue);
        }

        public void OnOrientationChanged(Orientation o)
        {
        }

        public override void OnApplyTemplate()
        {
            // Template parts are cast directly, so a template without any of these names, or with
            // other control types, throws here.
            this.maximizePin = (CheckBox)(base.GetTemplateChild("MaximizePin"));
            this.maximizePin.Click += new RoutedEventHandler(maximizePin_Click);
            this.leftTab = (RadioButton)(base.GetTemplateChild("LeftTab"));
            this.splittedTab = (RadioButton)(base.GetTemplateChild("SplittedTab"));
            this.rightTab = (RadioButton)(base.GetTemplateChild("RightTab"));
            this.leftTab.IsChecked = true;

            // Throws if the splitter is not inside a Grid. Only PaneView children in rows 0 and 2
            // are taken; if several share a row, the last one wins.
            foreach (UIElement element in this.Parent.Children)
            {
                FrameworkElement child = (FrameworkElement)element;
                PaneView paneView = child as PaneView;

                if (paneView != null)
                {

                    int row = Grid.GetRow(child);
                    if (row == 0)
                    {
                        this.topPane = paneView;
                        child.MouseLeftButtonDown += new MouseButtonEventHandler(topPane_MouseLeftButtonDown);
                        this.topPane.SizeChanged += new SizeChangedEventHandler(topPane_SizeChanged);
                    }
                    else if (row == 2)
                    {
                        this.bottomPane = paneView;
                        this.bottomPane.SizeChanged += new SizeChangedEventHandler(bottomPane_SizeChanged);
                        child.MouseLeftButtonDown += new MouseButtonEventHandler(bottomPane_MouseLeftButtonDown);
                    }
                }
            }

            this.rightTab.Click += new RoutedEventHandler(rightTab_Click);
            this.leftTab.Click += new RoutedEventHandler(leftTab_Click);
            // These handlers also run when IsChecked is set in code. Click, wired above, runs only
            // on a user click, so only a click saves or resets the row height.
            this.maximizePin.Checked += new RoutedEventHandler(maximizePin_Checked);
            this.maximizePin.Unchecked += new RoutedEventHandler(maximizePin_Unchecked);
        }

        new Grid Parent
        {
            get
            {
                return base.Parent as Grid;
            }
        }

        /// <summary>
        /// Any resize of the top pane while maximized unchecks the pin and restores the split
        /// layout, without touching the row height.
        /// </summary>
        void topPane_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (this.maximizePin.IsChecked == true)
                this.maximizePin.IsChecked = false;
        }

        void maximizePin_Unchecked(object sender, RoutedEventArgs e)
        {
            this.rightTab.Visibility = Visibility.Collapsed;
            this.splittedTab.Visibility = Visibility.Visible;
            // The split tab takes over the right tab's selection, so a choice of the bottom pane
            // survives the restore.
            this.splittedTab.IsChecked = this.rightTab.IsChecked;
            this.topPane.Visibility = Visibility.Visible;
            this.bottomPane.Visibility = Visibility.Visible;
            Grid.SetRow(this.bottomPane, 2);
        }

        void maximizePin_Checked(object sender, RoutedEventArgs e)
        {
            // Row 0 now holds both panes in one cell; the bottom pane stays hidden until the right
            // tab is clicked.
            Grid.SetRow(this.bottomPane, 0);
            this.leftTab.IsChecked = true;
            this.rightTab.Visibility = Visibility.Visible;
            this.splittedTab.Visibility = Visibility.Collapsed;
            this.bottomPane.Visibility = Visibility.Collapsed;
        }

        void leftTab_Click(object sender, RoutedEventArgs e)
        {
            // Acts only while maximized; in the split layout both panes stay visible.
            if (this.maximizePin.IsChecked == true)
            {
                this.topPane.Visibility = Visibility.Visible;
                this.bottomPane.Visibility = Visibility.Collapsed;
            }
        }

        void rightTab_Click(object sender, RoutedEventArgs e)
        {
            this.topPane.Visibility = Visibility.Collapsed;
            this.bottomPane.Visibility = Visibility.Visible;
        }

        void bottomPane_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (this.ignoreSizeChange)
            {
                this.ignoreSizeChange = false;
                return;
            }

            Size newSize = e.NewSize;
            Size oldSize = e.PreviousSize;

            // For example, a drag from 120 to 0 checks the pin from code. Click does not run, so
            // no height is saved. A null IsChecked is excluded.
            if (newSize.Height == 0 && oldSize.Height > 0 && this.maximizePin.IsChecked == false)
            {
                this.maximizePin.IsChecked = true;
            }
        }

        void Container_MaximizedChanged(object sender, RoutedEventArgs e)
        {
        }

        void maximizePin_Click(object sender, RoutedEventArgs e)
        {
            // Needs at least three row definitions; index 2 is the bottom pane's row.
            RowDefinition bottomRow = this.Parent.RowDefinitions[2];

            if (maximizePin.IsChecked == true)
            {
                this.restoreHeight = bottomRow.Height;
                bottomRow.Height = new GridLength(0);
            }

            else
            {
                // GridLength.Value is the numeric size. If none was saved, or it was 0, a
                // 100-pixel row is used; a height of 150 saved at maximize comes back as 150.
                if (this.restoreHeight == null || this.restoreHeight.Value.Value == 0)
                {
                    this.restoreHeight = new GridLength(100);
                }

                bottomRow.Height = this.restoreHeight.Value;
            }
        }

        void topPane_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            e.Handled = false;
            // Pressing inside a pane selects its tab, and the event stays unhandled for the pane
            // itself.
            this.leftTab.IsChecked = true;
        }

        void bottomPane_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            e.Handled = false;
            this.splittedTab.IsChecked = true;
        }
    }
}
