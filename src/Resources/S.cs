/*
 * Serves the application's text from the S resource set of this assembly; a key not in the
 * resources gives null.
 */
using System.Resources;

namespace UnderGradFlash.Resources
{
    /// <summary>
    /// The application's strings, read from S.resx.
    /// </summary>
    public static class S
    {
        /// <summary>
        /// Internal so that Strings.Get can look up any key by name, beside the two fixed
        /// properties.
        /// </summary>
        internal static readonly ResourceManager ResourceManager = new ResourceManager("UnderGradFlash.Resources.S", typeof(S).Assembly);

        public static string MSG_SURE_RESET_SETTINGS
        {
            get { return ResourceManager.GetString("MSG_SURE_RESET_SETTINGS"); }
        }

        public static string CONFIRM_RESET_SETTINGS
        {
            get { return ResourceManager.GetString("CONFIRM_RESET_SETTINGS"); }
        }
    }
}
