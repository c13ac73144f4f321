/*
 * Checks the CAML text that QueryBuilder.GetQuery writes for query-builder rows: one filter kind
 * for each theory case, then the joining, sorting, row-limit and view-field rules together. Row
 * builds a filter the way the query view fills one, and CamlQueryRunTests reuses it to run the
 * same kind of rows against a list. GetQuery's output is parsed back through Parse, so the
 * comparisons are made on XML and not on raw spacing or quoting.
 */
using System;
using System.Linq;
using System.Xml;
using Caliburn.Micro;
using Cyrenex.SPMigrator.SKModels.SharePoint;
using Cyrenex.SPMigrator.WPF.App.CAMLQueryBuilder;
using Cyrenex.SPMigrator.WPF.App.CAMLQueryBuilder.Models;
using Cyrenex.SPMigrator.WPF.App.CAMLQueryBuilder.Models.FilterValues;
using Xunit;

namespace Cyrenex.SPMigrator.Tests.Caml
{
    /// <summary>The CAML text QueryBuilder writes from the query builder's rows.</summary>
    public class QueryBuilderTests
    {
        /// <summary>
        /// A filter row on field internalName of the type as the query view fills it: the typed
        /// value, or the values of its IN dialog (value split at ';') as EditInValues keeps them.
        /// </summary>
        internal static Filter Row(string internalName, string type, FilterOperator op, string value, LogicalOperator join = LogicalOperator.And)
        {
            // A DateTime field is the date-time subclass with the date-and-time format, and the
            // DateTime case expects it to come out as a full timestamp with
            // IncludeTimeValue="true"; every other type is a plain SKField.
            SKField field = type == FieldTypes.DateTime ? new SKFieldDateTime { Format = DateTimeFormat.DateTime } : new SKField();
            field.Id = Guid.NewGuid();
            field.InternalName = internalName;
            field.FieldTypeAsString = type;
            // The typed text stays on FilterFieldValue; the filter's own SelectedFilterValue,
            // which exists from construction, gets the field, the operator and the join.
            var filter = new Filter { FilterFieldValue = value };
            var selected = filter.SelectedFilterValue;
            selected.FilterSkField = new FilterSkField(field);
            selected.FilterOperator = op;
            selected.LogicalOperator = join;
            // For In, the value is split at ';' and turned into the IN dialog's values by
            // CAMLQueryViewModel.InValues: "a;b" gives a and b, "3;4" gives 3 and 4, and a null
            // value gives one empty entry.
            if (op == FilterOperator.In)
                selected.SelectedFieldValues = CAMLQueryViewModel.InValues(filter, (value ?? string.Empty).Split(';'));
            return filter;
        }

        /// <summary>The query's fragments under one root, whitespace dropped, attributes in double quotes.</summary>
        private static XmlElement Parse(string caml)
        {
            var doc = new XmlDocument();
            // GetQuery returns sibling fragments (ViewFields, Query, QueryOptions) with no single
            // root, so they are wrapped in r before loading; the XPath and InnerXml below work
            // from r.
            doc.LoadXml("<r>" + caml + "</r>");
            return doc.DocumentElement;
        }

        /// <summary>
        /// Each case names its field F. The cases cover the escaped "&lt;" in text, Boolean "true"
        /// written as 1, 3:04:05 PM written as the Z-marked 15:04:05 with IncludeTimeValue, and
        /// IsNull with no Value element. They also cover Lookup, which uses its text for Eq but
        /// LookupId="TRUE" with Integer values for In.
        /// </summary>
        [Theory]
        [InlineData("Text", FilterOperator.Eq, "a<b", "<Eq><FieldRef Name=\"F\" /><Value Type=\"Text\">a&lt;b</Value></Eq>")]
        [InlineData("Number", FilterOperator.Gt, "5", "<Gt><FieldRef Name=\"F\" /><Value Type=\"Number\">5</Value></Gt>")]
        [InlineData("Text", FilterOperator.IsNull, null, "<IsNull><FieldRef Name=\"F\" /></IsNull>")]
        [InlineData("Boolean", FilterOperator.Eq, "true", "<Eq><FieldRef Name=\"F\" /><Value Type=\"Boolean\">1</Value></Eq>")]
        [InlineData("DateTime", FilterOperator.Geq, "1/2/2024 3:04:05 PM", "<Geq><FieldRef Name=\"F\" /><Value IncludeTimeValue=\"true\" Type=\"DateTime\">2024-01-02T15:04:05Z</Value></Geq>")]
        [InlineData("Lookup", FilterOperator.Eq, "Red", "<Eq><FieldRef Name=\"F\" /><Value Type=\"Lookup\">Red</Value></Eq>")]
        [InlineData("User", FilterOperator.Eq, "Ann", "<Eq><FieldRef Name=\"F\" /><Value Type=\"User\">Ann</Value></Eq>")]
        [InlineData("Text", FilterOperator.In, "a;b", "<In><FieldRef Name=\"F\" /><Values><Value Type=\"Text\">a</Value><Value Type=\"Text\">b</Value></Values></In>")]
        [InlineData("Lookup", FilterOperator.In, "3;4", "<In><FieldRef Name=\"F\" LookupId=\"TRUE\" /><Values><Value Type=\"Integer\">3</Value><Value Type=\"Integer\">4</Value></Values></In>")]
        public void Each_kind_of_filter_becomes_its_where_clause(string type, FilterOperator op, string value, string expectedWhere)
        {
            var query = new Query { Filters = new BindableCollection<Filter> { Row("F", type, op, value) } };

            var caml = Parse(new QueryBuilder().GetQuery(query));

            // Only the Where element under Query is compared, so the ViewFields, OrderBy and
            // QueryOptions that GetQuery may add are ignored here.
            Assert.Equal("<Where>" + expectedWhere + "</Where>", caml.SelectSingleNode("Query/Where").OuterXml);
        }

        // Rows join left to right, each by its own operator; a row with no field adds nothing.
        // Descending sorts say so, ascending ones leave the attribute out; the row limit goes to
        // QueryOptions and the chosen fields to ViewFields.
        [Fact]
        public void Rows_join_in_order_with_order_by_row_limit_and_view_fields()
        {
            // The Amount field is taken from a built row, so it is a full Number field, and that
            // one instance is reused for ViewFields and for the descending sort.
            var amount = Row("Amount", "Number", FilterOperator.Gt, "1", LogicalOperator.Or).SelectedFilterValue.FilterSkField.SKField;
            // Trace: Title = x joins Amount > 1 by its And, and the empty Filter() between them is
            // skipped. Amount's Or then joins that pair with Title IsNull, giving Or(And(Eq, Gt),
            // IsNull); the last row's And joins nothing. For sorting, Amount descending writes
            // Ascending="FALSE", Title with no sort type set writes no attribute, and the empty
            // OrderBy writes nothing.
            var query = new Query
            {
                SelectedFields = new BindableCollection<SKField> { new SKField { InternalName = "Title" }, amount },
                Filters = new BindableCollection<Filter>
                {
                    Row("Title", "Text", FilterOperator.Eq, "x", LogicalOperator.And),
                    new Filter(),
                    Row("Amount", "Number", FilterOperator.Gt, "1", LogicalOperator.Or),
                    Row("Title", "Text", FilterOperator.IsNull, null)
                },
                OrderBys = new BindableCollection<OrderBy>
                {
                    new OrderBy { SelectedOrderByValue = new SelectedOrderByValue { SKField = amount, SortType = SortType.Descending } },
                    new OrderBy { SelectedOrderByValue = new SelectedOrderByValue { SKField = new SKField { InternalName = "Title" } } },
                    new OrderBy()
                },
                QueryOptions = new QueryOptions { RowLimit = 2 }
            };

            var caml = Parse(new QueryBuilder().GetQuery(query));

            // The fragments come back in the order ViewFields, Query, QueryOptions, with RowLimit
            // 2 inside QueryOptions and not in Query.
            Assert.Equal("<ViewFields><FieldRef Name=\"Title\" /><FieldRef Name=\"Amount\" /></ViewFields>"
                + "<Query><Where><Or><And>"
                + "<Eq><FieldRef Name=\"Title\" /><Value Type=\"Text\">x</Value></Eq>"
                + "<Gt><FieldRef Name=\"Amount\" /><Value Type=\"Number\">1</Value></Gt>"
                + "</And><IsNull><FieldRef Name=\"Title\" /></IsNull></Or></Where>"
                + "<OrderBy><FieldRef Name=\"Amount\" Ascending=\"FALSE\" /><FieldRef Name=\"Title\" /></OrderBy></Query>"
                + "<QueryOptions><RowLimit>2</RowLimit></QueryOptions>", caml.InnerXml);
        }
    }
}
