namespace Cyrenex.SKGovernance.Services.SPHelper
{
    /// <summary>Whether a read takes what the store holds or asks the server again.</summary>
    public enum UpdateOption
    {
        None,
        Update
    }
}
