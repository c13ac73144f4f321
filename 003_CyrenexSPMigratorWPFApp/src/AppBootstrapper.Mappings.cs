/*
 * Builds the AutoMapper maps when the program starts up.
 */
namespace Cyrenex.SPMigrator.WPF.App
{
    public partial class AppBootstrapper
    {
        partial void InitializeMappings()
        {
            AutoMapperBootstrapper.Initialize();
        }
    }
}
