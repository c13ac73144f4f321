/*
 * Runs a CAML query on a list and returns the matching items as a DataTable of string columns. The
 * columns come from the query's ViewFields when it names any, and from all list fields otherwise.
 * ViewFieldNames finds those names by parsing the query as XML.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using System.Xml;
using Cyrenex.SharePoint.Client;
using Cyrenex.SPMigrator.Helper.Common;
using Cyrenex.SPMigrator.SKModels;
using SharePointHost;

namespace Cyrenex.SPMigrator.Services.Helper
{
    public partial class SKListItemHelper
    {
        public Task<DataTable> GetItemsByCamlQuery(SKListOrLibrary list, Connection connection, string siteUrl, string camlQuery)
        {
            // A null connection falls back to the source connection, and an empty siteUrl falls
            // back to the list's site.
            var web = Web(connection ?? MigrationConfig?.SourceConnection, string.IsNullOrEmpty(siteUrl) ? list.SiteUrl : siteUrl);
            var spList = SharePointRequest.List(web, list);
            Logger?.LogInfoMessage($"GetItemsByCamlQuery : running the CAML query on list '{spList.Title}'");
            // The server evaluates the query (and refuses a field the list does not have).
            var items = spList.GetItems(camlQuery);

            List<SPField> columns;
            lock (web.Server.SyncRoot)
            {
                var viewFields = ViewFieldNames(camlQuery);
                // With ViewFields present, ID is put first and repeated names collapse, ignoring
                // case. Names the list lacks are dropped instead of failing. ViewFields Title,
                // title and Foo on a list without Foo give the columns ID and Title.
                columns = viewFields.Count == 0
                    ? spList.Fields.ToList()
                    : new[] { "ID" }.Concat(viewFields).Distinct(StringComparer.OrdinalIgnoreCase)
                        .Select(name => spList.GetField(name)).Where(f => f != null).ToList();
            }

            var table = new DataTable(spList.Title);
            foreach (var field in columns)
                table.Columns.Add(new DataColumn(field.InternalName, typeof(string)) { Caption = field.Title });
            foreach (var item in items)
            {
                var row = table.NewRow();
                foreach (var field in columns)
                    row[field.InternalName] = field.InternalName.Equals("ID", StringComparison.OrdinalIgnoreCase)
                        ? item.Id.ToString()
                        : (item.Values.TryGetValue(field.InternalName, out var value) ? value : null) ?? (object)DBNull.Value;
                table.Rows.Add(row);
            }
            return Task.FromResult(table);
        }

        private static List<string> ViewFieldNames(string camlQuery)
        {
            var doc = new XmlDocument();
            // Wrapping the query in one root lets several top-level elements, such as Query and
            // ViewFields, parse as one document. A query that is not well-formed XML throws here.
            doc.LoadXml("<CamlRoot>" + (camlQuery ?? string.Empty) + "</CamlRoot>");
            // Matching on local-name() finds the elements whatever namespace they carry. FieldRefs
            // without a Name are skipped.
            return doc.SelectNodes("//*[local-name()='ViewFields']/*[local-name()='FieldRef']").OfType<XmlElement>()
                .Select(e => e.GetAttribute("Name")).Where(n => !string.IsNullOrEmpty(n)).ToList();
        }
    }
}
