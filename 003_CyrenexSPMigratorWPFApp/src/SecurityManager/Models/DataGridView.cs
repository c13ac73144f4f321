using Caliburn.Micro;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace Cyrenex.SPMigrator.WPF.App.SecurityManager.Models
{
    /// <summary>
    /// Represents the configuration state of a data grid view, including visible columns,
    /// sorting/grouping logic, and active filters.
    /// </summary>
    public class DataGridView : PropertyChangedBase
    {
        /// <summary>
        /// Each collection property below raises its change notice only when the collection itself
        /// is replaced. Adding or removing items is reported by the collection's own events.
        /// </summary>
        private BindableCollection<string> hideColumnNames;

        /// <summary>
        /// Gets or sets the name of the view.
        /// </summary>
        public string ViewName { get; set; }

        /// <summary>
        /// Gets or sets the unique identifier for this view.
        /// </summary>
        public Guid ViewId { get; set; }

        /// <summary>
        /// Gets or sets the version number of the view.
        /// </summary>
        public int VersionNo { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this is a system-predefined view.
        /// </summary>
        public bool IsBuiltInView { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this view was cloned from a built-in view.
        /// </summary>
        public bool IsBuiltInViewCloned { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the view has been logically deleted.
        /// </summary>
        public bool IsSoftDeleted { get; set; }

        /// <summary>
        /// Gets or sets the collection of column names to explicitly hide in this view.
        /// </summary>
        public BindableCollection<string> HideColumnNames
        {
            get { return hideColumnNames; }
            set
            {
                hideColumnNames = value;
                NotifyOfPropertyChange(() => HideColumnNames);
            }
        }

        private BindableCollection<string> selectedcolumnNmaes;

        /// <summary>
        /// Gets or sets the collection of selected column names.
        /// </summary>
        public BindableCollection<string> SelectedColumnNames
        {
            get { return selectedcolumnNmaes; }
            set
            {
                selectedcolumnNmaes = value;
                NotifyOfPropertyChange(() => SelectedColumnNames);
            }
        }

        private BindableCollection<GroupBy> groupbyColumns;

        /// <summary>
        /// Gets or sets the collection of fields that can be used for grouping.
        /// </summary>
        public BindableCollection<GroupBy> GroupByColumns
        {
            get { return groupbyColumns; }
            set
            {
                groupbyColumns = value;
                NotifyOfPropertyChange(() => GroupByColumns);
            }
        }

        /// <summary>
        /// SelectedGroupByCol carries XmlIgnore, so XmlSerializer neither writes nor reads it. The
        /// applied grouping is held in SelectedGroupByColumns.
        /// </summary>
        private GroupBy selectedGroupByCol;

        /// <summary>
        /// Gets or sets the currently selected grouping option for the UI.
        /// </summary>
        [XmlIgnore]
        public GroupBy SelectedGroupByCol
        {
            get { return selectedGroupByCol; }
            set
            {
                selectedGroupByCol = value;
                NotifyOfPropertyChange(() => SelectedGroupByCol);
            }
        }

        private BindableCollection<GroupBy> selectedGroupByColumns;

        /// <summary>
        /// Gets or sets the collection of fields currently applied for grouping.
        /// </summary>
        public BindableCollection<GroupBy> SelectedGroupByColumns
        {
            get { return selectedGroupByColumns; }
            set
            {
                selectedGroupByColumns = value;
                NotifyOfPropertyChange(() => SelectedGroupByColumns);
            }
        }

        private BindableCollection<Filter> filters;

        /// <summary>
        /// Gets or sets the collection of conditional filters defined for the grid.
        /// </summary>
        public BindableCollection<Filter> Filters
        {
            get { return filters; }
            set
            {
                filters = value;
                NotifyOfPropertyChange(() => Filters);
            }
        }

        /// <summary>
        /// Only Filters and SelectedGroupByColumns start non-null. The other collections stay null
        /// until they are assigned.
        /// </summary>
        public DataGridView()
        {
            Filters = new BindableCollection<Filter>();
            SelectedGroupByColumns = new BindableCollection<GroupBy>();
        }

        /// <summary>
        /// Clones this view's configuration for external modification.
        /// </summary>
        /// <returns>A copy of the current view.</returns>
        public DataGridView CloneDataGridView()
        {
            // SelectedColumnNames, HideColumnNames and GroupByColumns must be set first, because
            // the collection constructors and Select reject null. Group-by items are copied, but
            // SelectedGroupByCol keeps the original instance, so it is not one of the copied
            // GroupByColumns. VersionNo is not copied and starts at 0.
            return new DataGridView
            {
                Filters = new BindableCollection<Filter>(GetClonedFilters()),
                SelectedGroupByColumns = new BindableCollection<GroupBy>(SelectedGroupByColumns.Select(s => s.CloneObject())),
                SelectedColumnNames = new BindableCollection<string>(SelectedColumnNames),
                HideColumnNames = new BindableCollection<string>(HideColumnNames),
                GroupByColumns = new BindableCollection<GroupBy>(GroupByColumns.Select(s => s.CloneObject())),
                ViewId = ViewId,
                ViewName = ViewName,
                SelectedGroupByCol = SelectedGroupByCol,
                IsBuiltInView = IsBuiltInView,
                IsBuiltInViewCloned = IsBuiltInViewCloned,
                IsSoftDeleted = IsSoftDeleted
            };
        }

        /// <summary>
        /// Unlike the GridViewContext copy, this does not copy SMFields, so each copied filter has
        /// null SMFields. SelectedField keeps the original instance.
        /// </summary>
        private IEnumerable<Filter> GetClonedFilters()
        {
            var clonedFilters = new List<Filter>();
            foreach (var filter in Filters)
            {
                clonedFilters.Add(new Filter
                {
                    FilterValue = filter.FilterValue.CloneObject(),
                    SelectedField = filter.SelectedField
                });
            }

            return clonedFilters;
        }
    }
}
