namespace Cyrenex.SPMigrator.Services.Properties
{
    /// <summary>The resources of the services assembly.</summary>
    internal class Resources
    {
    }
}
