/*
 * Hosts an editable card face: the Canvas property supplies a panel that is placed inside the
 * template's background canvas, and each child is registered with a DesignerController that
 * handles selection and dragging. Selection flows both ways: the controller's
 * SelectedElementChanged sets SelectedElement, whose property callback pushes the value back to
 * the controller and raises this control's own SelectedElementChanged event. Adding or removing
 * elements, first load, media opening or failing, image state changes, rich text edits and drags
 * all queue BuildThumbnail on the dispatcher. BuildThumbnail renders the background canvas and
 * hands the image to ThumbnailChanged subscribers. OnApplyTemplate must run before BuildThumbnail
 * or CanvasSize, since both read the template's canvasBackground.
 */
#pragma warning disable 1591

namespace UnderGradFlash
{
    using System;
    using System.Collections.Generic;
    using System.Threading;
    using System.Windows;
    using System.Windows.Browser;
    using System.Windows.Controls;
    using System.Windows.Data;
    using System.Windows.Input;
    using System.Windows.Media;
    using System.Windows.Media.Animation;
    using System.Windows.Resources;

    public class CardFaceDesigner : Control
    {
        /// <summary>
        /// Receives the newly selected element, which is null when the selection is cleared.
        /// </summary>
        public delegate void OnSelectedElementChangedDelegate(FrameworkElement elem);
        /// <summary>
        /// Receives the freshly rendered thumbnail of the card face.
        /// </summary>
        public delegate void OnThumbnailChanged(ImageSource imgSrc);

        /// <summary>
        /// Template part handed to the controller together with the template's canvas.
        /// </summary>
        private Viewbox viewbox;
        /// <summary>
        /// Template panel that holds the Canvas property value, carries the bound background colour
        /// and is the visual that thumbnails are rendered from.
        /// </summary>
        private Canvas canvasBackground;
        /// <summary>
        /// The template's own canvas, given to the controller; it is distinct from the Canvas
        /// dependency property.
        /// </summary>
        private Canvas canvas;
        /// <summary>
        /// Created in the constructor, so it exists before the template is applied and before any
        /// property callback runs.
        /// </summary>
        private DesignerController controller;
        private OnThumbnailChanged onThumbnailChanged;
        private OnSelectedElementChangedDelegate onSelectedElementChanged;

        /// <summary>
        /// Lock-free accessor: read the current delegate, build the combined one, and store it only
        /// if the field is still unchanged, otherwise retry, so concurrent add and remove calls
        /// never drop a handler.
        /// </summary>
        public event OnThumbnailChanged ThumbnailChanged
        {
            add
            {
                OnThumbnailChanged a, b;
                do
                {
                    a = this.onThumbnailChanged;
                    b = (OnThumbnailChanged)Delegate.Combine(a, value);
                }
                while (a != Interlocked.CompareExchange<OnThumbnailChanged>(ref this.onThumbnailChanged, b, a));
            }
            remove
            {
                OnThumbnailChanged a, b;
                do
                {
                    a = this.onThumbnailChanged;
                    b = (OnThumbnailChanged)Delegate.Remove(a, value);
                }
                while (a != Interlocked.CompareExchange<OnThumbnailChanged>(ref this.onThumbnailChanged, b, a));
            }
        }

        /// <summary>
        /// Uses the same compare-exchange retry loop as ThumbnailChanged.
        /// </summary>
        public event OnSelectedElementChangedDelegate SelectedElementChanged
        {
            add 
            {
                OnSelectedElementChangedDelegate a;
                OnSelectedElementChangedDelegate b;
                do
                {
                    a = this.onSelectedElementChanged;
                    b = (OnSelectedElementChangedDelegate)Delegate.Combine(a, value);
                }
                while (a != Interlocked.CompareExchange<OnSelectedElementChangedDelegate>(ref this.onSelectedElementChanged, b, a));
            }
            remove 
            {
                OnSelectedElementChangedDelegate a;
                OnSelectedElementChangedDelegate b;
                do
                {
                    a = this.onSelectedElementChanged;
                    b = (OnSelectedElementChangedDelegate)Delegate.Remove(a, value);
                }
                while (a != Interlocked.CompareExchange<OnSelectedElementChangedDelegate>(ref this.onSelectedElementChanged, b, a));
            }
        }

        /// <summary>
        /// The controller subscriptions are made before any element is added, so the first
        /// selection or drag is already forwarded.
        /// </summary>
        public CardFaceDesigner()
        {
            DefaultStyleKey = typeof(CardFaceDesigner);
            controller = new DesignerController();
            controller.SelectedElementChanged += Controller_OnSelectedElement;
            controller.SelectedObjectDragged += Controller_OnUpdatedLayout;
        }

        /// <summary>
        /// Defaults to false. The value is read only in OnApplyTemplate to pick the background
        /// binding, so a later change does not rebind it.
        /// </summary>
        public static readonly DependencyProperty IsCardFrontProperty = 
            DependencyProperty.Register("IsCardFront", typeof(bool), typeof(CardFaceDesigner), 
                new PropertyMetadata(false ,new PropertyChangedCallback(CardFaceDesigner.OnIsCardFrontChanged)));
        public bool IsCardFront
        {
            get 
            {
                return (bool)GetValue(IsCardFrontProperty);
            }
            set
            {
                SetValue(IsCardFrontProperty, value);
            }
        }

        private static void OnIsCardFrontChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
        }

        public static readonly DependencyProperty SelectedElementProperty =
            DependencyProperty.Register("SelectedElement", typeof(FrameworkElement), typeof(CardFaceDesigner), 
                new PropertyMetadata(null, new PropertyChangedCallback(CardFaceDesigner.OnSelectedElementChanged)));
        public FrameworkElement SelectedElement
        {
            get
            {
                return GetValue(SelectedElementProperty) as FrameworkElement;
            }
            set
            {
                SetValue(SelectedElementProperty, value);
            }
        }

        /// <summary>
        /// Dependency property callbacks run only when the value actually changes, so setting the
        /// same element again does nothing.
        /// </summary>
        private static void OnSelectedElementChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            CardFaceDesigner cardFaceDesign = obj as CardFaceDesigner;
            if (cardFaceDesign != null)
            {
                FrameworkElement elem = args.NewValue as FrameworkElement;
                if (cardFaceDesign.controller != null)
                    cardFaceDesign.controller.SelectedElement = elem;

                cardFaceDesign.OnSelectedElementChanged(
                    args.OldValue as FrameworkElement, 
                    args.NewValue as FrameworkElement
                );
            }
        }

        /// <summary>
        /// Subscribers are notified first. The ContentChanged hook then moves from the old
        /// RichTextBox to the new one, so only the selected rich text box triggers rebuilds; for
        /// example, selecting A then B unhooks A and hooks B, and clearing the selection unhooks B.
        /// </summary>
        private void OnSelectedElementChanged(FrameworkElement oldValue, FrameworkElement theValue)
        {
            if (this.onSelectedElementChanged != null)
                this.onSelectedElementChanged(theValue);

            RichTextBox rtbOld = oldValue as RichTextBox;
            if (rtbOld != null) rtbOld.ContentChanged -= rtbResponsive_ContentChanged;

            RichTextBox rtbNew = theValue as RichTextBox;
            if (rtbNew != null) rtbNew.ContentChanged += rtbResponsive_ContentChanged;
        }

        void rtbResponsive_ContentChanged(object sender, ContentChangedEventArgs e)
        {
            // Queued rather than run inline, so rendering happens after the current handler has
            // returned.
            this.Dispatcher.BeginInvoke(delegate
            {
                BuildThumbnail();
            });
        }

        void Image_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            this.Dispatcher.BeginInvoke(delegate
            {
                BuildThumbnail();
            });
        }
        
        public static readonly DependencyProperty CanvasProperty = 
            DependencyProperty.Register("Canvas", typeof(Canvas), typeof(CardFaceDesigner), 
                new PropertyMetadata(null, new PropertyChangedCallback(CardFaceDesigner.OnCanvasChanged)));
        public Canvas Canvas
        {
            get
            {
                return GetValue(CanvasProperty) as Canvas;
            }
            set
            {
                SetValue(CanvasProperty, value);
            }
        }

        private static void OnCanvasChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            CardFaceDesigner cardFaceDesign = obj as CardFaceDesigner;
            if (cardFaceDesign != null)
            {
                Canvas canvas = args.NewValue as Canvas;
                // Selection is cleared first so that nothing from the previous canvas stays
                // selected.
                cardFaceDesign.SelectedElement = null;
                // Before the template is applied there is no host panel. OnApplyTemplate adds the
                // canvas and registers its elements later in that case.
                if (cardFaceDesign.canvasBackground == null)
                    return;

                cardFaceDesign.canvasBackground.Children.Clear();
                if (canvas != null)
                {
                    cardFaceDesign.canvasBackground.Children.Add(canvas);

                    foreach (var child in canvas.Children)
                        cardFaceDesign.controller.Add(child as FrameworkElement);
                }
            }
        }
        
        /// <summary>
        /// Reads the background canvas's explicit Width and Height, which are NaN if never set; it
        /// needs the template to be applied.
        /// </summary>
        public Size CanvasSize { get { return new Size(canvasBackground.Width, canvasBackground.Height); } }

        public void UpdateSelectedElement()
        {
            controller.UpdateSelectedElement();
        }

        /// <summary>
        /// Handlers are attached before the element joins the tree, so its first Loaded, media or
        /// state event is caught. Each of those handlers removes itself after firing once. Requires
        /// Canvas to be non-null, and a rebuild is also queued right away.
        /// </summary>
        public void Add(FrameworkElement elem)
        {
            elem.Loaded += new RoutedEventHandler(Elem_Loaded);

            VideoPlayer.Page player = elem as VideoPlayer.Page;
            if (player != null)
            {
                player.MediaOpened += new RoutedEventHandler(player_MediaOpened);
                player.MediaFailed += new EventHandler<ExceptionRoutedEventArgs>(player_MediaFailed);
            }

            ImageAsset imageAsset = elem as ImageAsset;
            if (imageAsset != null)
            {
                imageAsset.StateChanged += imageAsset_StateChanged;
            }

            this.Canvas.Children.Add(elem);
            controller.Add(elem);

            this.Dispatcher.BeginInvoke(delegate
            {
                BuildThumbnail();
            });
        }

        /// <summary>
        /// One-shot: the handler unsubscribes, and the queued delegate later fits the image to the
        /// canvas size and rebuilds. The unsubscribe runs before that delegate because BeginInvoke
        /// returns immediately.
        /// </summary>
        void imageAsset_StateChanged(object sender, EventArgs e)
        {
            var imgAsset = sender as ImageAsset;
            this.Dispatcher.BeginInvoke(delegate
            {
                imgAsset.FitToSize(this.CanvasSize);
                this.BuildThumbnail();
            });
            imgAsset.StateChanged -= imageAsset_StateChanged;
        }

        void player_MediaFailed(object sender, ExceptionRoutedEventArgs e)
        {
            ((VideoPlayer.Page)sender).MediaFailed -= new EventHandler<ExceptionRoutedEventArgs>(player_MediaFailed);
            this.Dispatcher.BeginInvoke(delegate
            {
                BuildThumbnail();
            });
        }

        void player_MediaOpened(object sender, RoutedEventArgs e)
        {
            ((VideoPlayer.Page)sender).MediaOpened -= new RoutedEventHandler(player_MediaOpened);
            this.Dispatcher.BeginInvoke(delegate
            {
                BuildThumbnail();
            });
        }

        public void RemoveElement(FrameworkElement elem)
        {
            // Clears whatever is selected, even a different element, which also unhooks a selected
            // RichTextBox from ContentChanged.
            SelectedElement = null;
            Canvas.Children.Remove(elem);
            this.Dispatcher.BeginInvoke(delegate
            {
                BuildThumbnail();
            });
        }

        private void Elem_Loaded(object sender, RoutedEventArgs args)
        {
            ((FrameworkElement)sender).Loaded -= new RoutedEventHandler(Elem_Loaded);
            this.Dispatcher.BeginInvoke(delegate
            {
                BuildThumbnail();
            });
        }




        public override void OnApplyTemplate()
        {
            // Parts are cast directly. A part of the wrong type throws here, and a missing part
            // yields null that fails at first use.
            this.viewbox = (Viewbox)GetTemplateChild("viewbox");
            this.canvasBackground = (Canvas)GetTemplateChild("canvasBackground");
            this.canvas = (Canvas)GetTemplateChild("canvas");
            this.controller.SetCanvas(this.canvas, viewbox);
            MouseLeftButtonDown += new MouseButtonEventHandler(CardFaceDesigner_MouseLeftButtonDown);
            // Covers a Canvas that was set before the template existed, when OnCanvasChanged
            // returned early.
            if (this.Canvas != null) 
            {
                this.canvasBackground.Children.Add(this.Canvas);
                foreach (var child in this.Canvas.Children)
                    this.controller.Add(child as FrameworkElement);
            }

            Binding bg = new Binding();
            bg.Source = Settings.Instance;
            // The property on Settings.Instance is chosen once. For example, IsCardFront true
            // binds CardFrontBackground, and false binds CardBackBackground.
            bg.Path = new PropertyPath(IsCardFront ? "CardFrontBackground" : "CardBackBackground");
            this.canvasBackground.SetBinding(Panel.BackgroundProperty, bg);
        }

        void CardFaceDesigner_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Any left click that reaches this control clears the selection.
            this.SelectedElement = null;
        }


        public void BuildThumbnail()
        {
            // Forces pending measure and arrange so the render reflects the latest element
            // positions and sizes.
            this.canvasBackground.UpdateLayout();
            // Nothing is rendered when no one has subscribed to ThumbnailChanged.
            if (this.onThumbnailChanged != null)
            {
                this.onThumbnailChanged(CardThumbnail.RenderThumbnail(this.canvasBackground));
            }
        }

        private void Controller_OnSelectedElement(FrameworkElement elem)
        {
            // Going through the dependency property runs its callback, which raises
            // SelectedElementChanged and manages the RichTextBox hooks.
            this.SelectedElement = elem;
            
        }

        private void Controller_OnUpdatedLayout()
        {
            // Raised by the controller when the selected object is dragged; the rebuild is
            // deferred to the dispatcher like the others.
            this.Dispatcher.BeginInvoke(delegate
            {
                BuildThumbnail();
            });
        }

        private void Controller_ContentChanged(object sender, EventArgs e)
        {
            this.Dispatcher.BeginInvoke(delegate
            {
                BuildThumbnail();
            });
        }
    }
}
