namespace Dazzle.Model
{
    /// <summary>
    /// The client's global state, handed on to provider factories.
    /// </summary>
    public interface IGlobalState
    {
    }
}
