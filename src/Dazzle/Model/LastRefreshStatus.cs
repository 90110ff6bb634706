namespace Dazzle.Model
{
    /// <summary>
    /// Outcome of a store's last refresh.
    /// </summary>
    public enum LastRefreshStatus
    {
        NoErrors
    }
}
