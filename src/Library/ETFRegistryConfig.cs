/*
 * Reads host settings from the root key again on every access; nothing is cached. EnableLog is
 * true only if the key exists and EnableLog converts to a nonzero integer. A missing key or value
 * means off.
 */
using System;
using Microsoft.Win32;
using Framework.Library.Constant;

namespace Framework.Library
{
    public static class ETFRegistryConfig
    {
        /// <summary>
        /// Values under HKEY_LOCAL_MACHINE\SOFTWARE\ETF
        /// </summary>
        public static class HKLM
        {
            public static bool EnableLog
            {
                get
                {
                    using (RegistryKey key = Registry.LocalMachine.OpenSubKey(RootKeyConstant.ETFRegistryRootKey, false))
                    {
                        return key != null && Convert.ToInt32(key.GetValue("EnableLog", 0)) != 0;
                    }
                }
            }
        }
    }
}
