/*
 * Tests printing, where no page is printed until a set is selected. Six stored cards plus one
 * added text card print four cards a page, each front beside its back. Card(i) builds the stored
 * XML of a card with front Qi and back Ai.
 */
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace UnderGradFlash.Tests
{
    public class PrintTests : ProgramTest
    {
        static string Card(int i)
        {
            return "<C xmlns='http://SytaZo.ZFlash'><W/><IG/><B/><IG><FG/><Text xmlns=''><P><R>Q" + i + "</R></P></Text></IG>"
                + "<F><FG/><Text xmlns=''><P><R>A" + i + "</R></P></Text></F></C>";
        }

        [Fact]
        public void SelectedSetPrintsFourCardsAPageFrontBesideBack()
        {
            using (var writer = new StreamWriter(Storage.MainStorage.OpenFileForWriting(Global.DataFileName)))
                writer.Write("<UnderGradFlash><CardGroup Name='G'><CardSet Name='S'>" + string.Concat(Enumerable.Range(1, 6).Select(Card)) + "</CardSet></CardGroup></UnderGradFlash>");
            Start();
            Run("click btnPrint");
            // No set is selected yet, so nothing is printed.
            Assert.DoesNotContain("[printed page", Output.ToString());
            Run("click S", "click BtnAddCard", "click \"Text Box\"");
            // The new card's text box is reached through the host id of the first RichTextBox on
            // screen.
            Run("type #" + Regex.Match(Screen(), @"\[(\d+)\] RichTextBox").Groups[1].Value + " Lyon", "click btnPrint");
            var printed = Output.ToString().Substring(Output.ToString().IndexOf("[printed page"));
            // Keeps only page headings, card slots and card texts: seven cards fill page 1 with
            // four and page 2 with three, leaving its fourth slot empty.
            var lines = Regex.Matches(printed, @"\[printed page \d|card\dfront|card\dback|""([QA]\d|Lyon)""").Select(m => m.Value);
            Assert.Equal("[printed page 1 card1front \"Q1\" card1back \"A1\" card2front \"Q2\" card2back \"A2\" card3front \"Q3\" card3back \"A3\" card4front \"Q4\" card4back \"A4\" "
                + "[printed page 2 card1front \"Q5\" card1back \"A5\" card2front \"Q6\" card2back \"A6\" card3front \"Lyon\" card3back card4front card4back", string.Join(" ", lines));
        }
    }
}
