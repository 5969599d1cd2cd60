/*
 * A plain data record for one installed application, filled from registry values by AppHost and
 * later given its menu plugin object. Every property is a direct get/set over a backing field with
 * no validation, so defaults come only from the field initialisers below.
 */
using System.Drawing;
using Framework.PluginInterface;

namespace Framework.Host
{
    /// <summary>
    /// Application host is a collection of Applications
    /// Each Application has service plugin and menu plugin
    /// </summary>
    public class Application
    {
        /// <summary>
        /// -1 means no ID; AppHost also assigns -1 when the registry has none, so several
        /// applications can share it.
        /// </summary>
        private int id = -1;
        /// <summary>
        /// Also -1 by default; AppHost sets it from the registry or copies ID into it.
        /// </summary>
        private int order = -1;
        /// <summary>
        /// Backs HasMenu; true alone doesn't guarantee that the menu assembly path or class is
        /// filled in.
        /// </summary>
        private bool hasSlideMenu = false;
        private string menuPluginAssembly = "";
        private string menuPluginClass = "";
        private string servicePluginAssembly = "";
        private string filePath = "";
        private string appName = "";
        private Bitmap commercialAppImage = null;
        /// <summary>
        /// When AppHost sets it, it has three slots for the N, H and P icons, and H or P may
        /// reference the same Bitmap as slot 0.
        /// </summary>
        private Bitmap[] consumerAppImages = null;
        private Bitmap appNameImage = null;
        /// <summary>
        /// Holds the live menu plugin once AppHost creates it; null until then.
        /// </summary>
        private ISlideMenu iSildeMenuObject = null;

        public int ID
        {
            get
            {
                return id;
            }
            set
            {
                id = value;
            }
        }

        // order for sorting app
        public int Order
        {
            get
            {
                return order;
            }
            set
            {
                order = value;
            }
        }

        public bool HasMenu
        {
            get
            {
                return hasSlideMenu;
            }
            set
            {
                hasSlideMenu = value;
            }
        }

        public string FilePath
        {
            get
            {
                return filePath;
            }
            set
            {
                filePath = value;
            }
        }

        public string MenuPluginAssemblyFilePath
        {
            get
            {
                return menuPluginAssembly;
            }
            set
            {
                menuPluginAssembly = value;
            }
        }

        public string MenuPluginClass
        {
            get
            {
                return menuPluginClass;
            }
            set
            {
                menuPluginClass = value;
            }
        }

        public string ServicePluginAssemblyFilePath
        {
            get
            {
                return servicePluginAssembly;
            }
            set
            {
                servicePluginAssembly = value;
            }
        }
        
        public string AppName
        {
            get
            {
                return appName;
            }
            set
            {
                appName = value;
            }
        }

        public Bitmap CommercialAppImage
        {
            get
            {
                return commercialAppImage;
            }

            set
            {
                commercialAppImage = value;
            }
        }

        /// <summary>
        /// AppHost fills this only under the consumer theme; otherwise it stays null, so check
        /// before indexing.
        /// </summary>
        public Bitmap[] ConsumerAppImages
        {
            get
            {
                return consumerAppImages;
            }

            set
            {
                consumerAppImages = value;
            }
        }

        public Bitmap AppNameImage
        {
            get
            {
                return appNameImage;
            }
            set
            {
                appNameImage = value;
            }
        }

        public ISlideMenu ISlideMenuObject
        {

            get
            {
                return iSildeMenuObject;
            }
            set
            {
                iSildeMenuObject = value;
            }

        }

        public Application()
        {
        }

        /// <summary>
        /// Sets only the commercial image; ConsumerAppImages, paths and menu fields keep their
        /// defaults.
        /// </summary>
        public Application(int appID, int appOrder, string name, Bitmap appImg, Bitmap appNameImg)
        {
            id = appID;
            order = appOrder;
            appName = name;
            commercialAppImage = appImg;
            appNameImage = appNameImg;
        }

    }
}
