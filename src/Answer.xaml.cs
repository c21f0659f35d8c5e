using System.Globalization;
using System.Windows;
using System.Windows.Controls;

namespace UnderGradFlash
{
    /// <summary>
    /// Asks the result of a card in autoplay: Incorrect or Correct in normal play, Fail, OK, Good
    /// or Excellent in spaced play.
    /// </summary>
    public partial class Answer : ChildWindow
    {
        public Answer(bool normalPlay)
        {
            InitializeComponent();
            GetAnswer = int.MinValue;
            NormalAnswers.Visibility = normalPlay ? Visibility.Visible : Visibility.Collapsed;
            SpacedAnswers.Visibility = normalPlay ? Visibility.Collapsed : Visibility.Visible;
        }

        /// <summary>
        /// -1 Incorrect, 0 Correct, 1 Fail, 2 OK, 3 Good, 4 Excellent; int.MinValue when the window
        /// closed without an answer.
        /// </summary>
        public int GetAnswer { get; private set; }

        private void AnswerButton_Click(object sender, RoutedEventArgs e)
        {
            GetAnswer = int.Parse((string)((Button)sender).Tag, CultureInfo.InvariantCulture);
            DialogResult = true;
        }
    }
}
