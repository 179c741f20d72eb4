/*
 * Holds name, GUID and version string constants in their own namespace.
 */
namespace Extended_Scales
{
    public static class PluginInfo
    {
        public const string PLUGIN_GUID = "Extended Scales";
        public const string PLUGIN_NAME = "Extended Scales";
        public const string PLUGIN_VERSION = "1.0.0";
    }
}
