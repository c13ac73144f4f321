using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Cyrenex.SKGovernance.Services.AuditManager;
using Cyrenex.SKGovernance.Services.Models;
using Cyrenex.SKGovernance.Services.SPHelper;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.SKModels.Governance;
using Cyrenex.SPMigrator.SKModels.Office365API;
using Cyrenex.SPMigrator.SKModels.SecurityManager;

namespace Cyrenex.SKGovernance.Services.Graphs
{
    /// <summary>Keeps the saved charts in the local governance store and computes their series from the collected data.</summary>
    public class GraphManager : IGraphManager
    {
        // The chart axes' names that name no property of their rows as it is called, and the
        // properties they read (first found on the row; "A+B" adds two, "*" is the row itself, so
        // Count counts the rows, as it does for a name ending in "Objects"), as the grids name them.
        private static readonly Dictionary<string, string[]> Columns = new Dictionary<string, string[]>(StringComparer.OrdinalIgnoreCase)
        {
            ["Site Name"] = new[] { "Title" },
            ["Group Name"] = new[] { "Title" },
            ["User Name"] = new[] { "Title" },
            ["Items count"] = new[] { "ItemCount" },
            ["Files Count"] = new[] { "TotalFileCount" },
            ["Unique Item Count"] = new[] { "TotalUniqueItems" },
            ["Has Item with Unique Permissions"] = new[] { "HasUniqueScopes" },
            ["Total Items"] = new[] { "ItemsCount" },
            ["Total Size"] = new[] { "TotalSize", "StorageUsage" },
            ["List Template"] = new[] { "BaseTemplate" },
            ["Content Shared with"] = new[] { "SharingCapability" },
            // Not collected (no points): pages' views and visits.
            ["Page Views"] = new string[0],
            ["Page Visits"] = new string[0],
            ["List/Libraries count"] = new[] { "ListsCount+LibraryCount" },
            // The legend the audit grid groups by the users' kind.
            ["Internal vs External"] = new[] { "ExternalOrInternalUser" },
            ["Users"] = new[] { "UserName", "*" },
            ["Activities"] = new[] { "*" },
            ["Lists & Libraries"] = new[] { "*" }
        };

        private readonly ISqliteManager _store;
        private readonly ISPDataProvider _spDataProvider;

        /// <summary>With the data provider, charts of activities read the sites' audit rows.</summary>
        public GraphManager(ISqliteManager store, ISPDataProvider spDataProvider)
        {
            _store = store;
            _spDataProvider = spDataProvider;
        }

        public Task<List<GraphInformation>> GetGraphsAsync() => _store.GetGraphsAsync();

        public Task CreateGraphAsync(GraphInformation graph)
        {
            if (graph.Id == Guid.Empty)
                graph.Id = Guid.NewGuid();
            return _store.SaveGraphAsync(graph);
        }

        public Task UpdateGraphAsync(GraphInformation graph) => CreateGraphAsync(graph);

        public Task DeleteGraphAsync(Guid id) => _store.DeleteGraphAsync(id);

        public Task<List<ReportItem>> GetReportItemsAsync() => _store.GetReportItemsAsync();

        public Task AddOrUpdateReportItemAsync(ReportItem reportItem) => _store.SaveReportItemAsync(reportItem);

        public async Task<List<ActivityData>> GetGraphDataAsync(GraphInformation graph, List<SMResource> resources)
        {
            var rows = new List<object>();
            if (string.Equals(graph.YName, "Activities", StringComparison.OrdinalIgnoreCase) || graph.ReportOn == SPItemType.ActivityLogs)
            {
                // A chart of activities reads the audit rows of its period and operations (items'
                // creations and changes, as the audit grid lists them) that its kind reads (Reads).
                if (_spDataProvider != null)
                    rows.AddRange((await _spDataProvider.GetAuditReports(resources, new AuditFilter { DateFilter = graph.DateFilter, FromDateTime = graph.FromDate, ToDateTime = graph.ToDate, AuditOperations = graph.AuditOperations }))
                        .Where(r => Reads(graph.ReportOn, r)));
            }
            else
                foreach (var data in await Analytics.CollectedData.Of(_store, resources))
                    rows.AddRange(RowsOf(graph.ReportOn, data));

            // The chart's view filters keep the rows its full grid lists (e.g. "Is External User" checked: the external users' activities).
            rows = Filter(rows, graph.ViewFilters);
            // A legend the rows have a column for splits each series by its values, as the audit grid
            // groups the rows (one series a value, each with every X point, so they line up); a pie
            // draws one series, its points as slices, so there the legend's values are the slices.
            var legend = rows.Count > 0 && Value(rows[0], graph.SelectedLegend) != Missing ? graph.SelectedLegend : null;
            bool pie = graph.WidgeType == ChartControlType.Pie || graph.WidgeType == ChartControlType.PieC || graph.WidgeType == ChartControlType.PieChart;
            var series = new List<ActivityData>();
            foreach (var (yName, aggregate) in new[] { (graph.YName, graph.YAggregate), (graph.Y2Name, graph.Y2Aggregate) }.Where((y, i) => i == 0 || !string.IsNullOrEmpty(y.Item1)))
            {
                var all = Series(rows, legend != null && pie ? legend : graph.XName, yName, aggregate);
                if (legend == null || pie)
                    series.Add(all);
                else
                    foreach (var part in rows.GroupBy(r => Convert.ToString(Value(r, legend))).OrderBy(g => g.Key, StringComparer.OrdinalIgnoreCase))
                    {
                        var points = Series(part.ToList(), graph.XName, yName, aggregate).Activities;
                        series.Add(new ActivityData
                        {
                            Name = string.IsNullOrEmpty(graph.Y2Name) ? part.Key : part.Key + " " + yName,
                            Activities = all.Activities.Select(a => new ActivityCount { Name = a.Name, ActivityDate = a.ActivityDate, Count = points.FirstOrDefault(p => p.Name == a.Name)?.Count ?? 0 }).ToList()
                        });
                    }
            }
            return series;
        }

        /// <summary>The collected rows of one site collection that a chart on the kind reads, as the kind's grid shows them.</summary>
        private static IEnumerable<object> RowsOf(SPItemType reportOn, SiteCollectionData data)
        {
            switch (reportOn)
            {
                case SPItemType.Site:
                case SPItemType.Sites:
                case SPItemType.TenantSites:
                case SPItemType.SiteClassicSites:
                case SPItemType.SiteCommunication:
                    return new object[] { Analytics.CollectedData.ToSite<SPO365TenantSite>(data) };
                case SPItemType.Web:
                    // The sub webs, as the web grid lists them (the root web is the site).
                    return Analytics.CollectedData.ToWebs(data).Where(w => w.DepthCount > 0);
                case SPItemType.SiteWeb:
                    return Analytics.CollectedData.ToWebs(data);
                case SPItemType.List:
                case SPItemType.Resource:
                    return Analytics.CollectedData.ToLists(data);
                case SPItemType.Library:
                case SPItemType.Documents:
                    return Analytics.CollectedData.ToLists(data).Where(l => l.IsLibrary);
                case SPItemType.User:
                case SPItemType.USER:
                case SPItemType.UserActivity:
                    return data.Users;
                case SPItemType.Group:
                case SPItemType.GroupActivity:
                    return data.Groups;
                case SPItemType.ContentType:
                case SPItemType.ContentTypes:
                    return data.ContentTypes;
                case SPItemType.Permission:
                case SPItemType.RoleAssignment:
                    return data.RoleAssignments;
                default:
                    // Items and columns: the collection gathers none.
                    return Enumerable.Empty<object>();
            }
        }

        /// <summary>
        /// One series: the rows that hold the X and Y columns grouped by the X column's value (a
        /// date column groups by day), each group's value the aggregate of the Y column in X order:
        /// Sum, Average, Max and Min of a number, Distinct the different values; Count (or none)
        /// counts the rows, or adds up a number column (an item count, a size).
        /// </summary>
        private static ActivityData Series(List<object> rows, string xName, string yName, string aggregate)
        {
            var series = new ActivityData { Name = yName };
            var points = rows.Select(r => (X: Value(r, xName), Y: Value(r, yName)))
                             .Where(p => p.Y != Missing && p.X != Missing && !string.IsNullOrEmpty(Convert.ToString(p.X)));
            foreach (var group in points.GroupBy(p => Key(p.X)).OrderBy(g => g.Key.Date).ThenBy(g => g.Key.Name, StringComparer.OrdinalIgnoreCase))
            {
                var values = group.Select(p => p.Y).ToList();
                double value;
                switch ((aggregate ?? string.Empty).Trim().ToLowerInvariant())
                {
                    case "sum": value = values.Sum(Number); break;
                    case "average": case "avg": value = values.Average(Number); break;
                    case "max": case "maximum": value = values.Max(Number); break;
                    case "min": case "minimum": value = values.Min(Number); break;
                    case "distinct": case "distinct count": case "distinctcount":
                        value = values.Where(v => v != null).Select(v => v is string text ? text.ToLowerInvariant() : v).Distinct().Count(); break;
                    default: value = values.Sum(v => v is ICollection || v is IConvertible && !(v is string || v is bool || v is Enum || v is DateTime) ? Number(v) : 1); break;
                }
                series.Activities.Add(new ActivityCount { Name = group.Key.Name, ActivityDate = group.Key.Date, Count = (int)Math.Round(value) });
            }
            return series;
        }

        private static (string Name, DateTime Date) Key(object value)
        {
            if (value is DateTime date)
                return (date.Date.ToShortDateString(), date.Date);
            if (value is IEnumerable list && !(value is string))
                value = string.Join(";", list.Cast<object>());
            return (Convert.ToString(value) ?? string.Empty, DateTime.MinValue);
        }

        private static readonly object Missing = new object();

        /// <summary>
        /// The row's value of the column the chart names (Missing when its rows have no such column,
        /// or the collection gathers none, as Columns' empty entries and a list's size):
        /// its property described by that name (the audit rows'), else the property Columns gives
        /// for it, else its property whose name is the axis name without spaces (e.g. "Storage Used").
        /// </summary>
        private static object Value(object row, string columnName)
        {
            if (string.IsNullOrEmpty(columnName))
                return Missing;
            var type = row.GetType();
            var described = type.GetProperties().FirstOrDefault(p => string.Equals(p.GetCustomAttribute<DescriptionAttribute>()?.Description, columnName, StringComparison.OrdinalIgnoreCase));
            if (described != null)
                return described.GetValue(row);
            var names = Columns.TryGetValue(columnName, out var aliases) ? aliases : columnName.EndsWith(" Objects", StringComparison.OrdinalIgnoreCase) ? new[] { "*" } : new string[0];
            // A column not collected; a list's size (only a library's files are read).
            if (aliases?.Length == 0 || row is SPO365List list && !list.IsLibrary && string.Equals(columnName, "Total Size", StringComparison.OrdinalIgnoreCase))
                return Missing;
            foreach (var name in names.Concat(new[] { columnName.Replace(" ", string.Empty) }))
            {
                if (name == "*")
                    return row;
                var parts = name.Split('+').Select(n => type.GetProperty(n, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase)).ToList();
                if (parts.All(p => p != null))
                    return parts.Count == 1 ? parts[0].GetValue(row) : parts.Sum(p => Number(p.GetValue(row)));
            }
            return Missing;
        }

        /// <summary>Whether a chart (or an "Activity On" filter) on this kind reads the audit row: content types and columns have none, webs leave out the root webs' (the web grid lists the sub webs).</summary>
        private static bool Reads(SPItemType kind, AuditReportView row)
        {
            return !new[] { SPItemType.ContentType, SPItemType.ContentTypes, SPItemType.Column, SPItemType.SiteColumn, SPItemType.SiteColumns }.Contains(kind)
                && (kind != SPItemType.Web || !string.Equals(row.SiteUrl, row.SiteCollectionUrl, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// The rows a report's view filters (AuditFilter.ViewFilters, a chart's ViewFilters) keep. A
        /// filter tests the row's value of its column, read as Value reads a chart's column (on the row,
        /// else on the object the row wraps, e.g. a group's statistics' Group), against its text, else
        /// the enum member EnumType names, else its date (the same day); a yes/no column against its
        /// Yes/No text or IsChecked; with audit operations it keeps the rows whose activity is among them.
        /// LogicalOperator joins it to the filters before it (Or; else And). A filter on a column the
        /// rows do not have is not applied.
        /// </summary>
        internal static List<T> Filter<T>(IEnumerable<T> rows, List<ViewFilter> filters)
        {
            var applied = (filters ?? new List<ViewFilter>()).Where(f => !string.IsNullOrEmpty(f?.SelectedColumn?.Name)).Select(f => (Filter: f, Wanted: Wanted(f))).ToList();
            return rows.Where(row =>
            {
                bool? kept = null;
                foreach (var (filter, wanted) in applied)
                {
                    var value = Value(row, filter.SelectedColumn.Name);
                    if (value == Missing)
                        value = row.GetType().GetProperties().Where(p => p.PropertyType.IsClass && p.PropertyType != typeof(string) && !typeof(IEnumerable).IsAssignableFrom(p.PropertyType))
                                   .Select(p => p.GetValue(row)).Where(v => v != null).Select(v => Value(v, filter.SelectedColumn.Name)).FirstOrDefault(v => v != Missing) ?? Missing;
                    if (value == Missing)
                        continue;
                    bool match = Matches(row, value, filter, wanted);
                    kept = kept == null ? match : filter.LogicalOperator == LogicalOperator.Or ? kept.Value || match : kept.Value && match;
                }
                return kept != false;
            }).ToList();
        }

        /// <summary>The value a filter compares with: its text, else the enum member EnumType names, else its date.</summary>
        private static object Wanted(ViewFilter filter)
        {
            var member = string.IsNullOrEmpty(filter.EnumType) ? null : typeof(ViewFilter).GetProperties()
                .FirstOrDefault(p => p.PropertyType.IsEnum && (p.Name == filter.EnumType || p.PropertyType.Name == filter.EnumType + "Type"));
            return !string.IsNullOrEmpty(filter.CustomValue) ? filter.CustomValue : member != null ? member.GetValue(filter) : filter.DateTime;
        }

        private static bool Matches(object row, object value, ViewFilter filter, object wanted)
        {
            var op = filter.FilterOperator;
            bool negated = op == FilterOperator.NotEqualTo || op == FilterOperator.NotContains || op == FilterOperator.NotEqualToAny;
            // The activity filter: the rows whose operation is one of those chosen (none chosen: every one).
            if (value is AuditOperation operation && filter.AuditOperations != null && string.IsNullOrEmpty(filter.CustomValue))
                return filter.AuditOperations.Count == 0 || filter.AuditOperations.Contains(operation) != negated;
            // "Activity On" a kind (the chart templates' ActivityLogs, Document, Item ...): the audit rows a chart on that kind reads.
            if (wanted is SPItemType kind && row is AuditReportView audit)
                return Reads(kind, audit) != negated;
            if (value is bool flag)
            {
                string yesNo = (filter.CustomValue ?? string.Empty).Trim().ToLowerInvariant();
                return (flag == (yesNo == "yes" || yesNo == "true" || yesNo != "no" && yesNo != "false" && filter.IsChecked)) != negated;
            }
            string text = value is IEnumerable list && !(value is string) ? string.Join(";", list.Cast<object>()) : Convert.ToString(value) ?? string.Empty;
            string other = Convert.ToString(wanted) ?? string.Empty;
            switch (op)
            {
                case FilterOperator.Contains: case FilterOperator.NotContains:
                    return text.IndexOf(other, StringComparison.OrdinalIgnoreCase) >= 0 != negated;
                case FilterOperator.BeginsWith: return text.StartsWith(other, StringComparison.OrdinalIgnoreCase);
                case FilterOperator.EndsWith: return text.EndsWith(other, StringComparison.OrdinalIgnoreCase);
                case FilterOperator.IsNull: return text.Length == 0;
                case FilterOperator.IsNotNull: return text.Length > 0;
                case FilterOperator.EqualToAny: case FilterOperator.NotEqualToAny: case FilterOperator.EqualToAll:
                    var values = text.Split(';');
                    var picked = other.Split(';', ',').Select(v => v.Trim()).Where(v => v.Length > 0);
                    return (op == FilterOperator.EqualToAll ? picked.All(p => values.Any(v => Compare(v, p) == 0)) : picked.Any(p => values.Any(v => Compare(v, p) == 0))) != negated;
                case FilterOperator.GreaterThan: return Compare(value, wanted) > 0;
                case FilterOperator.GreaterThanorEqualTo: return Compare(value, wanted) >= 0;
                case FilterOperator.LessThan: return Compare(value, wanted) < 0;
                case FilterOperator.LessThanorEqualTo: return Compare(value, wanted) <= 0;
                default: return Compare(value, wanted) == 0 != negated;
            }
        }

        /// <summary>A column's value against a filter's: dates by day, numbers by value, an enum by its name or description, else the texts ignoring case.</summary>
        private static int Compare(object value, object wanted)
        {
            if (value is DateTime date && (wanted is DateTime || DateTime.TryParse(Convert.ToString(wanted), out _)))
                return date.Date.CompareTo((wanted as DateTime? ?? DateTime.Parse(Convert.ToString(wanted))).Date);
            if (value is Enum && wanted is Enum && value.GetType() == wanted.GetType())
                return Convert.ToInt64(value).CompareTo(Convert.ToInt64(wanted));
            var member = value as Enum ?? wanted as Enum;
            if (member != null && string.Equals(member.GetEnumDescription(), Convert.ToString(ReferenceEquals(member, value) ? wanted : value), StringComparison.OrdinalIgnoreCase))
                return 0;
            if (!(value is Enum) && value is IConvertible && !(value is string) && double.TryParse(Convert.ToString(wanted), out var number))
                return Number(value).CompareTo(number);
            return string.Compare(Convert.ToString(value), Convert.ToString(wanted), StringComparison.OrdinalIgnoreCase);
        }

        private static double Number(object value)
        {
            switch (value)
            {
                case null: return 0;
                case bool b: return b ? 1 : 0;
                case ICollection collection: return collection.Count;
                case IConvertible c when !(value is string) && !(value is DateTime): return Convert.ToDouble(c);
                default: return double.TryParse(Convert.ToString(value), out var d) ? d : 0;
            }
        }

        public void Dispose()
        {
        }
    }
}
