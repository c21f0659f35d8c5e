using System;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Windows;
using PluginHost;
using UnderGradFlash;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace UnderGradFlash.Tests
{
    /// <summary>
    /// Starts the program behind the licence check, with empty storage of its own, and drives it
    /// through the host's typed commands.
    /// </summary>
    public abstract class ProgramTest
    {
        static readonly string data = Path.Combine(Path.GetTempPath(), "ugf-tests-" + Environment.ProcessId);

        protected StringWriter Output = new StringWriter();

        static ProgramTest()
        {
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", data);
            LicenseServer.Start();
        }

        protected ProgramTest()
        {
            IsolatedStorageFile.GetUserStoreForApplication().Remove();
            if (Directory.Exists(data))
                Directory.Delete(data, true);
            Start();
        }

        protected App App { get; private set; }

        /// <summary>
        /// A new start of the program, up to (not through) the licence check.
        /// </summary>
        protected void Start()
        {
            Output = new StringWriter();
            Driver.Output = Output;
            Driver.Reset();
            Settings.Instance.Reload();
            App = new App();
            App.ShowMainPage();
            Driver.Pump(0);
        }

        /// <summary>
        /// Runs typed commands, failing on any error the host reports.
        /// </summary>
        protected void Run(params string[] commands)
        {
            foreach (var command in commands)
            {
                Driver.Run(command);
                Assert.DoesNotContain("[error]", Output.ToString());
            }
        }

        /// <summary>
        /// The screen as the host prints it.
        /// </summary>
        protected string Screen()
        {
            var before = Output.ToString().Length;
            Driver.Show();
            return Output.ToString().Substring(before);
        }

        protected T Find<T>(string target) where T : UIElement
        {
            var element = Driver.Find(target) as T;
            Assert.NotNull(element);
            return element;
        }
    }
}
