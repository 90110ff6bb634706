namespace Dazzle.Model
{
    /// <summary>
    /// Result of validating a URL entered by the user.
    /// </summary>
    public enum ValidateURLStatus
    {
        ValidURL,
        ValidatedByNetwork,
        InvalidURL
    }
}
