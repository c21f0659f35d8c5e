/*
 * Tests the settings window. Play mode and colours persist across starts, Cancel drops a pick, and
 * reset needs confirming. Backup points restore or delete data and pictures, and card formatting
 * writes font and size into the stored text runs. PickedColor reads the text of a colour box's
 * chosen item; MakeSet creates a group and a set.
 */
using System.IO;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Media;
using System.Xml.Linq;
using Xunit;

namespace UnderGradFlash.Tests
{
    public class SettingsTests : ProgramTest
    {
        string PickedColor(string picker)
        {
            return ((ComboBoxItem)Find<ComboBox>(picker).SelectedItem).Content.ToString();
        }

        void MakeSet()
        {
            Run("click BtnNew", "click AssetBrowserMenuNewGroup", "click BtnNew", "click AssetBrowserMenuNewSet");
        }

        [Fact]
        public void PlayModeAndColourChosenAreShownAfterANewStart()
        {
            Run("click BtnShowSettings", "click optPlaySpaced", "select FrontBkgndBrushStart Red", "click OKButton");
            Start();
            Run("click BtnShowSettings");
            Assert.True(Find<RadioButton>("optPlaySpaced").IsChecked);
            Assert.Equal("Red", PickedColor("FrontBkgndBrushStart"));
        }

        [Fact]
        public void CancelUndoesAPickAndResetShowsTheDefaultsOnlyWhenConfirmed()
        {
            Run("click BtnShowSettings", "click optPlaySpaced", "select BackBkgndBrushStart Blue", "click OKButton");
            Run("click BtnShowSettings", "select BackBkgndBrushStart Green", "click CancelButton");
            // Cancel dropped Green, so the back brush's first gradient stop is still Blue.
            Assert.Equal(Colors.Blue, ((LinearGradientBrush)Settings.Instance.CardBackBackground).GradientStops[0].Color);

            // "answer" gives the reply to the next confirmation; with Cancel the settings stay.
            Run("click BtnShowSettings", "answer Cancel", "click BtnResetSettings");
            Assert.Equal("Blue", PickedColor("BackBkgndBrushStart"));
            // A confirmed reset brings back normal play and a white back.
            Run("answer OK", "click BtnResetSettings");
            Assert.True(Find<RadioButton>("optPlayNormal").IsChecked);
            Assert.Equal("White", PickedColor("BackBkgndBrushStart"));
        }

        [Fact]
        public void RestoreBringsADeletedSetBackAndDeleteRemovesThePoint()
        {
            MakeSet();
            // The backup point holds the saved set, which is then deleted and saved.
            Run("click BtnSave", "click BtnBackup", "answer OK", "click BtnDelete", "click BtnSave");
            Assert.DoesNotContain("AssetBrowserNewSetName", Screen());

            Run("click BtnShowSettings", "select lbPoints 0", "click btnRestore");
            Assert.Contains("AssetBrowserNewSetName", Screen());

            // Deleting the only point empties the list.
            Run("click BtnShowSettings", "select lbPoints 0", "click btnDelete");
            Assert.Empty(Find<ListBox>("lbPoints").Items);
        }

        [Fact]
        public void RestoreBringsBackThePicturesOfThePoint()
        {
            var picture = Path.Combine(Global.PicturesFolder, "picture");
            // A three-byte picture is backed up and deleted; restoring the point brings it back at
            // full size.
            Storage.ImportFile(new MemoryStream(new byte[] { 1, 2, 3 }), "picture");
            Run("click BtnBackup");
            Storage.MainStorage.DeleteFile(picture);

            Run("click BtnShowSettings", "select lbPoints 0", "click btnRestore");
            Assert.Equal(3, Storage.MainStorage.GetFileSize(picture));
        }

        [Fact]
        public void FormatCardsSetsTheFontAndSizeOnTheTextOfEveryCard()
        {
            var file = Path.GetTempFileName();
            File.WriteAllText(file, "- Q1\nA1\n- Q2\nA2\n");
            MakeSet();
            Run("file " + file, "click BtnImport");
            Start();

            Run("click BtnShowSettings", "click Format cards", "select CBoxFonts Courier New", "select CBoxSizes 24", "click OKButton");
            Start();
            XDocument data;
            using (var stream = Storage.MainStorage.OpenFileForReading(Global.DataFileName))
                data = XDocument.Load(stream);
            var runs = data.Descendants("R").ToList();
            // Two cards with one run per face give four runs, each of which must carry the chosen
            // size and font.
            Assert.Equal(4, runs.Count);
            Assert.All(runs, r => Assert.Equal("24", (string)r.Attribute("Size")));
            Assert.All(runs, r => Assert.Equal("Courier New", (string)r.Attribute("Font")));
        }
    }
}
