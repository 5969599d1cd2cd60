using System;
using System.ServiceProcess;
using System.Threading;
using Framework.PluginInterface;

namespace SamplePlugin
{
    /// <summary>
    /// Service plug-in: prints each session change it is handed
    /// </summary>
    public class SampleService : IServicePlugin
    {
        public int ID { get { return 1; } }

        public bool Ready { get { return true; } }

        public void HandleSessionChangeProc(SessionChangeDescription changeDescription)
        {
            Console.WriteLine("SampleService got session change: {0} of session {1}", changeDescription.Reason, changeDescription.SessionId);
        }
    }

    /// <summary>
    /// Slide menu plug-in: ready at once, raises OnUpdateMenu once a moment after it is made
    /// </summary>
    public class SampleMenu : ISlideMenu
    {
        private Timer timer = null;

        public SampleMenu()
        {
            // Fires once after 500 ms. Timeout.Infinite as the period stops it repeating. The
            // field keeps the timer referenced until then.
            timer = new Timer(RaiseUpdate, null, 500, Timeout.Infinite);
        }

        public int ID { get { return 1; } }

        public bool Ready { get { return true; } }

        public MenuType Type { get { return MenuType.Normal; } }

        public event UpdateHandler OnUpdateMenu;

        /// <summary>
        /// Runs on a thread-pool thread. OnUpdateMenu is null if nobody has subscribed by then.
        /// </summary>
        private void RaiseUpdate(object state)
        {
            UpdateEventArgs args = new UpdateEventArgs(ID);
            args.UpdateObjects.Add(UpdateObject.AnnouncementNumber);
            if (OnUpdateMenu != null)
            {
                OnUpdateMenu(this, args);
            }
        }
    }
}
