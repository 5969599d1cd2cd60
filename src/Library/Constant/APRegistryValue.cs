/*
 * Names of the values in each plug-in's registry subkey. Both the writer, such as the sample
 * installer, and the readers use these constants, so they always agree on the exact spelling.
 */
namespace Framework.Library.Constant
{
    /// <summary>
    /// Value names under HKEY_LOCAL_MACHINE\SOFTWARE\ETF\Plugins\{plug-in}
    /// </summary>
    public static class APRegistryValue
    {
        public const string AppIcon = "AppIcon";
        public const string AppName = "AppName";
        public const string AppNameImage = "AppNameImage";
        public const string FilePath = "FilePath";
        public const string ID = "ID";
        public const string Order = "Order";
        public const string ServicePluginAssembly = "ServicePluginAssembly";
        public const string HasMenu = "HasMenu";
        public const string MenuPluginAssembly = "MenuPluginAssembly";
        public const string MenuPluginClass = "MenuPluginClass";
    }
}
