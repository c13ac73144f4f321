/*
 * Base class for the search-and-pick view models. It holds the connection, the factory and the
 * migration configuration that derived pickers use to run their searches, plus four flags. Each
 * flag's setter raises a Caliburn.Micro change notification so bound controls update.
 */
using Caliburn.Micro;
using Cyrenex.SPMigrator.Helper.Common;
using Cyrenex.SPMigrator.Helper.Migration;
using Cyrenex.SPMigrator.Services.Factory;

namespace Cyrenex.SPMigrator.WPF.App.SecurityManager
{
    public class BasePicker : PropertyChangedBase
    {
        public Connection Connection { get; set; }
        /// <summary>
        /// Derived pickers copy MigrationConfig from this factory in their constructors and resolve
        /// their search services through it.
        /// </summary>
        protected IMigrationBaseFactory MigrationBaseFactory { get; set; }
        public MigrationConfigPackage MigrationConfig { get; set; }

        private bool isMulti;
        /// <summary>
        /// True while a search request is running; derived pickers clear it in a finally block, so
        /// it drops back even when the search throws.
        /// </summary>
        private bool isFetchingData;
        private bool isDropDownOpen;
        /// <summary>
        /// Lets the view tell an empty result list apart from one still loading; PeoplePicker sets
        /// it from its result count.
        /// </summary>
        private bool hasItems;

        public bool IsMulti
        {
            get
            {
                return isMulti;
            }
            set
            {
                isMulti = value;
                NotifyOfPropertyChange(() => IsMulti);
            }
        }

        public bool IsFetchingData
        {
            get
            {
                return isFetchingData;
            }
            set
            {
                isFetchingData = value;
                NotifyOfPropertyChange(() => IsFetchingData);
            }
        }
        public bool IsDropDownOpen
        {
            get
            {
                return isDropDownOpen;
            }
            set
            {
                isDropDownOpen = value;
                NotifyOfPropertyChange(() => IsDropDownOpen);
            }
        }

        public bool HasItems
        {
            get
            {
                return hasItems;
            }
            set
            {
                hasItems = value;
                NotifyOfPropertyChange(() => HasItems);
            }
        }

    }
}
