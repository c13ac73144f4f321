using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Cyrenex.SKGovernance.Services.AuditManager;
using Cyrenex.SKGovernance.Services.Models;
using Cyrenex.SPMigrator.SKModels.Governance;
using Cyrenex.SPMigrator.SKModels.Office365API;
using Cyrenex.SPMigrator.SKModels.SecurityManager;

namespace Cyrenex.SKGovernance.Services.Graphs
{
    /// <summary>Keeps the saved charts in the local governance store and computes their series from the collected data.</summary>
    public class GraphManager : IGraphManager
    {
        // Axis names the chart dialog offers for an object's name (e.g. "Site Name", "User Name").
        private static readonly string[] NameColumns = { "Title", "Name", "ListTitle", "WebTitle", "PrincipalName", "LoginName" };

        private readonly ISqliteManager _store;

        public GraphManager(ISqliteManager store)
        {
            _store = store;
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
            foreach (var data in await Analytics.CollectedData.Of(_store, resources))
                rows.AddRange(RowsOf(graph.ReportOn, data));

            var series = new List<ActivityData> { Series(rows, graph.XName, graph.YName, graph.YAggregate) };
            if (!string.IsNullOrEmpty(graph.Y2Name))
                series.Add(Series(rows, graph.XName, graph.Y2Name, graph.Y2Aggregate));
            return series;
        }

        /// <summary>The collected rows of one site collection that a chart on the kind reads.</summary>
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
                case SPItemType.SiteWeb:
                    return Analytics.CollectedData.ToWebs(data);
                case SPItemType.List:
                    return data.Lists.Where(l => !l.IsLibrary);
                case SPItemType.Library:
                    return data.Lists.Where(l => l.IsLibrary);
                case SPItemType.Resource:
                    return data.Lists;
                case SPItemType.User:
                case SPItemType.USER:
                    return data.Users;
                case SPItemType.Group:
                    return data.Groups;
                case SPItemType.ContentType:
                case SPItemType.ContentTypes:
                    return data.ContentTypes;
                case SPItemType.Permission:
                case SPItemType.RoleAssignment:
                    return data.RoleAssignments;
                default:
                    // Activity logs, documents, items and columns: the collection gathers none.
                    return Enumerable.Empty<object>();
            }
        }

        /// <summary>
        /// One series: the rows grouped by the X column's value (a date column groups by day),
        /// each group's value the aggregate of the Y column (Count counts the rows; Sum, Average,
        /// Max and Min read a numeric column), in X order.
        /// </summary>
        private static ActivityData Series(List<object> rows, string xName, string yName, string aggregate)
        {
            var series = new ActivityData { Name = yName };
            foreach (var group in rows.GroupBy(r => Key(Value(r, xName, true))).OrderBy(g => g.Key.Date).ThenBy(g => g.Key.Name, StringComparer.OrdinalIgnoreCase))
            {
                var values = group.Select(r => Number(Value(r, yName, false))).ToList();
                double value;
                switch ((aggregate ?? "Count").Trim().ToLowerInvariant())
                {
                    case "sum": value = values.Sum(); break;
                    case "average": case "avg": value = values.Count == 0 ? 0 : values.Average(); break;
                    case "max": case "maximum": value = values.DefaultIfEmpty(0).Max(); break;
                    case "min": case "minimum": value = values.DefaultIfEmpty(0).Min(); break;
                    case "distinct count": case "distinctcount":
                        value = group.Select(r => Convert.ToString(Value(r, yName, true))).Distinct(StringComparer.OrdinalIgnoreCase).Count(); break;
                    default: value = group.Count(); break;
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

        /// <summary>
        /// The row's value of the column the chart names: its property whose name is the axis name
        /// without spaces (e.g. "Storage Used"), else (when nameFallback) the row's name column for
        /// an axis naming an object ("Site Name", "User Name", "Scope" ...).
        /// </summary>
        private static object Value(object row, string columnName, bool nameFallback)
        {
            if (string.IsNullOrEmpty(columnName))
                return null;
            var type = row.GetType();
            var key = columnName.Replace(" ", string.Empty);
            var property = type.GetProperty(key, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
            if (property == null && nameFallback)
                property = NameColumns.Select(n => type.GetProperty(n)).FirstOrDefault(p => p != null && p.GetValue(row) != null);
            return property?.GetValue(row);
        }

        private static double Number(object value)
        {
            switch (value)
            {
                case null: return 0;
                case bool b: return b ? 1 : 0;
                case IConvertible c when !(value is string) && !(value is DateTime): return Convert.ToDouble(c);
                default: return double.TryParse(Convert.ToString(value), out var d) ? d : 0;
            }
        }

        public void Dispose()
        {
        }
    }
}
