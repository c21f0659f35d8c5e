using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Printing;

namespace UnderGradFlash
{
    /// <summary>
    /// Prints card sets, four cards a page (Print4), each front beside its back, while showing
    /// the progress.
    /// </summary>
    public partial class PrintProgress : ChildWindow
    {
        const int CardsPerPage = 4;

        public PrintProgress()
        {
            InitializeComponent();
        }

        public void PrintCardSets(List<CardSet> cardSets)
        {
            var cards = cardSets.SelectMany(s => s.Cards).ToList();
            if (cards.Count == 0)
            {
                Close();
                return;
            }
            // Pending edits are saved first, so the faces read from storage show them.
            App.Instance.Save(false);
            ProgressBar.Maximum = cards.Count;
            var printed = 0;
            var document = new PrintDocument();
            document.PrintPage += (s, e) =>
            {
                var page = new Print4();
                for (var i = 1; i <= CardsPerPage && printed < cards.Count; i++, printed++)
                {
                    ((ContentControl)page.FindName("card" + i + "front")).Content = cards[printed].FrontFace.GetCanvas();
                    ((ContentControl)page.FindName("card" + i + "back")).Content = cards[printed].BackFace.GetCanvas();
                }
                ProgressBar.Value = printed;
                e.PageVisual = page;
                e.HasMorePages = printed < cards.Count;
            };
            document.EndPrint += (s, e) => Close();
            document.Print("Cards");
        }
    }
}
