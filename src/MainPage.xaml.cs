using System.Windows.Controls;

namespace UnderGradFlash
{
    /// <summary>
    /// The application's page: its title bar over the main container, whose first child is the
    /// editor (play is shown above it).
    /// </summary>
    public partial class MainPage : UserControl
    {
        public MainPage()
        {
            InitializeComponent();
        }
    }
}
