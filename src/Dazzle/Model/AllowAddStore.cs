namespace Dazzle.Model
{
    /// <summary>
    /// Which user-defined stores the lockdown rules accept.
    /// </summary>
    public enum AllowAddStore
    {
        Reject = 0,
        RejectHTTP = 1,
        AcceptAll = 2
    }
}
