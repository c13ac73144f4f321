using Autofac;
using Cyrenex.SPMigrator.WPF.App.ScheduledMigration;

namespace Cyrenex.SPMigrator.WPF.App
{
    /// <summary>
    /// Scheduled jobs run from the program's start: the scheduling section's tab host is one for the
    /// program (the menu shows that same host), and it is made as the program starts, so its minute
    /// timer looks for due jobs whether or not the section is ever opened.
    /// </summary>
    public partial class AppBootstrapper
    {
        partial void RegisterScheduling(ContainerBuilder builder)
        {
            builder.RegisterType<ScheduledHomeViewModel>().AsSelf().SingleInstance();
            builder.RegisterType<ScheduledMigrationItemsViewModel>().AsSelf().SingleInstance();
        }

        partial void StartScheduling()
        {
            _container.Resolve<ScheduledMigrationItemsViewModel>();
        }
    }
}
