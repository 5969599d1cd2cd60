/*
 * Runs an installer's steps and then a caller's steps in one program. First it writes a plug-in
 * entry under the root registry key, copies SamplePlugin.dll into a "sample" subfolder of the base
 * folder, and saves a blank icon named for the current theme and DPI. Only then does it create the
 * hosts, so they can find these items. A service host loads plug-ins and is handed a session-logon
 * change. A slide-menu host loads menus. An AppHost lists the registered applications, forwards
 * menu updates to a handler, creates menu instances and looks one up by ID.
 */
using System;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.ServiceProcess;
using System.Threading;
using Microsoft.Win32;
using Framework.Host;
using Framework.Library;
using Framework.Library.Constant;
using Framework.Library.Enum;
using Framework.Utility;

namespace Sample
{
    /// <summary>
    /// Does a caller's part: registers SamplePlugin as an installer would, then calls each public member of PluginHost and AppHost
    /// </summary>
    class Program
    {
        static void Main()
        {
            string icons = Path.Combine(Helper.BaseFolder, "icons");
            Directory.CreateDirectory(icons);
            // CreateSubKey opens the key if it already exists, so a second run overwrites the same
            // values. Writing under HKEY_LOCAL_MACHINE needs administrator rights on Windows.
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(RootKeyConstant.ETFRegistryRootKey + @"\Plugins\sample"))
            {
                key.SetValue(APRegistryValue.AppIcon, icons);
                key.SetValue(APRegistryValue.AppName, "Sample");
                key.SetValue(APRegistryValue.ID, 1);
                key.SetValue(APRegistryValue.Order, 1);
                key.SetValue(APRegistryValue.ServicePluginAssembly, "SamplePlugin");
                // Written as a literal because APRegistryValue has no constant for this value
                // name.
                key.SetValue("ServicePluginClass", "SamplePlugin.SampleService");
                key.SetValue(APRegistryValue.HasMenu, 1);
                key.SetValue(APRegistryValue.MenuPluginAssembly, "SamplePlugin");
                key.SetValue(APRegistryValue.MenuPluginClass, "SamplePlugin.SampleMenu");
            }
            // The folder is the plug-in key name and the file is ServicePluginAssembly plus
            // ".dll". The tests expect the same layout.
            string plugin = String.Format(@"{0}\sample\SamplePlugin.dll", Helper.BaseFolder);
            Directory.CreateDirectory(Path.GetDirectoryName(plugin));
            // Overwrite is on, so a rerun replaces the earlier copy instead of throwing. The
            // source DLL must sit beside this program.
            File.Copy(Path.Combine(Helper.BaseFolder, "SamplePlugin.dll"), plugin, true);
            string style = eAPHelper.GetCurrentUITheme() == UIStyle.Consumer ? "consumer" : "commercial";
            string dpi = eAPHelper.GetDPISetting() == DPISetting.D120 ? "D120" : "D96";
            // With the commercial theme at 96 DPI this saves sample_commercial_D96_N.png. The 32
            // by 32 bitmap is blank; it only has to exist.
            new Bitmap(32, 32).Save(String.Format(@"{0}\sample_{1}_{2}_N.png", icons, style, dpi));

            PluginHost service = new PluginHost(PluginHost.HOSTTYPE.Service);
            service.InitiatePlugins(null);
            Console.WriteLine("Service plug-ins: {0}", service.Plugins.Count);
            // The service control manager makes it; its constructor is internal
            SessionChangeDescription change = (SessionChangeDescription)Activator.CreateInstance(typeof(SessionChangeDescription),
                BindingFlags.NonPublic | BindingFlags.Instance, null, new object[] { SessionChangeReason.SessionLogon, 1 }, null);
            // SampleService prints the logon reason and session 1.
            service.BroadcastSessionChangeEvent(change);

            PluginHost menus = new PluginHost(PluginHost.HOSTTYPE.SlideMenu);
            menus.InitiatePlugins(null);
            Console.WriteLine("Slide menu plug-ins: {0}", menus.Menus.Count);

            AppHost appHost = new AppHost();
            foreach (Application app in appHost.ApplicationsCollection)
            {
                Console.WriteLine("Application {0}: ID={1} Order={2} HasMenu={3} MenuPluginClass={4}", app.AppName, app.ID, app.Order, app.HasMenu, app.MenuPluginClass);
            }
            // Subscribed before InitMenuPluginInstance so the update SampleMenu raises after 500
            // ms is caught.
            appHost.OnAppUpdate += (sender, args) => Console.WriteLine("OnAppUpdate from {0}: ID={1} {2}", sender, args.ID, String.Join(",", args.UpdateObjects));
            appHost.InitMenuPluginInstance();
            Thread.Sleep(1000); // SampleMenu raises OnUpdateMenu a moment after it is made
            // ID 1 is the value written to the registry above.
            Console.WriteLine("FindApplicationFromID(1): {0}", appHost.FindApplicationFromID(1).AppName);
        }
    }
}
