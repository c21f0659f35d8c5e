// Stand-in for Silverlight platform services: the GPU query (System.Windows.Analytics), the
// application settings kept in isolated storage (System.IO.IsolatedStorage) and the browser's
// HTML decoding (System.Windows.Browser).
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Xml.Linq;

namespace System.Windows
{
    public sealed class GpuInformation
    {
        internal GpuInformation() { }

        public int DeviceId { get; internal set; }

        public int VendorId { get; internal set; }

        public string DriverVersion { get; internal set; }
    }

    /// <summary>The device query: this machine reports one GPU, with a non-zero device id.</summary>
    public class Analytics
    {
        public ReadOnlyCollection<GpuInformation> GpuCollection
        {
            // This stub always reports the same single GPU with fixed ids and driver version,
            // whatever the machine; Silverlight's Analytics.GpuCollection reports the machine's
            // own graphics devices.
            get { return new ReadOnlyCollection<GpuInformation>(new[] { new GpuInformation { DeviceId = 0x1111, VendorId = 0x1234, DriverVersion = "1.0" } }); }
        }
    }
}

namespace System.IO.IsolatedStorage
{
    /// <summary>Key/value settings of the application, written to a file of its isolated store by Save.</summary>
    public sealed class IsolatedStorageSettings
    {
        const string FileName = "__ApplicationSettings";
        static IsolatedStorageSettings applicationSettings;
        readonly Dictionary<string, object> values = new Dictionary<string, object>();

        public static IsolatedStorageSettings ApplicationSettings
        {
            get
            {
                if (applicationSettings == null)
                    applicationSettings = Read();
                return applicationSettings;
            }
        }

        /// <summary>Forgets the values read, so the next use reads the saved file again (a new start).</summary>
        internal static void Reset()
        {
            applicationSettings = null;
        }

        public object this[string key]
        {
            get { return values[key]; }
            set { values[key] = value; }
        }

        public void Add(string key, object value)
        {
            values.Add(key, value);
        }

        public bool Contains(string key)
        {
            return values.ContainsKey(key);
        }

        public bool Remove(string key)
        {
            return values.Remove(key);
        }

        public bool TryGetValue<T>(string key, out T value)
        {
            object o;
            if (values.TryGetValue(key, out o) && o is T)
            {
                value = (T)o;
                return true;
            }
            value = default(T);
            return false;
        }

        public void Save()
        {
            // Each value is written as an invariant-culture string with its type's full name, and
            // Read rebuilds it with Convert.ChangeType. In this stub only values of types that
            // Convert.ChangeType can make from a string come back after a new start. Silverlight's
            // settings serialize the whole object instead.
            var root = new XElement("Settings", values.Select(v => new XElement("Value", new XAttribute("Key", v.Key), new XAttribute("Type", v.Value.GetType().FullName), Convert.ToString(v.Value, CultureInfo.InvariantCulture))));
            using (var store = IsolatedStorageFile.GetUserStoreForApplication())
            using (var stream = store.CreateFile(FileName))
                root.Save(stream);
        }

        static IsolatedStorageSettings Read()
        {
            var settings = new IsolatedStorageSettings();
            using (var store = IsolatedStorageFile.GetUserStoreForApplication())
            {
                if (!store.FileExists(FileName))
                    return settings;
                using (var stream = store.OpenFile(FileName, FileMode.Open))
                    foreach (var v in XElement.Load(stream).Elements("Value"))
                        settings.values[(string)v.Attribute("Key")] = Convert.ChangeType(v.Value, Type.GetType((string)v.Attribute("Type")), CultureInfo.InvariantCulture);
            }
            return settings;
        }
    }
}

namespace System.Windows.Browser
{
    public static class HttpUtility
    {
        public static string HtmlDecode(string html)
        {
            return System.Net.WebUtility.HtmlDecode(html);
        }
    }
}
