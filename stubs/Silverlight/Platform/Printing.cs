// Stand-in for Silverlight's printing (System.Windows.Printing). The printer is a device: each
// page is handed to the host, which prints it as text.
using System;
using System.Windows;

namespace System.Windows.Printing
{
    public sealed class PrintPageEventArgs : EventArgs
    {
        public UIElement PageVisual { get; set; }

        public bool HasMorePages { get; set; }
    }

    public sealed class EndPrintEventArgs : EventArgs
    {
    }

    public class PrintDocument
    {
        public event EventHandler<PrintPageEventArgs> PrintPage;

        public event EventHandler<EndPrintEventArgs> EndPrint;

        public void Print(string documentName)
        {
            var page = 0;
            PrintPageEventArgs args;
            do
            {
                args = new PrintPageEventArgs();
                if (PrintPage != null)
                    PrintPage(this, args);
                PluginHost.Driver.PrintPage(documentName, ++page, args.PageVisual);
            }
            while (args.HasMorePages);
            if (EndPrint != null)
                EndPrint(this, new EndPrintEventArgs());
        }
    }
}
