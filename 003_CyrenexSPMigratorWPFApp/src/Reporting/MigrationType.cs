/*
 * Pairs a display name with a MigrationModule so reporting code can carry both as one selectable
 * item.
 */
using Caliburn.Micro;
using Cyrenex.SPMigrator.SKModels;

namespace Cyrenex.SPMigrator.WPF.App.Reporting
{
    public class MigrationType : PropertyChangedBase
    {
        private string _name;

        public string Name
        {
            get { return _name; }
            set {   _name = value; }
        }
        private MigrationModule _migrationModule;

        public MigrationModule MigrationModule
        {
            get { return _migrationModule; }
            set { _migrationModule = value; } 
           
        }
        /// <summary>
        /// Returns Name so lists showing this object display its name; gives null when Name was
        /// never set.
        /// </summary>
        public override string ToString()
        {
            return Name;
        }



    }


}
