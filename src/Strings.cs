namespace UnderGradFlash
{
    /// <summary>
    /// Looks up the application's strings by key.
    /// </summary>
    public static class Strings
    {
        public static string Get(string key)
        {
            return Resources.S.ResourceManager.GetString(key);
        }
    }
}
