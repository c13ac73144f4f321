using Caliburn.Micro;
using Cyrenex.SPMigrator.WPF.App.Messages;

namespace Cyrenex.SPMigrator.WPF.App.MigrateContent
{
    public partial class MigrationBaseScreen : IHandle<DraggedMessage>
    {
        /// <summary>
        /// An explorer took a drop. Each screen migrates what its other side has selected, of the kind
        /// the message names, when the message carries its ViewModelId; the base screen has nothing to drop onto.
        /// </summary>
        public virtual void Handle(DraggedMessage message)
        {
        }
    }
}
