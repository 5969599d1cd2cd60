/*
 * Loads service or menu plugins by reflection from the Plugins registry subkeys, choosing which
 * pair of registry values to read by the host type given to the constructor. InitiatePlugins walks
 * the subkeys, builds each DLL path under Helper.BaseFolder, loads the assembly and hands the
 * class to AddServicePlugins or AddMenuPlugins. Those two create the instances and add them to
 * Plugins or Menus. Failures are logged when logging is enabled in the registry and then skipped,
 * so a bad subkey doesn't stop the others loading. BroadcastSessionChangeEvent then relays session
 * changes to the loaded service plugins.
 */
using System;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.ServiceProcess;
using System.Reflection;
using Microsoft.Win32;

using Framework.Library;
using Framework.Library.Constant;
using Framework.PluginInterface;

namespace Framework.Host
{
    /// <summary>
    /// Host class is responsible to find and initialze service/menu plug-ins
    /// </summary>
    public class PluginHost
    {
        /// <summary>
        /// Fixed at construction; decides both the registry value names and whether types go to
        /// Plugins or Menus.
        /// </summary>
        private HOSTTYPE hostType;

        /// <summary>
        /// Registry value names read for each plugin, set by the constructor from hostType.
        /// </summary>
        private string PLUGIN_ASSEMBLY = "";
        private string PLUGIN_CLASS = "";

        public enum HOSTTYPE { Service, SlideMenu }

        private Collection<IServicePlugin> plugins = null;
        public Collection<IServicePlugin> Plugins
        {
            get
            {
                if (plugins == null)
                {
                    plugins = new Collection<IServicePlugin>();
                }
                return plugins;
            }
        }

        private Collection<ISlideMenu> menus = null;
        public Collection<ISlideMenu> Menus
        {
            get
            {
                if (menus == null)
                {
                    menus = new Collection<ISlideMenu>();
                }
                return menus;
            }
        }

        /// <summary>
        /// logger is created only when enableLog is true, and every use below is guarded by
        /// enableLog, so it is null whenever logging is off.
        /// </summary>
        private Logger logger = null;
        private bool enableLog = false;

        public PluginHost(HOSTTYPE type)
        {
            hostType = type;
            // Both host types read the same EnableLog setting; only the value names and the logger
            // name differ.
            switch (hostType)
            {
                case HOSTTYPE.Service:
                    PLUGIN_ASSEMBLY = "ServicePluginAssembly";
                    PLUGIN_CLASS = "ServicePluginClass";
                    enableLog = ETFRegistryConfig.HKLM.EnableLog;
                    if (enableLog)
                    {
                        logger = new Logger("ServiceLogger");
                    }
                    break;
                case HOSTTYPE.SlideMenu:
                    PLUGIN_ASSEMBLY = "MenuPluginAssembly";
                    PLUGIN_CLASS = "MenuPluginClass";
                    enableLog = ETFRegistryConfig.HKLM.EnableLog;
                    if (enableLog)
                    {
                        logger = new Logger("ETFLogger");
                    }
                    break;
            }
        }

        /// <summary>
        /// Broadcast session change event
        /// </summary>
        /// <param name="changeDescription"></param>
        public void BroadcastSessionChangeEvent(SessionChangeDescription changeDescription)
        {
            // Calls the plugins in load order with no exception handling, so an exception from one
            // propagates to the caller and the remaining plugins aren't called. Menus are not
            // notified.
            foreach (var p in Plugins)
            {
                p.HandleSessionChangeProc(changeDescription);
            }
        }

        /// <summary>
        /// Initiate service plug-ins
        /// </summary>
        public void InitiatePlugins(Object State)
        {
            // Opened read-only; if the key is missing, nothing loads and the failure is only
            // logged.
            RegistryKey pluginEntry = Registry.LocalMachine.OpenSubKey(String.Format("{0}\\Plugins", RootKeyConstant.ETFRegistryRootKey), false);
            if (pluginEntry == null)
            {
                if (enableLog)
                {
                    logger.DoLogging(Logger.DebugLevel.ERROR, String.Format(@"Cannot open HKEY_LOCAL_MACHINE\{0}\Plugins", RootKeyConstant.ETFRegistryRootKey));
                }
                return;
            }

            string[] names = pluginEntry.GetSubKeyNames();
            // With zero subkeys the loop is skipped and the key is closed.
            if (names.Length > 0)
            {
                string baseFolder = Helper.BaseFolder;
                foreach (var name in names)
                {
                    try
                    {
                        RegistryKey subKey = pluginEntry.OpenSubKey(name, false);
                        if (subKey == null)
                        {
                            if (enableLog)
                            {
                                logger.DoLogging(Logger.DebugLevel.ERROR, String.Format(@"Cannot open HKEY_LOCAL_MACHINE\{0}\Plugins\{1}", RootKeyConstant.ETFRegistryRootKey, name));
                            }
                            continue;
                        }

                        // Missing values default to "" and the entry is skipped, so a subkey
                        // without the value pair for this host type is left out.
                        string pluginAssembly = subKey.GetValue(PLUGIN_ASSEMBLY, "").ToString();
                        string pluginClass = subKey.GetValue(PLUGIN_CLASS, "").ToString();

                        if (pluginAssembly == String.Empty || pluginClass == String.Empty)
                        {
                            if (enableLog)
                            {
                                logger.DoLogging(Logger.DebugLevel.ERROR, String.Format("{0} is empty or {1} is empty", PLUGIN_ASSEMBLY, PLUGIN_CLASS));
                            }
                            continue;
                        }

                        // Example: BaseFolder C:\B, subkey P1 and value Svc give C:\B\P1\Svc.dll.
                        string assemblyFile = String.Format(@"{0}\{1}\{2}.dll", baseFolder, name, pluginAssembly);
                        Assembly assem = null;
                        try
                        {
                            // Only FileNotFoundException is handled here; other load errors reach
                            // the outer catch and are logged as FATAL with the stack trace.
                            assem = Assembly.LoadFrom(assemblyFile);
                        }
                        catch(FileNotFoundException)
                        {
                            if (enableLog)
                            {
                                logger.DoLogging(Logger.DebugLevel.ERROR, String.Format("Unable to find {0}", assemblyFile));
                            }
                            continue;
                        }
                        // A class name that isn't in the assembly gives a null type; the Add
                        // methods then fail inside their own try and log the failure.
                        Type type = assem.GetType(pluginClass);

                        if (hostType == HOSTTYPE.Service)
                        {
                            // Create service plug-in instance
                            AddServicePlugins(type, name);

                        }
                        else
                        {
                            // Create SlideMenu plug-in instance
                            AddMenuPlugins(type, name);
                        }
                        subKey.Close();
                    }
                    catch (Exception e)
                    {
                        if (enableLog)
                        {
                            logger.DoLogging(Logger.DebugLevel.FATAL, e.StackTrace);
                        }
                    }
                }
            }
            pluginEntry.Close();
        }

        /// <summary>
        /// Creates the plugin through its public parameterless constructor; a type that doesn't
        /// implement IServicePlugin becomes null through as and is dropped without a log entry.
        /// Constructor exceptions are caught and logged with the plugin name, message and stack
        /// trace.
        /// </summary>
        private void AddServicePlugins(System.Type t, string pluginName)
        {
            try
            {
                IServicePlugin plugin = Activator.CreateInstance(t) as IServicePlugin;
                if (plugin != null)
                {
                    Plugins.Add(plugin);
                    if (enableLog)
                    {
                        logger.DoLogging(Logger.DebugLevel.INFO, String.Format("Succeed to create {0} service plugin instance. ID={1} Ready={2}",
                                                                pluginName, plugin.ID, plugin.Ready));
                    }
                }
            }
            catch (Exception e)
            {
                if (enableLog)
                {
                    logger.DoLogging(Logger.DebugLevel.FATAL, String.Format("Exception occurs when loading {0}", pluginName));
                    logger.DoLogging(Logger.DebugLevel.FATAL, e.Message);
                    logger.DoLogging(Logger.DebugLevel.FATAL, e.StackTrace);
                }
            }

        }

        /// <summary>
        /// Follows the same pattern as AddServicePlugins for ISlideMenu, but a failure logs only
        /// the stack trace, without the plugin name or message.
        /// </summary>
        private void AddMenuPlugins(Type t, string pluginName)
        {
            try
            {
                ISlideMenu plugin = Activator.CreateInstance(t) as ISlideMenu;
                if (plugin != null)
                {
                    Menus.Add(plugin);
                    if (enableLog)
                    {
                        logger.DoLogging(Logger.DebugLevel.INFO,
                                   String.Format("Succeed to create {0} menu plugin instance. ID={1} MenuType={2} Ready={3} ",
                                                 pluginName, plugin.ID, plugin.Type, plugin.Ready));
                    }
                }
            }
            catch (Exception e)
            {
                if (enableLog)
                {
                    logger.DoLogging(Logger.DebugLevel.FATAL, e.StackTrace);
                }
            }
        }
    }
}
