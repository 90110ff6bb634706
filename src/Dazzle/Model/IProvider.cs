namespace Dazzle.Model
{
    /// <summary>
    /// A store: one backend that publishes resources.
    /// </summary>
    public interface IProvider
    {
        ProviderSettings Settings { get; }
        string FriendlyName { get; }
        bool Enabled { get; }
        LastRefreshStatus LastRefreshStatus { get; set; }
        string ConfiguredByAdministator { get; }
        string ConfigURL { get; }
        string ID { get; }
    }
}
