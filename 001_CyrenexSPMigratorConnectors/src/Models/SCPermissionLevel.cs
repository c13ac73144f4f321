namespace Cyrenex.SPMigrator.Connectors.Models
{
    /// <summary>
    /// SCPermissionLevel
    /// </summary>
    public class SCPermissionLevel
    {
       
         
    }
}
