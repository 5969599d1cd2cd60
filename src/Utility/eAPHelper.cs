/*
 * Reads display preferences from the registry on every call, for use in picking icon variants. The
 * theme comes from the root key under HKEY_LOCAL_MACHINE; the DPI comes from the current user's
 * window metrics. A missing key or value falls back to Commercial and 96.
 */
using Microsoft.Win32;
using Framework.Library.Constant;
using Framework.Library.Enum;

namespace Framework.Utility
{
    public static class eAPHelper
    {
        /// <summary>
        /// "UIStyle" under HKEY_LOCAL_MACHINE\SOFTWARE\ETF: Consumer, else Commercial
        /// </summary>
        public static UIStyle GetCurrentUITheme()
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(RootKeyConstant.ETFRegistryRootKey, false))
            {
                object value = key != null ? key.GetValue("UIStyle", null) : null;
                return "Consumer".Equals(value) ? UIStyle.Consumer : UIStyle.Commercial;
            }
        }

        /// <summary>
        /// DPI that Windows applies to the display: 120, else 96
        /// </summary>
        public static DPISetting GetDPISetting()
        {
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(@"Control Panel\Desktop\WindowMetrics", false))
            {
                object value = key != null ? key.GetValue("AppliedDPI", null) : null;
                // Only an integer (DWORD) of exactly 120 counts. A string "120" or the value 144
                // both give D96.
                return value is int && (int)value == 120 ? DPISetting.D120 : DPISetting.D96;
            }
        }
    }
}
