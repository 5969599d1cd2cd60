/*
 * Path under HKEY_LOCAL_MACHINE that holds host settings and the Plugins subkey.
 */
namespace Framework.Library.Constant
{
    public static class RootKeyConstant
    {
        public const string ETFRegistryRootKey = @"SOFTWARE\ETF";
    }
}
