namespace Framework.PluginInterface
{
    public enum MenuType { Normal }

    /// <summary>
    /// Slide menu plug-in, created by AppHost and PluginHost
    /// </summary>
    public interface ISlideMenu
    {
        int ID { get; }

        /// <summary>
        /// Tests show AppHost does not pass on updates from a menu whose Ready is false.
        /// </summary>
        bool Ready { get; }

        MenuType Type { get; }

        event UpdateHandler OnUpdateMenu;
    }
}
