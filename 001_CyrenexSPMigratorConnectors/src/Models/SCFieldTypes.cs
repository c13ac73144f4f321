/*
 * An empty class; it declares no members, data or behavior.
 */
namespace Cyrenex.SPMigrator.Connectors.Models
{
    public class SCFieldTypes
    {
    }
}
