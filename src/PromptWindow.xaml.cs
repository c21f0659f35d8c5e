/*
 * Text prompt dialog: the caller sets Question before showing it and reads Answer after it closes.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace UnderGradFlash
{
    public partial class PromptWindow : ChildWindow
    {
        public PromptWindow()
        {
            InitializeComponent();
        }

        private void ChildWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // The XAML caption is replaced only when Question has visible text.
            if(!String.IsNullOrWhiteSpace(Question))        
                TxtBlockCaption.Text = Question;
        }

        public string Answer { get; private set; }
        public string Question { get; set; }

        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        protected override void OnClosed(EventArgs e)
        {
            // Answer is captured on every close, including Cancel, so callers should check
            // DialogResult first.
            this.Answer = TxtBox.Text;
            base.OnClosed(e);
        }
    }
}
