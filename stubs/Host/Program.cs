// Stand-in for the Silverlight plug-in host, as a program: it starts the licence-server stand-in
// (and points web requests at it), does the host's part for the application (creates App, raises
// Startup, shows RootVisual), then takes typed commands from standard input until quit.
using System;
using PluginHost;

static class Program
{
    static int Main()
    {
        LicenseServer.Start();
        Driver.Start(new UnderGradFlash.App());
        Driver.RunInput(Console.In);
        return 0;
    }
}
