/*
 * xUnit tests that drive AppHost and PluginHost against a real registry and real files. Each test
 * registers plug-in entries under the root key and copies this assembly into per-key folders, so
 * the hosts can load TestMenu, SleepingMenu and TestService from it. The constructor deletes the
 * root key and the log and creates the icons folder. Dispose removes files, the copied assemblies,
 * the log and the DPI value, so each test starts from the same state. The Plugin, Place and Icon
 * helpers build entries in the layout the hosts read.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.ServiceProcess;
using Framework.Host;
using Framework.Library;
using Framework.PluginInterface;
using Microsoft.Win32;
using Xunit;

namespace Framework.Tests
{
    // Plug-ins that the hosts load from copies of this assembly
    public class TestMenu : ISlideMenu
    {
        /// <summary>
        /// Virtual so SleepingMenu can report another ID and readiness.
        /// </summary>
        public virtual int ID { get { return 7; } }
        public virtual bool Ready { get { return true; } }
        public MenuType Type { get { return MenuType.Normal; } }
        public event UpdateHandler OnUpdateMenu;

        public void Raise()
        {
            var args = new UpdateEventArgs(ID);
            args.UpdateObjects.Add(UpdateObject.AnnouncementNumber);
            // With no subscriber the event is null and this throws, so call it only on a menu a
            // host has subscribed to.
            OnUpdateMenu(this, args);
        }
    }

    /// <summary>
    /// Reports ID 99 and not ready. The tests expect it to be found by its registry ID, not its own
    /// ID, and its updates not to be passed on.
    /// </summary>
    public class SleepingMenu : TestMenu
    {
        public override int ID { get { return 99; } }
        public override bool Ready { get { return false; } }
    }

    public class TestService : IServicePlugin
    {
        /// <summary>
        /// Records every change handed over, so a test can check each instance received exactly
        /// one.
        /// </summary>
        public List<SessionChangeDescription> Received = new List<SessionChangeDescription>();
        public int ID { get { return 1; } }
        public bool Ready { get { return true; } }
        public void HandleSessionChangeProc(SessionChangeDescription changeDescription) { Received.Add(changeDescription); }
    }

    public class HostTests : IDisposable
    {
        /// <summary>
        /// Paths relative to HKEY_LOCAL_MACHINE and HKEY_CURRENT_USER; Etf matches RootKeyConstant.
        /// </summary>
        const string Etf = @"SOFTWARE\ETF", Metrics = @"Control Panel\Desktop\WindowMetrics";
        /// <summary>
        /// Logger writes {BaseFolder}\{name}.log; the logging test reads this name.
        /// </summary>
        static readonly string LogFile = Path.Combine(Helper.BaseFolder, "ETFLogger.log");
        /// <summary>
        /// Static and built from a new GUID, so every test in one run shares one folder, and
        /// separate runs never share one.
        /// </summary>
        static readonly string Root = Path.Combine(Path.GetTempPath(), "etf-tests-" + Guid.NewGuid());
        readonly string icons = Path.Combine(Root, "icons");
        readonly List<string> placed = new List<string>();

        static HostTests()
        {
            // Under Mono this points the emulated registry store into Root. Setting it in the
            // static constructor means it is in place before any test touches Registry.
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(Root, "registry"));
        }

        public HostTests()
        {
            // With false, a missing key, as on the first test, does not throw.
            Registry.LocalMachine.DeleteSubKeyTree(Etf, false);
            Directory.CreateDirectory(icons);
            // File.Delete does nothing if the file is absent.
            File.Delete(LogFile);
        }

        public void Dispose()
        {
            // Deletes only files directly in Root. The non-recursive Directory.Delete below needs
            // icons to be empty.
            Array.ForEach(Directory.GetFiles(Root), File.Delete);
            Directory.Delete(icons);
            // Removes each copied assembly; the per-key folders stay.
            placed.ForEach(File.Delete);
            File.Delete(LogFile);
            using (var metrics = Registry.CurrentUser.OpenSubKey(Metrics, true))
            {
                // Removes the DPI value the icon test sets, so later tests read 96 DPI.
                metrics?.DeleteValue("AppliedDPI", false);
            }
        }

        /// <summary>
        /// Creates or opens Plugins\{key} and points AppIcon at the shared icons folder. Unless
        /// icon is false, it saves a width-1 {key}_commercial_N.png, the generic icon. Any non-null
        /// menuClass, even an empty one, sets HasMenu and copies this assembly to
        /// {BaseFolder}\{key}. The key is returned open, so callers can add values.
        /// </summary>
        RegistryKey Plugin(string key, string menuClass = null, bool icon = true)
        {
            var plugin = Registry.LocalMachine.CreateSubKey(Etf + @"\Plugins\" + key);
            plugin.SetValue("AppIcon", icons);
            if (icon)
            {
                Icon(key + "_commercial_N", 1);
            }
            if (menuClass != null)
            {
                plugin.SetValue("HasMenu", 1);
                plugin.SetValue("MenuPluginAssembly", "Framework.Tests");
                plugin.SetValue("MenuPluginClass", menuClass);
                Place(key);
            }
            return plugin;
        }

        string Place(string key)
        {
            var path = String.Format(@"{0}\{1}\Framework.Tests.dll", Helper.BaseFolder, key);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            // Overwrite is on, so placing the same key twice does not throw.
            File.Copy(typeof(HostTests).Assembly.Location, path, true);
            placed.Add(path);
            return path;
        }

        string Icon(string name, int width)
        {
            var path = String.Format(@"{0}\{1}.png", icons, name);
            // Assertions tell icons apart by width alone; the height is always 1.
            new Bitmap(width, 1).Save(path);
            return path;
        }

        /// <summary>
        /// One loadable menu, one with an empty class name, and one whose assembly Missing.dll does
        /// not exist.
        /// </summary>
        void RegisterMenus()
        {
            Plugin("good", typeof(TestMenu).FullName);
            Plugin("noclass", "");
            Plugin("nodll", typeof(TestMenu).FullName).SetValue("MenuPluginAssembly", "Missing");
        }

        [Fact]
        public void AppHostListsApplicationsByOrder()
        {
            // The constructor deleted the root key, so nothing is listed.
            Assert.Empty(new AppHost().ApplicationsCollection);

            var c = Plugin("c", typeof(TestMenu).FullName);
            c.SetValue("AppName", "Gamma");
            c.SetValue("AppNameImage", Icon("name", 5));
            c.SetValue("FilePath", Place("file"));
            c.SetValue("ID", 3);
            c.SetValue("Order", 30);
            c.SetValue("ServicePluginAssembly", "Svc");
            // Has no Order value; the test expects it to sort with Order 20, equal to its ID.
            Plugin("a").SetValue("ID", 20);
            var b = Plugin("b");
            b.SetValue("ID", 1);
            b.SetValue("Order", 10);
            // noicon has no commercial icon and nofolder has no AppIcon. The test expects neither
            // entry in the list of three.
            Plugin("noicon", icon: false).SetValue("ID", 4);
            Registry.LocalMachine.CreateSubKey(Etf + @"\Plugins\nofolder").SetValue("ID", 5);

            var apps = new AppHost().ApplicationsCollection;
            // Sorted by Order, giving b (10), a (20), c (30), whatever the IDs.
            Assert.Equal(new[] { 1, 20, 3 }, apps.Select(app => app.ID));
            Assert.Equal(new[] { 10, 20, 30 }, apps.Select(app => app.Order));
            Assert.Equal("Gamma", apps[2].AppName);
            Assert.Equal(5, apps[2].AppNameImage.Width);
            Assert.Equal(String.Format(@"{0}\file\Framework.Tests.dll", Helper.BaseFolder), apps[2].FilePath);
            // Svc becomes {BaseFolder}\c\Svc.dll; the file need not exist.
            Assert.Equal(String.Format(@"{0}\c\Svc.dll", Helper.BaseFolder), apps[2].ServicePluginAssemblyFilePath);
            Assert.True(apps[2].HasMenu);
            Assert.Equal(String.Format(@"{0}\c\Framework.Tests.dll", Helper.BaseFolder), apps[2].MenuPluginAssemblyFilePath);
            Assert.Equal(typeof(TestMenu).FullName, apps[2].MenuPluginClass);
            Assert.False(apps[1].HasMenu);
            // An entry without ServicePluginAssembly gives an empty path, not null.
            Assert.Equal("", apps[1].ServicePluginAssemblyFilePath);
        }

        [Fact]
        public void AppHostPicksIconsByStyleAndDpi()
        {
            Plugin("d");
            // Only the generic d_commercial_N icon exists, width 1.
            Assert.Equal(1, new AppHost().ApplicationsCollection.Single().CommercialAppImage.Width);
            Icon("d_commercial_D96_N", 2);
            // An icon for the current DPI, 96 with no AppliedDPI value, wins over the generic one.
            Assert.Equal(2, new AppHost().ApplicationsCollection.Single().CommercialAppImage.Width);
            Icon("d_commercial_D120_N", 3);
            Registry.CurrentUser.CreateSubKey(Metrics).SetValue("AppliedDPI", 120);
            // With AppliedDPI 120 the D120 icon, width 3, is chosen.
            Assert.Equal(3, new AppHost().ApplicationsCollection.Single().CommercialAppImage.Width);

            Registry.LocalMachine.CreateSubKey(Etf).SetValue("UIStyle", "Consumer");
            // Under the Consumer theme the entry disappears, since commercial icons don't count,
            // until a consumer icon exists.
            Assert.Empty(new AppHost().ApplicationsCollection);
            Icon("d_consumer_D120_N", 4);
            Icon("d_consumer_D120_H", 5);
            var images = new AppHost().ApplicationsCollection.Single().ConsumerAppImages;
            // Expected N (4), H (5), then N again (4) in the third slot.
            Assert.Equal(new[] { 4, 5, 4 }, images.Select(image => image.Width));
        }

        [Fact]
        public void AppHostLoadsMenuPluginsAndPassesOnTheirUpdates()
        {
            Plugin("m", typeof(TestMenu).FullName).SetValue("ID", 7);
            // Registered with ID 8, while the menu itself reports 99 and not ready.
            Plugin("s", typeof(SleepingMenu).FullName).SetValue("ID", 8);
            var host = new AppHost();
            var updates = new List<Tuple<object, UpdateEventArgs>>();
            // Subscribed before InitMenuPluginInstance so updates during it are captured.
            host.OnAppUpdate += (sender, args) => updates.Add(Tuple.Create(sender, args));

            host.InitMenuPluginInstance();
            var menu = (TestMenu)host.FindApplicationFromID(7).ISlideMenuObject;
            // Exactly one update comes during init: from the ready menu, with ID 7 and
            // AnnouncementNumber.
            var update = Assert.Single(updates);
            Assert.Same(menu, update.Item1);
            Assert.Equal(7, update.Item2.ID);
            Assert.Equal(UpdateObject.AnnouncementNumber, Assert.Single(update.Item2.UpdateObjects));
            // Lookup uses registry IDs, so the sleeping menu's own ID 99 finds nothing.
            Assert.Null(host.FindApplicationFromID(99));

            ((TestMenu)host.FindApplicationFromID(8).ISlideMenuObject).Raise();
            // The sleeping menu's Raise above added nothing; this one adds the second update.
            menu.Raise();
            Assert.Equal(2, updates.Count);
            Assert.Same(menu, updates[1].Item1);
        }

        [Fact]
        public void ServiceHostBroadcastsSessionChanges()
        {
            foreach (var key in new[] { "s1", "s2" })
            {
                var plugin = Plugin(key);
                plugin.SetValue("ServicePluginAssembly", "Framework.Tests");
                plugin.SetValue("ServicePluginClass", typeof(TestService).FullName);
                // Each key gets its own copy, so the host makes one TestService per entry.
                Place(key);
            }
            var host = new PluginHost(PluginHost.HOSTTYPE.Service);
            host.InitiatePlugins(null);
            Assert.Equal(2, host.Plugins.Count);

            // Its constructor is non-public, so reflection builds a logon change for session 3.
            var change = (SessionChangeDescription)Activator.CreateInstance(typeof(SessionChangeDescription),
                BindingFlags.NonPublic | BindingFlags.Instance, null, new object[] { SessionChangeReason.SessionLogon, 3 }, null);
            host.BroadcastSessionChangeEvent(change);
            // Every instance must hold exactly this one change.
            Assert.All(host.Plugins, plugin => Assert.Equal(change, Assert.Single(((TestService)plugin).Received)));
        }

        [Fact]
        public void MenuHostSkipsBrokenEntriesAndLoadsTheRest()
        {
            RegisterMenus();
            var host = new PluginHost(PluginHost.HOSTTYPE.SlideMenu);
            host.InitiatePlugins(null);
            // Both broken entries are skipped without throwing; only the good one loads.
            Assert.IsType<TestMenu>(Assert.Single(host.Menus));
        }

        [Fact]
        public void PluginHostLogsOnlyWhenEnabled()
        {
            RegisterMenus();
            var etf = Registry.LocalMachine.CreateSubKey(Etf);
            // Any nonzero integer turns logging on.
            etf.SetValue("EnableLog", 1);
            new PluginHost(PluginHost.HOSTTYPE.SlideMenu).InitiatePlugins(null);
            var log = File.ReadAllText(LogFile);
            // A missing assembly is logged as ERROR with the path where it was expected.
            Assert.Contains(String.Format(@"ERROR Unable to find {0}\nodll\Missing.dll", Helper.BaseFolder), log);
            Assert.Contains("INFO Succeed to create good menu plugin instance. ID=7 MenuType=Normal Ready=True", log);

            File.Delete(LogFile);
            // Both 0 and a missing value mean off, so neither run below may recreate the log.
            etf.SetValue("EnableLog", 0);
            new PluginHost(PluginHost.HOSTTYPE.SlideMenu).InitiatePlugins(null);
            etf.DeleteValue("EnableLog");
            new PluginHost(PluginHost.HOSTTYPE.SlideMenu).InitiatePlugins(null);
            Assert.False(File.Exists(LogFile));
        }
    }
}
