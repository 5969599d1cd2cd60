/*
 * Builds the list of installed applications from the Plugins subkeys under the root registry key,
 * loading each one's icons, name, paths and ordering, and can then create their menu plugins and
 * relay their updates. The constructor does all registry and file work through InitAppHost. Each
 * parsed Application is added to ApplicationsCollection and then placed by Sort, so the list stays
 * ordered by Order as it grows. Icon file names depend on the UI theme and DPI, which are read
 * once and cached in UIStyle, DPI and IconStyle. InitMenuPluginInstance must be called afterwards
 * to create the ISlideMenu objects; it wires their OnUpdateMenu to application_OnUpdateMenu, which
 * raises OnAppUpdate for listeners.
 */
using Framework.Library;
using Framework.Library.Constant;
using Framework.Library.Enum;
using Framework.PluginInterface;
using Framework.Utility;
using Microsoft.Win32;
using System;
using System.Collections.ObjectModel;
using System.Drawing;
using System.IO;
using System.Reflection;

namespace Framework.Host
{
    public class AppHost
    {
        /// <summary>
        /// Created lazily by ApplicationsCollection; all code in this class goes through that
        /// property, so it is never seen null here.
        /// </summary>
        private Collection<Application> applicationsCollection = null;

        /// <summary>
        /// Length of ConsumerAppImages: slot 0 holds the N icon, slot 1 the H icon and slot 2 the P
        /// icon.
        /// </summary>
        private readonly int ConsumerAppIconCount = 3;
        /// <summary>
        /// These three caches stay null until first read, so the theme and DPI are sampled once per
        /// AppHost and later changes are not seen.
        /// </summary>
        private string uiStyle = null;
        private string dpi = null;
        private string iconStyle = null;

        /// <summary>
        /// Raised once for each ready menu plugin during InitMenuPluginInstance, and again when a
        /// plugin reports an AnnouncementNumber change through application_OnUpdateMenu; the sender
        /// is the ISlideMenu instance.
        /// </summary>
        public event UpdateHandler OnAppUpdate;

        public AppHost()
        {
            // Registry reading and icon loading finish here, so the collection is complete and
            // sorted when the constructor returns; failures leave it partial or empty instead of
            // throwing.
            InitAppHost();
        }

        public Collection<Application> ApplicationsCollection
        {
            get
            {
                if (applicationsCollection == null)
                {
                    applicationsCollection = new Collection<Application>();
                }
                return applicationsCollection;
            }
        }
        
        private string UIStyle
        {
            get
            {
                if (uiStyle == null)
                {
                    // Any theme other than Consumer maps to "commercial".
                    uiStyle = eAPHelper.GetCurrentUITheme() == Framework.Library.Enum.UIStyle.Consumer ? "consumer" : "commercial";
                }
                return uiStyle;
            }
        }

        private string DPI
        {
            get
            {
                if (dpi == null)
                {
                    // Only D120 is distinguished; every other DPI setting uses the D96 icon set.
                    dpi = eAPHelper.GetDPISetting() == DPISetting.D120 ? "D120" : "D96";
                }
                return dpi;
            }
        }

        private string IconStyle
        {
            get
            {
                if (iconStyle == null)
                {
                    // Example: a Consumer theme at D120 gives "consumer_D120".
                    iconStyle = String.Format("{0}_{1}", UIStyle, DPI);
                }
                return iconStyle;
            }
        }

        /// <summary>
        /// Example: folder C:\Icons, appName P1, IconStyle "consumer_D120" and iconType N give
        /// C:\Icons\P1_consumer_D120_N.png.
        /// </summary>
        private string SwitchAppIcon(string folder, string appName, string iconType)
        {
            return String.Format("{0}\\{1}_{2}_{3}.png", folder, appName, IconStyle, iconType);
        }

        /// <summary>
        /// Fallback name without the DPI part, e.g. C:\Icons\P1_commercial_N.png; used only in the
        /// commercial branch when the theme- and DPI-specific file is missing.
        /// </summary>
        private string SwitchAppIcon_Default(string folder, string appName, string iconType)
        {
            return String.Format("{0}\\{1}_{2}_{3}.png", folder, appName, "commercial", iconType);
        }

        /// <summary>
        /// An entry is skipped when its key won't open, when its AppIcon value is missing or is not
        /// an existing directory, or when its required N icon can't be found. Optional values fall
        /// back to the defaults noted below.
        /// </summary>
        private void InitAppHost()
        {
            try
            {
                // Opened read-only; a missing key or zero subkeys leaves the collection empty, and
                // the outer catch swallows anything thrown while opening or enumerating.
                RegistryKey pluginEntry = Registry.LocalMachine.OpenSubKey(String.Format("{0}\\Plugins", RootKeyConstant.ETFRegistryRootKey), false);
                if (pluginEntry == null)
                {
                    return;
                }

                string[] subkeyNames = pluginEntry.GetSubKeyNames();
                if (subkeyNames.Length == 0)
                {
                    return;
                }

                // add to applicationsCollection
                int index = 0;
                // index counts only applications actually added, so it always equals the position
                // of the newest item for Sort; skipped entries don't advance it.
                foreach (var name in subkeyNames)
                {
                    try
                    {
                        // The subkey name is also used as appName in icon file names and as the
                        // folder name under Helper.BaseFolder.
                        RegistryKey plugin = Registry.LocalMachine.OpenSubKey(String.Format("{0}\\Plugins\\{1}", RootKeyConstant.ETFRegistryRootKey, name));
                        if (plugin == null)
                        {
                            continue;
                        }
                        Application app = new Application();

                        // Application folder
                        var folderValue = plugin.GetValue(APRegistryValue.AppIcon, null);
                        // The AppIcon value holds the icon folder, not an icon file.
                        if (folderValue == null)
                        {
                            continue;
                        }

                        // Icon
                        string folder = folderValue.ToString();
                        if (!Directory.Exists(folder))
                        {
                            continue;
                        }

                        // The consumer theme needs the N icon and loads H and P if present; a
                        // missing H or P reuses the same Bitmap object as slot 0, so no slot is
                        // null once N exists.
                        if (UIStyle == "consumer")
                        {
                            var fullPath = SwitchAppIcon(folder, name, "N");
                            if (!File.Exists(fullPath))
                            {
                                continue;
                            }
                            app.ConsumerAppImages = new Bitmap[ConsumerAppIconCount];
                            app.ConsumerAppImages[0] = new Bitmap(fullPath);

                            fullPath = SwitchAppIcon(folder, name, "H");
                            app.ConsumerAppImages[1] = File.Exists(fullPath) ? new Bitmap(fullPath) : app.ConsumerAppImages[0];

                            fullPath = SwitchAppIcon(folder, name, "P");
                            app.ConsumerAppImages[2] = File.Exists(fullPath) ? new Bitmap(fullPath) : app.ConsumerAppImages[0]; 
                        }
                        else
                        {
                            // The commercial theme keeps one image: the style-specific N file,
                            // else the plain commercial N file, else the entry is skipped.
                            var fullPath = SwitchAppIcon(folder, name, "N");
                            if (!File.Exists(fullPath))
                            {
                                fullPath = SwitchAppIcon_Default(folder, name, "N");
                                if (!File.Exists(fullPath))
                                {
                                    continue;
                                }
                            }

                            app.CommercialAppImage = new Bitmap(fullPath);
                        }

                        // Application name
                        var objValue = plugin.GetValue(APRegistryValue.AppName, "");
                        // A missing AppName value becomes an empty string through the supplied
                        // default.
                        app.AppName = objValue.ToString();

                        // APP name Image
                        var nameImageValue = plugin.GetValue(APRegistryValue.AppNameImage, null);
                        // The name image and FilePath are optional and kept only when the named
                        // file exists; otherwise the Application defaults, null and "", remain.
                        if (nameImageValue != null && File.Exists(nameImageValue.ToString()))
                        {
                            app.AppNameImage = new Bitmap(nameImageValue.ToString());
                        }

                        // File Path
                        var filePath = plugin.GetValue(APRegistryValue.FilePath, null);
                        if (filePath != null && File.Exists(filePath.ToString()))
                        {
                            app.FilePath = filePath.ToString();
                        }

                        // ID
                        var id = plugin.GetValue(APRegistryValue.ID, null);
                        // Convert.ToInt32 throws on a non-numeric string value; the catch below
                        // then handles it and the entry is not added. A missing ID becomes -1.
                        app.ID = id != null ? Convert.ToInt32(id) : -1;

                        // Order
                        var order = plugin.GetValue(APRegistryValue.Order, null);
                        // A missing Order falls back to ID, e.g. ID 7 with no Order sorts as 7;
                        // with both missing it is -1 and sorts before any non-negative order.
                        app.Order = order != null ? Convert.ToInt32(order) : app.ID;

                        // Plugin Assembly
                        var value = plugin.GetValue(APRegistryValue.ServicePluginAssembly, null);
                        // The path is built but not checked; with BaseFolder C:\B, subkey P1 and
                        // value Svc it is C:\B\P1\Svc.dll, or "" when the value is absent.
                        app.ServicePluginAssemblyFilePath = value != null ? String.Format(@"{0}\{1}\{2}.dll", Helper.BaseFolder, name, value) : "";

                        // Menu Plugin
                        var slideMenu = plugin.GetValue(APRegistryValue.HasMenu, null);
                        // Any HasMenu value, whatever its data, marks the app as having a menu;
                        // the assembly path and class are filled only when the DLL exists, so
                        // HasMenu can be true with an empty MenuPluginAssemblyFilePath.
                        if (slideMenu != null)
                        {
                            app.HasMenu = true;
                            var menuAssembly = plugin.GetValue(APRegistryValue.MenuPluginAssembly, null);
                            if (menuAssembly != null)
                            {
                                var filePathMenu = String.Format(@"{0}\{1}\{2}.dll", Helper.BaseFolder, name, menuAssembly);
                                if (File.Exists(filePathMenu))
                                {
                                    app.MenuPluginAssemblyFilePath = filePathMenu;
                                    var menuClass = plugin.GetValue(APRegistryValue.MenuPluginClass, null);
                                    if (menuClass != null)
                                    {
                                        app.MenuPluginClass = menuClass.ToString();
                                    }
                                }
                            }
                        }

                        // Add and Sort must stay together: Sort assumes items 0 to index-1 are
                        // already ordered and moves only the new item at index.
                        ApplicationsCollection.Add(app);
                        Sort(index);
                        plugin.Close();
                        index++;
                    }
                    catch (Exception e)
                    {
			            // A per-plugin failure shows the full exception text and the loop moves on
			            // to the next subkey.
			            System.Windows.Forms.MessageBox.Show(e.ToString());
                    }
                }
                pluginEntry.Close();
            }
            catch
            {
            }
        }

        /// <summary>
        /// One insertion step moves the item at index toward the front, swapping it past each
        /// neighbour with a larger Order. Example: orders [2,5,7] plus a new 3 at index 3 become
        /// [2,5,3,7], then [2,3,5,7]; the compare with 2 does not swap. Strict &lt; keeps equal
        /// orders in insertion order.
        /// </summary>
        private void Sort(int index)
        {
            for (int i = index; i > 0; i--)
            {
                if (ApplicationsCollection[i].Order < ApplicationsCollection[i - 1].Order)
                {
                    Application temp = ApplicationsCollection[i - 1];
                    ApplicationsCollection[i - 1] = ApplicationsCollection[i];
                    ApplicationsCollection[i] = temp;
                }
            }
        }

        /// <summary>
        /// Call this after construction; it loads each HasMenu app's assembly and class by
        /// reflection. Any failure, such as an empty assembly path or a class that isn't found, is
        /// swallowed and that app keeps a null ISlideMenuObject.
        /// </summary>
        public void InitMenuPluginInstance()
        {
            foreach (Application app in ApplicationsCollection)
            {
                if (app.HasMenu)
                {
                    try
                    {
                        Assembly a = Assembly.LoadFrom(app.MenuPluginAssemblyFilePath);
                        Type type = a.GetType(app.MenuPluginClass);
                        // A type that doesn't implement ISlideMenu yields null through as and is
                        // skipped without error.
                        ISlideMenu objInstance = Activator.CreateInstance(type) as ISlideMenu;
                        if (objInstance != null)
                        {
                            // The subscription comes before the Ready check, so later updates from
                            // a plugin that is not ready yet still reach application_OnUpdateMenu.
                            objInstance.OnUpdateMenu += new UpdateHandler(application_OnUpdateMenu);
                            app.ISlideMenuObject = objInstance;
                            if (app.ISlideMenuObject.Ready)
                            {
                                // A ready plugin triggers one immediate OnAppUpdate that carries
                                // only AnnouncementNumber and the plugin's ID.
                                UpdateEventArgs e = new UpdateEventArgs(objInstance.ID);
                                e.UpdateObjects.Add(UpdateObject.AnnouncementNumber);
                                if (OnAppUpdate != null)
                                {
                                    OnAppUpdate(objInstance, e);
                                }
                            }
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
            }
        }

        /// <summary>
        /// Forwards an update only when the sender is an ISlideMenu whose ID matches an
        /// application. It stores the sender on that app again and raises OnAppUpdate with the
        /// original args once for each AnnouncementNumber entry, so a duplicate entry forwards
        /// twice. Other update kinds are ignored.
        /// </summary>
        private void application_OnUpdateMenu(object sender, UpdateEventArgs args)
        {
            Framework.PluginInterface.ISlideMenu pluginInfo = sender as Framework.PluginInterface.ISlideMenu;

            if (pluginInfo != null)
            {
                foreach (UpdateObject obj in args.UpdateObjects)
                {
                    if (obj == UpdateObject.AnnouncementNumber)
                    {
                        Application app = FindApplicationFromID(pluginInfo.ID);
                        if (app != null)
                        {
                            app.ISlideMenuObject = pluginInfo;
                            if (OnAppUpdate != null)
                            {
                                OnAppUpdate(sender, args);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// A linear search in sorted order that returns the first match; with duplicate IDs, for
        /// example several apps defaulted to -1, the one earliest in the collection wins, and no
        /// match gives null.
        /// </summary>
        public Application FindApplicationFromID(int id)
        {
            foreach (Application app in ApplicationsCollection)
            {
                if (app.ID == id)
                {
                    return app;
                }
            }
            return null;
        }
    }
}
