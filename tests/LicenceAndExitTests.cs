/*
 * Tests the licence window at start and the confirmations shown on closing. Tests that call
 * Driver.Start(new App()) pass through the licence window. The others use the main page that
 * ProgramTest opens. Store writes raw data to the program's storage, which the next Start loads.
 */
using System.IO;
using PluginHost;
using Xunit;

namespace UnderGradFlash.Tests
{
    public class LicenceAndExitTests : ProgramTest
    {
        void Store(string xml)
        {
            using (var writer = new StreamWriter(Storage.MainStorage.OpenFileForWriting(Global.DataFileName)))
                writer.Write(xml);
        }

        [Fact]
        public void LicenceServerRefusesTheCodeAndTheProgramEnds()
        {
            Driver.Start(new App());
            Assert.Contains("LicenseCode \"License Code\"", Screen());
            Run("type txtSerialNumber 0123456789-0123456789-0123456789-01");
            Assert.False(Find<System.Windows.Controls.Button>("OKButton").IsEnabled);
            // The wait gives the licence server's reply time to arrive before its message is
            // checked.
            Run("type txtSerialNumber 2", "click OKButton", "wait 5");
            Assert.Contains("[MessageBox] your license code is invalid. Please contact support.", Output.ToString());
            Assert.True(App.Instance.MainWindow.IsClosed);
        }

        [Fact]
        public void CancelOnTheLicenceWindowEndsTheProgram()
        {
            Driver.Start(new App());
            Run("click CancelButton");
            Assert.True(App.Instance.MainWindow.IsClosed);
            Assert.DoesNotContain("Confirmation", Output.ToString());
        }

        [Fact]
        public void ClosingWithNothingChangedAsksToConfirm()
        {
            // Escape and Cancel both dismiss the exit confirmation without closing, so it closes
            // twice while the program stays open.
            Run("click BtnClose", "key CancelButton Escape", "click BtnClose", "click CancelButton");
            Assert.False(App.MainWindow.IsClosed);
            // Splitting on the marker gives one more piece than it has occurrences, hence the
            // minus one.
            Assert.Equal(2, Output.ToString().Split("[window closed] ExitConfirmation").Length - 1);
            Run("click BtnClose", "click OkButton");
            Assert.True(App.MainWindow.IsClosed);
        }

        [Fact]
        public void ClosingAfterAChangeAsksToSave()
        {
            // A new group counts as a change, so closing asks to save instead; Escape and Cancel
            // both keep the program open.
            Run("click BtnNew", "click AssetBrowserMenuNewGroup", "click BtnClose", "key YesButton Escape", "click BtnClose", "click CancelButton");
            Assert.False(App.MainWindow.IsClosed);
            Assert.Equal(2, Output.ToString().Split("[window closed] ExitSaveConfirmation").Length - 1);
            Run("click BtnClose", "click NoButton");
            Assert.True(App.MainWindow.IsClosed);
            Start();
            // No closes without saving, so the new group is absent after the next start.
            Assert.DoesNotContain("AssetBrowserNewGroupName", Screen());

            Store("<UnderGradFlash><CardGroup Name='Group'/></UnderGradFlash>");
            Start();
            // Renaming a stored group is also a change; Yes saves it, so the new name shows after
            // the next start.
            Run("click Group", "click BtnRename", "type EditBox Renamed", "key EditBox Enter", "click BtnClose");
            Assert.Contains("[window opened] ExitSaveConfirmation", Output.ToString());
            Run("click YesButton");
            Assert.True(App.MainWindow.IsClosed);
            Start();
            Assert.Contains("\"Renamed\"", Screen());
        }

        [Fact]
        public void StartOffersToLoadLinkedImagesUntilTheUserSaysNoMore()
        {
            // One card links an image at a web address, so each start may offer to load it.
            Store("<UnderGradFlash><CardGroup Name='G'><CardSet Name='S'><C xmlns='http://SytaZo.ZFlash'><IG><FG/>"
                + "<Image xmlns='' Url='http://127.0.0.1:9/a.png'/></IG><F><FG/></F></C></CardSet></CardGroup></UnderGradFlash>");
            Start();
            // Ticking the box then Cancel does not stop the offer, nor does No alone; only the box
            // with No stops it at later starts.
            Run("click chkCheckLinkedImages", "click CancelButton");
            Start();
            Assert.Contains("[window opened] LinkedImagesCheck", Output.ToString());
            Run("click NoButton");
            Start();
            Assert.Contains("[window opened] LinkedImagesCheck", Output.ToString());
            Run("click chkCheckLinkedImages", "click NoButton");
            Start();
            Assert.DoesNotContain("LinkedImagesCheck", Output.ToString());
        }
    }
}
