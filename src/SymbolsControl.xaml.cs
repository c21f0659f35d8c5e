/*
 * Symbol picker hosted in a Popup that the user can drag by its body: pressing the left button
 * records the pointer and captures the mouse, each move shifts the Popup's offsets by the pointer
 * delta, and release ends the drag. Picking a list item passes it to Command.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Controls.Primitives;

namespace UnderGradFlash
{
    public partial class SymbolsControl : UserControl
    {
        /// <summary>
        /// Pointer position at the last drag step, relative to the root; null while no drag is in
        /// progress.
        /// </summary>
        Point? _lastCenterPositionOnTarget;
        public ICommand Command { get; set; }

        public SymbolsControl()
        {
            InitializeComponent();
        }


        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            (Parent as Popup).IsOpen = false;
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            if (_lastCenterPositionOnTarget.HasValue)
            {
                var popup = Parent as Popup;
                var position = e.GetPosition(null);
                // Example: a previous point of (100,50) and a current one of (110,45) move the
                // popup 10 right and 5 up.
                popup.HorizontalOffset += position.X - _lastCenterPositionOnTarget.Value.X;
                popup.VerticalOffset += position.Y - _lastCenterPositionOnTarget.Value.Y;
                _lastCenterPositionOnTarget = position;
            }
        }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            _lastCenterPositionOnTarget = e.GetPosition(null);
            CaptureMouse();
        }

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            _lastCenterPositionOnTarget = null;
        }

        private void ListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if(e.AddedItems.Count > 0)
                this.Command.Execute(e.AddedItems[0]);
        }
    }
}
