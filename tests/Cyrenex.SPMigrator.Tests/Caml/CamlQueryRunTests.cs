using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Autofac;
using Caliburn.Micro;
using Cyrenex.SPMigrator.Helper.Common;
using Cyrenex.SPMigrator.Helper.Logger;
using Cyrenex.SPMigrator.Helper.Migration;
using Cyrenex.SPMigrator.Services.Contracts.Helper;
using Cyrenex.SPMigrator.Services.Factory;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.WPF.App.CAMLQueryBuilder;
using Cyrenex.SPMigrator.WPF.App.CAMLQueryBuilder.Models;
using Cyrenex.SPMigrator.WPF.App.CAMLQueryBuilder.Models.FilterValues;
using SharePointHost;
using Xunit;
using FilterOperator = Cyrenex.SPMigrator.WPF.App.CAMLQueryBuilder.FilterOperator;
using LogicalOperator = Cyrenex.SPMigrator.WPF.App.CAMLQueryBuilder.LogicalOperator;

namespace Cyrenex.SPMigrator.Tests.Caml
{
    /// <summary>
    /// A query the builder writes, run on a list of the SharePoint stand-in through the list item
    /// helper the query editor's Run uses.
    /// </summary>
    public class CamlQueryRunTests : IDisposable
    {
        /// <summary>
        /// Interlocked.Increment returns the new value, so the first test's server listens on 6901,
        /// the next on 6902, and so on.
        /// </summary>
        private static int _port = 6900;
        private readonly SharePointServer _sp;
        private readonly IContainer _container;
        private readonly IMigrationBaseFactory _factory;
        private readonly Connection _connection;
        private readonly SKListOrLibrary _list;

        public CamlQueryRunTests()
        {
            _sp = SharePointServer.Start($"http://127.0.0.1:{Interlocked.Increment(ref _port)}");
            var tasks = _sp.FindWeb("/").AddList("Tasks", "Lists/Tasks", false);
            tasks.AddField("Amount", "Amount", "Number");
            tasks.AddField("Color", "Color", "Lookup");
            // The rows, in list order, are a (5, Red), b (1, Blue), x (0, Red), c (12, Green) and
            // d (3, Blue). A lookup value is written as "id;#text", so Red is lookup id 1, Blue is
            // 2 and Green is 3.
            foreach (var (title, amount, color) in new[] { ("a", "5", "1;#Red"), ("b", "1", "2;#Blue"), ("x", "0", "1;#Red"), ("c", "12", "3;#Green"), ("d", "3", "2;#Blue") })
                tasks.AddItem(new Dictionary<string, string> { ["Title"] = title, ["Amount"] = amount, ["Color"] = color });
            _list = new SKListOrLibrary { Id = tasks.Id, Title = "Tasks" };
            _connection = new Connection { SiteUrl = _sp.BaseUrl, RootSiteUrl = _sp.BaseUrl, SPVersion = SharePointVersion.O365 };

            var builder = new ContainerBuilder();
            builder.RegisterModule<MigrationServicesModule>();
            _container = builder.Build();
            var config = new MigrationConfigPackage { Logger = new SKLogger(Guid.NewGuid()), SourceConnection = _connection };
            _factory = _container.BeginLifetimeScope(b => b.RegisterInstance(config)).Resolve<IMigrationBaseFactory>();
        }

        public void Dispose()
        {
            _container.Dispose();
            _sp.Stop();
        }

        /// <summary>
        /// Resolves a new helper for each run and disposes it afterwards; the query text goes in as
        /// given, so a test can also pass hand-written CAML.
        /// </summary>
        private async Task<DataTable> Run(string caml)
        {
            using (var helper = _factory.GetInstance<ISKListItemHelper>())
                return await helper.GetItemsByCamlQuery(_list, _connection, null, caml);
        }

        // (Amount >= 3 or Title = x), largest amount first, two rows, Title and Amount only.
        [Fact]
        public async Task The_list_returns_the_items_the_query_picks_in_its_order_up_to_the_row_limit()
        {
            // Trace: the Or on the first row joins it to the second, so Amount >= 3 or Title = x
            // keeps a (5), x (0), c (12) and d (3). Sorted by Amount descending, that is c, a, d,
            // x, and RowLimit 2 keeps c and a. Amount is sorted on without being a selected field.
            var query = new Query
            {
                SelectedFields = new BindableCollection<SKModels.SharePoint.SKField> { new SKModels.SharePoint.SKField { InternalName = "Title" } },
                Filters = new BindableCollection<Filter>
                {
                    QueryBuilderTests.Row("Amount", "Number", FilterOperator.Geq, "3", LogicalOperator.Or),
                    QueryBuilderTests.Row("Title", "Text", FilterOperator.Eq, "x")
                },
                OrderBys = new BindableCollection<OrderBy>
                {
                    new OrderBy { SelectedOrderByValue = new SelectedOrderByValue { SKField = new SKModels.SharePoint.SKField { InternalName = "Amount" }, SortType = SortType.Descending } }
                },
                QueryOptions = new QueryOptions { RowLimit = 2 }
            };

            var table = await Run(new QueryBuilder().GetQuery(query));

            // The table holds the selected field plus ID, and not Amount, even though the query
            // sorts on it.
            Assert.Equal(new[] { "ID", "Title" }, table.Columns.Cast<DataColumn>().Select(c => c.ColumnName));
            Assert.Equal(new[] { "c", "a" }, table.Rows.Cast<DataRow>().Select(r => (string)r["Title"]));
        }

        // A lookup row: its IN values are item ids, a typed value is the looked-up text.
        [Theory]
        [InlineData(FilterOperator.In, "1;3", "a,x,c")]
        [InlineData(FilterOperator.Eq, "Blue", "b,d")]
        public async Task A_lookup_filter_matches_by_item_id_or_text(FilterOperator op, string value, string expected)
        {
            // In with "1;3" matches Color lookup ids 1 and 3, which are Red (a, x) and Green (c);
            // Eq with "Blue" compares the shown text and keeps b and d. With no order-by, the rows
            // keep list order.
            var query = new Query { Filters = new BindableCollection<Filter> { QueryBuilderTests.Row("Color", "Lookup", op, value) } };

            var table = await Run(new QueryBuilder().GetQuery(query));

            Assert.Equal(expected.Split(','), table.Rows.Cast<DataRow>().Select(r => (string)r["Title"]));
        }

        // A date and time field is compared with its time: from 3 PM on 2 January keeps the 4 PM item only.
        [Fact]
        public async Task A_date_and_time_filter_compares_the_time_too()
        {
            var tasks = _sp.FindWeb("/").GetListById(_list.Id);
            tasks.AddField("Due", "Due", "DateTime");
            tasks.AddItem(new Dictionary<string, string> { ["Title"] = "e", ["Due"] = "2024-01-02T14:00:00Z" });
            tasks.AddItem(new Dictionary<string, string> { ["Title"] = "f", ["Due"] = "2024-01-02T16:00:00Z" });
            // QueryBuilder writes this value as 2024-01-02T15:00:00Z with IncludeTimeValue="true"
            // (see the DateTime case in QueryBuilderTests). Item e at 14:00 falls before it and f
            // at 16:00 passes; compared by date alone, both would match.
            var query = new Query { Filters = new BindableCollection<Filter> { QueryBuilderTests.Row("Due", "DateTime", FilterOperator.Geq, "1/2/2024 3:00:00 PM") } };

            var table = await Run(new QueryBuilder().GetQuery(query));

            Assert.Equal(new[] { "f" }, table.Rows.Cast<DataRow>().Select(r => (string)r["Title"]));
        }

        [Fact]
        public async Task A_field_the_list_does_not_have_is_refused()
        {
            // Hand-written CAML that bypasses QueryBuilder and names a field the Tasks list lacks;
            // the run has to throw InvalidOperationException naming that field instead of
            // returning an empty table.
            var caml = "<Query><Where><Eq><FieldRef Name='Missing' /><Value Type='Text'>a</Value></Eq></Where></Query>";

            var error = await Assert.ThrowsAsync<InvalidOperationException>(() => Run(caml));

            Assert.Contains("Missing", error.Message);
        }
    }
}
