using System.ServiceProcess;

namespace Framework.PluginInterface
{
    /// <summary>
    /// Service plug-in, created by PluginHost in the service
    /// </summary>
    public interface IServicePlugin
    {
        int ID { get; }

        bool Ready { get; }

        /// <summary>
        /// PluginHost.BroadcastSessionChangeEvent hands each change once to every loaded service
        /// plug-in.
        /// </summary>
        void HandleSessionChangeProc(SessionChangeDescription changeDescription);
    }
}
