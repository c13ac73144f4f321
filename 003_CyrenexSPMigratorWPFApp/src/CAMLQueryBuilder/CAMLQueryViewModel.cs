using Caliburn.Micro;
using Cyrenex.SPMigrator.Helper.ViewModel;
using Cyrenex.SPMigrator.Services.Contracts.Helper;
using Cyrenex.SPMigrator.Services.Factory;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.SKModels.SharePoint;
using Cyrenex.SPMigrator.SKModels.ViewModel;
using Cyrenex.SPMigrator.WPF.App.CAMLQueryBuilder.Dialogs;
using Cyrenex.SPMigrator.WPF.App.CAMLQueryBuilder.Models;
using Cyrenex.SPMigrator.WPF.App.CAMLQueryBuilder.Models.FilterValues;
using Cyrenex.SPMigrator.WPF.App.MetroDialogManager;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;

namespace Cyrenex.SPMigrator.WPF.App.CAMLQueryBuilder
{
    /// <summary>
    /// The CAML query editor of one list: the fields to return, the filter rows (joined by And/Or,
    /// In filters take their values from the IN-filter dialog), the order-by rows and the row
    /// limit. QueryOutput holds the CAML text QueryBuilder writes from them; Execute runs it on
    /// the list and shows the items in Results.
    /// </summary>
    public class CAMLQueryViewModel : Screen
    {
        #region - Variables
        private Query query = new Query();
        private string queryOutput;
        private bool isBusy;
        private bool isProceedVisible = true;
        private bool isQueryOptionsVisible = true;
        private bool isCmQueryOptionsVisible;
        private bool isRowLimitEnabled;
        private SKField selectedAvailableField;
        private SKField selectedViewField;
        private DataView results;
        private string statusMessage;
        private List<FilterSkField> filterSkFields = new List<FilterSkField>();
        #endregion - Variables

        #region - Properties
        private IMigrationBaseFactory MigrationBaseFactory { get; }
        private ContentMigrationInputPackage InputDataPackage { get; }
        private IEventAggregator EventAggregator { get; }

        public Query Query
        {
            get { return query; }
            set { query = value; NotifyOfPropertyChange(() => Query); }
        }

        /// <summary>The CAML text; the callers' dialogs return it and a template stores it.</summary>
        public string QueryOutput
        {
            get { return queryOutput; }
            set { queryOutput = value; NotifyOfPropertyChange(() => QueryOutput); }
        }

        public SKListViewDetail ViewDetail { get; set; }
        public List<string> SrcListItemsId { get; set; }
        public string SrcFolderUrl { get; set; }
        public string SrcListViewId { get; set; }

        public bool IsBusy
        {
            get { return isBusy; }
            set { isBusy = value; NotifyOfPropertyChange(() => IsBusy); }
        }

        public bool IsProceedVisible
        {
            get { return isProceedVisible; }
            set { isProceedVisible = value; NotifyOfPropertyChange(() => IsProceedVisible); }
        }

        /// <summary>Row limit and the run/export buttons; hidden where the editor only builds a query for a dialog.</summary>
        public bool IsQueryOptionsVisible
        {
            get { return isQueryOptionsVisible; }
            set { isQueryOptionsVisible = value; NotifyOfPropertyChange(() => IsQueryOptionsVisible); }
        }

        /// <summary>The folder scope options a content migration adds (all files and folders, or files only).</summary>
        public bool IsCmQueryOptionsVisible
        {
            get { return isCmQueryOptionsVisible; }
            set { isCmQueryOptionsVisible = value; NotifyOfPropertyChange(() => IsCmQueryOptionsVisible); }
        }

        /// <summary>Off sends no RowLimit, whatever number is typed.</summary>
        public bool IsRowLimitEnabled
        {
            get { return isRowLimitEnabled; }
            set { isRowLimitEnabled = value; NotifyOfPropertyChange(() => IsRowLimitEnabled); }
        }

        /// <summary>The fields a filter or order-by row offers.</summary>
        public List<FilterSkField> FilterSkFields
        {
            get { return filterSkFields; }
            set { filterSkFields = value; NotifyOfPropertyChange(() => FilterSkFields); }
        }

        public IEnumerable<FilterOperator> FilterOperators => Enum.GetValues(typeof(FilterOperator)).Cast<FilterOperator>();
        public IEnumerable<LogicalOperator> LogicalOperators => Enum.GetValues(typeof(LogicalOperator)).Cast<LogicalOperator>();
        public IEnumerable<SortType> SortTypes => Enum.GetValues(typeof(SortType)).Cast<SortType>();

        public SKField SelectedAvailableField
        {
            get { return selectedAvailableField; }
            set { selectedAvailableField = value; NotifyOfPropertyChange(() => SelectedAvailableField); }
        }

        public SKField SelectedViewField
        {
            get { return selectedViewField; }
            set { selectedViewField = value; NotifyOfPropertyChange(() => SelectedViewField); }
        }

        /// <summary>The items the last run returned.</summary>
        public DataView Results
        {
            get { return results; }
            set { results = value; NotifyOfPropertyChange(() => Results); }
        }

        /// <summary>How many items the last run returned, or why it failed.</summary>
        public string StatusMessage
        {
            get { return statusMessage; }
            set { statusMessage = value; NotifyOfPropertyChange(() => StatusMessage); }
        }
        #endregion - Properties

        #region - Constructor
        public CAMLQueryViewModel(IMigrationBaseFactory migrationBaseFactory, ContentMigrationInputPackage inputPackage, IEventAggregator eventAggregator)
        {
            MigrationBaseFactory = migrationBaseFactory;
            InputDataPackage = inputPackage;
            EventAggregator = eventAggregator;
        }
        #endregion - Constructor

        #region - Methods
        /// <summary>
        /// Loads the source list's fields: every field is offered to the rows and for ViewFields,
        /// and the editor starts with one empty filter row and one empty order-by row.
        /// </summary>
        public async Task Initialize()
        {
            IsBusy = true;
            try
            {
                List<SKField> fields;
                using (var listHelper = MigrationBaseFactory.GetInstance<ISKListHelper>())
                    fields = await listHelper.GetListFields(SourceList, InputDataPackage?.SourceList?.SiteUrl, InputDataPackage?.SourceConnetion, false);
                fields = fields.Select(ToQueryField).ToList();
                FilterSkFields = fields.Select(f => new FilterSkField(f)).ToList();
                Query.AllFields = new BindableCollection<SKField>(fields.OrderBy(f => f.DisplayName));
                Query.SelectedFields = new BindableCollection<SKField>();
                Query.Filters = new BindableCollection<Filter> { new Filter(FilterSkFields) };
                Query.OrderBys = new BindableCollection<OrderBy> { new OrderBy(FilterSkFields) };
            }
            catch (Exception ex)
            {
                MigrationBaseFactory.MigrationConfig?.Logger?.LogException(ex);
                StatusMessage = ex.Message;
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>Takes the list's default view: its fields become the ViewFields.</summary>
        public async Task GetDefaultView()
        {
            using (var listHelper = MigrationBaseFactory.GetInstance<ISKListHelper>())
            {
                var views = await listHelper.GetListViewDetail(InputDataPackage?.SourceConnetion, InputDataPackage?.SourceList?.SiteUrl, SourceList);
                ViewDetail = views.FirstOrDefault();
            }
            if (ViewDetail == null)
                return;
            foreach (var name in ViewDetail.ViewFields)
            {
                var field = Query.AllFields.FirstOrDefault(f => string.Equals(f.InternalName, name, StringComparison.OrdinalIgnoreCase));
                if (field != null)
                {
                    Query.AllFields.Remove(field);
                    Query.SelectedFields.Add(field);
                }
            }
        }

        /// <summary>Moves the field chosen on one side to the other (available fields and ViewFields).</summary>
        public void MoveFields()
        {
            if (SelectedAvailableField != null)
            {
                var field = SelectedAvailableField;
                Query.AllFields.Remove(field);
                Query.SelectedFields.Add(field);
                SelectedAvailableField = null;
            }
            else if (SelectedViewField != null)
            {
                var field = SelectedViewField;
                Query.SelectedFields.Remove(field);
                Query.AllFields.Add(field);
                SelectedViewField = null;
            }
            BuildQuery();
        }

        public void MoveUp() => MoveViewField(-1);

        public void MoveDown() => MoveViewField(1);

        private void MoveViewField(int step)
        {
            if (SelectedViewField == null)
                return;
            int index = Query.SelectedFields.IndexOf(SelectedViewField);
            int target = index + step;
            if (index < 0 || target < 0 || target >= Query.SelectedFields.Count)
                return;
            Query.SelectedFields.Move(index, target);
            BuildQuery();
        }

        public void AddFilter() => Query.Filters.Add(new Filter(FilterSkFields));

        public void RemoveFilter(Filter filter)
        {
            Query.Filters.Remove(filter);
            BuildQuery();
        }

        public void AddOrderBy() => Query.OrderBys.Add(new OrderBy(FilterSkFields));

        public void RemoveOrderBy(OrderBy orderBy)
        {
            Query.OrderBys.Remove(orderBy);
            BuildQuery();
        }

        /// <summary>
        /// Opens the IN-filter dialog for a filter row: the values published there become the
        /// row's In values.
        /// </summary>
        public async Task EditInValues(Filter filter)
        {
            if (filter == null)
                return;
            filter.SelectedFilterValue.FilterOperator = FilterOperator.In;
            // A lookup's values are shown by their item IDs.
            var dialog = new InFilterTemplateDialogViewModel(filter.SelectedFilterValue.SelectedFieldValues?.Select(v => v is FieldValueNode node ? node.Id : v));
            var result = await IoC.Get<IMetroDialogManager>().ShowModalPopup(dialog, this);
            if (result?.Result == MetroDialogResult.Ok && result.Data is IEnumerable<object> values)
            {
                filter.SelectedFilterValue.SelectedFieldValues = InValues(filter, values);
                BuildQuery();
            }
        }

        /// <summary>
        /// The values typed in the IN-filter dialog as the query takes them: on a lookup field each
        /// is an item ID (a FieldValueNode, which the query matches by LookupId), else the text.
        /// </summary>
        public static BindableCollection<object> InValues(Filter filter, IEnumerable<object> values)
        {
            string type = filter.SelectedFilterValue.FilterSkField?.SKField?.FieldTypeAsString;
            bool isLookup = type == FieldTypes.Lookup || type == FieldTypes.LookupMulti;
            return new BindableCollection<object>(values.Select(v => isLookup && v is string id ? new FieldValueNode { Id = id } : v));
        }

        /// <summary>Writes the CAML text of the current rows into QueryOutput.</summary>
        public void BuildQuery()
        {
            // The typed limit stays in the options while it is switched off; only the text leaves it out.
            int typedRowLimit = Query.QueryOptions.RowLimit;
            if (!IsRowLimitEnabled)
                Query.QueryOptions.RowLimit = 0;
            try
            {
                QueryOutput = new QueryBuilder().GetQuery(Query);
            }
            finally
            {
                Query.QueryOptions.RowLimit = typedRowLimit;
            }
        }

        /// <summary>Builds the query and runs it on the source list; the items fill Results.</summary>
        public async Task Execute()
        {
            IsBusy = true;
            try
            {
                BuildQuery();
                DataTable table;
                using (var listItemHelper = MigrationBaseFactory.GetInstance<ISKListItemHelper>())
                    table = await listItemHelper.GetItemsByCamlQuery(SourceList, InputDataPackage?.SourceConnetion, InputDataPackage?.SourceList?.SiteUrl, QueryOutput);
                Results = table.DefaultView;
                StatusMessage = $"{table.Rows.Count} item(s) returned.";
            }
            catch (Exception ex)
            {
                MigrationBaseFactory.MigrationConfig?.Logger?.LogException(ex);
                Results = null;
                StatusMessage = ex.Message;
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>Back to one empty filter row and one empty order-by row, every field available, no results.</summary>
        public void ClearCAMLQuery()
        {
            foreach (var field in Query.SelectedFields.ToList())
                Query.AllFields.Add(field);
            Query.SelectedFields.Clear();
            Query.Filters = new BindableCollection<Filter> { new Filter(FilterSkFields) };
            Query.OrderBys = new BindableCollection<OrderBy> { new OrderBy(FilterSkFields) };
            Query.QueryOptions = new QueryOptions();
            IsRowLimitEnabled = false;
            QueryOutput = string.Empty;
            Results = null;
            StatusMessage = string.Empty;
        }

        /// <summary>Opens the CAML text in the text editor.</summary>
        public void ExportToNotePad()
        {
            BuildQuery();
            Helper.OpenFile(QueryOutput, "txt", "CAMLQuery");
        }

        /// <summary>Opens the items of the last run as a CSV file in the spreadsheet program.</summary>
        public void ExportToExcel()
        {
            if (Results == null)
                return;
            var table = Results.ToTable();
            var lines = new List<string> { string.Join(",", table.Columns.Cast<DataColumn>().Select(c => Csv(c.Caption))) };
            lines.AddRange(table.Rows.Cast<DataRow>().Select(r => string.Join(",", r.ItemArray.Select(v => Csv(Convert.ToString(v))))));
            Helper.OpenFile(string.Join(Environment.NewLine, lines), "csv", "CAMLQueryResults");
        }

        private static string Csv(string value) => "\"" + (value ?? string.Empty).Replace("\"", "\"\"") + "\"";

        /// <summary>
        /// Drops the rows that would add nothing (no field chosen, or no value where the operator
        /// needs one), keeping one empty row of each, and rebuilds QueryOutput.
        /// </summary>
        public void ClearEmptyInputs()
        {
            foreach (var filter in Query.Filters.Where(IsEmpty).ToList())
                Query.Filters.Remove(filter);
            foreach (var orderBy in Query.OrderBys.Where(o => o.SelectedOrderByValue.SKField == null).ToList())
                Query.OrderBys.Remove(orderBy);
            BuildQuery();
            if (Query.Filters.Count == 0)
                Query.Filters.Add(new Filter(FilterSkFields));
            if (Query.OrderBys.Count == 0)
                Query.OrderBys.Add(new OrderBy(FilterSkFields));
        }

        private static bool IsEmpty(Filter filter)
        {
            var value = filter.SelectedFilterValue;
            if (value.FilterSkField?.SKField == null || value.FilterSkField.SKField.Id == Guid.Empty)
                return true;
            switch (value.FilterOperator)
            {
                case FilterOperator.IsNull:
                case FilterOperator.IsNotNull:
                    return false;
                case FilterOperator.In:
                    return (value.SelectedFieldValues == null || value.SelectedFieldValues.Count == 0)
                           && (value.MultiPeoplePicker == null || value.MultiPeoplePicker.SelectedItems.Count == 0)
                           && (value.MetaDataProperties == null || value.MetaDataProperties.CustomValues.Count == 0)
                           && string.IsNullOrEmpty(filter.FilterFieldValue);
                default:
                    return string.IsNullOrEmpty(filter.FilterFieldValue) && value.FieldValueNode == null
                           && string.IsNullOrEmpty(value.FillInChoiceValue)
                           && (value.PeoplePicker == null || value.PeoplePicker.SelectedItems.Count == 0)
                           && (value.MetaDataProperties == null || value.MetaDataProperties.CustomValues.Count == 0);
            }
        }

        /// <summary>A copy of a filter row from a stored query, offering this list's fields.</summary>
        public Filter CloneFilters(Filter filter)
        {
            var source = filter.SelectedFilterValue;
            var field = FilterSkFields.FirstOrDefault(f => f.SKField.Id == source.FilterSkField?.SKField?.Id) ?? source.FilterSkField;
            return new Filter(FilterSkFields)
            {
                FilterFieldValue = filter.FilterFieldValue,
                SelectedFilterValue = new SelectedFilterValue
                {
                    FilterSkField = field,
                    FilterOperator = source.FilterOperator,
                    LogicalOperator = source.LogicalOperator,
                    FieldValueNode = source.FieldValueNode,
                    FillInChoiceValue = source.FillInChoiceValue,
                    MetaDataProperties = source.MetaDataProperties,
                    PeoplePicker = source.PeoplePicker,
                    MultiPeoplePicker = source.MultiPeoplePicker,
                    SelectedFieldValues = source.SelectedFieldValues == null ? null : new BindableCollection<object>(source.SelectedFieldValues)
                }
            };
        }

        /// <summary>A copy of an order-by row from a stored query, offering this list's fields.</summary>
        public OrderBy CloneOrderBys(OrderBy orderBy)
        {
            var source = orderBy.SelectedOrderByValue;
            return new OrderBy(FilterSkFields)
            {
                SelectedOrderByValue = new SelectedOrderByValue
                {
                    SKField = FilterSkFields.FirstOrDefault(f => f.SKField.Id == source.SKField?.Id)?.SKField ?? source.SKField,
                    SortType = source.SortType
                }
            };
        }

        private SKListOrLibrary SourceList
        {
            get
            {
                var list = InputDataPackage?.SourceList;
                return new SKListOrLibrary
                {
                    Id = Guid.TryParse(list?.ID, out var id) ? id : Guid.Empty,
                    Title = list?.Name,
                    Url = list?.Url,
                    SiteUrl = list?.SiteUrl
                };
            }
        }

        /// <summary>
        /// Date and calculated fields become the field kinds QueryBuilder reads their format and
        /// output type from; a calculated field's output is taken as text.
        /// </summary>
        private static SKField ToQueryField(SKField field)
        {
            switch (field.FieldTypeAsString)
            {
                case FieldTypes.DateTime:
                case FieldTypes.From:
                case FieldTypes.Until:
                case FieldTypes.DueDate:
                case FieldTypes.CallTime:
                    return new SKFieldDateTime { Id = field.Id, InternalName = field.InternalName, DisplayName = field.DisplayName, FieldTypeAsString = field.FieldTypeAsString, Hidden = field.Hidden, Format = DateTimeFormat.DateTime };
                case FieldTypes.Calculated:
                    return new SKFieldCalculated { Id = field.Id, InternalName = field.InternalName, DisplayName = field.DisplayName, FieldTypeAsString = field.FieldTypeAsString, Hidden = field.Hidden, OutputDataType = FieldTypeKind.Text };
                default:
                    return field;
            }
        }
        #endregion - Methods
    }
}
