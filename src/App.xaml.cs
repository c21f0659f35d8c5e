using System.Linq;
using System.Windows;

namespace UnderGradFlash
{
    public partial class App : Application
    {
        public App()
        {
            Startup += Application_Startup;
            InitializeComponent();
        }

        public static App Instance
        {
            get { return (App)Current; }
        }

        public MainPage MainPage { get; private set; }

        public MainContent MainContent
        {
            get { return MainPage.MainContent; }
        }

        void Application_Startup(object sender, StartupEventArgs e)
        {
            ShowMainPage();
            var licenseCode = new LicenseCode();
            if (!licenseCode.isValidLicense())
                licenseCode.Show();
        }

        /// <summary>
        /// The steps of the start before the licence check: the main page, the stored card groups
        /// and the offer to load linked images.
        /// </summary>
        public void ShowMainPage()
        {
            MainPage = new MainPage();
            RootVisual = MainPage;
            MainContent.StorageBrowser.Load();
            LinkedImagesCheck.Check();
        }

        /// <summary>
        /// Writes every changed item and the data file; shutdown then ends the program.
        /// </summary>
        public void Save(bool shutdown)
        {
            foreach (var item in ModifiedItemsContainer.Items.ToList())
            {
                ((ISerialization)item).Save();
                ((EditingBase)item).IsDirty = false;
            }
            Storage.Save();
            MainContent.StorageBrowser.ClearDirtyCardGroups();
            ModifiedItemsContainer.Items.Clear();
            if (shutdown)
                Shutdown();
        }

        public void Shutdown()
        {
            MainWindow.Close();
        }

        public void SaveAndShutdown()
        {
            Save(true);
        }
    }
}
