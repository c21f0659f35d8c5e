/*
 * Provides an internal static Initialize entry point; its body currently performs no work.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Automation;
using System.Windows.Automation.Peers;

namespace RuntimeSupport
{
    internal class ModuleInitializer
    {
        private static bool initialized;

        internal static void Initialize()
        {
        }
    }
}
