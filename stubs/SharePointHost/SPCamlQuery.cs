// Stand-in for SharePoint's evaluation of a CAML query over a list (what SPList.GetItems(SPQuery)
// and the Lists web service's GetListItems do on the server): the Where clause picks the items,
// OrderBy sorts them, RowLimit cuts them, and ViewAttributes Scope says which folders count.
// The query may be a View element, a Query element, or the fragments a query builder writes
// (ViewFields, Query, QueryOptions) side by side.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml;

namespace SharePointHost
{
    public static class SPCamlQuery
    {
        /// <summary>
        /// The items of list that the query returns, in its order. Without a Scope only the items
        /// of the root folder count; Recursive takes the files and items of every folder, and
        /// RecursiveAll the folders as well. Without OrderBy items come by ID.
        /// </summary>
        public static List<SPListItem> Run(SPList list, string queryXml)
        {
            var root = Parse(queryXml);
            string scope = (Find(root, "ViewAttributes") as XmlElement)?.GetAttribute("Scope") ?? string.Empty;
            var where = Find(root, "Where");
            var orderBy = Find(root, "OrderBy");
            int rowLimit = int.TryParse(Find(root, "RowLimit")?.InnerText.Trim(), out var limit) ? limit : 0;

            List<SPListItem> items;
            lock (list.Web.Server.SyncRoot)
                items = list.Items.Where(i => InScope(list, i, scope)).OrderBy(i => i.Id).ToList();

            var condition = where == null ? null : FirstElement(where);
            if (condition != null)
                items = items.Where(i => Matches(list, i, condition)).ToList();

            var keys = orderBy?.ChildNodes.OfType<XmlElement>().Where(e => e.LocalName == "FieldRef").ToList() ?? new List<XmlElement>();
            if (keys.Count > 0)
            {
                IOrderedEnumerable<SPListItem> sorted = null;
                foreach (var key in keys)
                {
                    string name = key.GetAttribute("Name");
                    bool descending = key.GetAttribute("Ascending").Equals("FALSE", StringComparison.OrdinalIgnoreCase);
                    var comparer = new ValueComparer(TypeOf(list, name, null));
                    Func<SPListItem, string> value = i => ValueOf(i, name);
                    sorted = sorted == null
                        ? (descending ? items.OrderByDescending(value, comparer) : items.OrderBy(value, comparer))
                        : (descending ? sorted.ThenByDescending(value, comparer) : sorted.ThenBy(value, comparer));
                }
                items = sorted.ToList();
            }

            return rowLimit > 0 ? items.Take(rowLimit).ToList() : items;
        }

        private static XmlElement Parse(string queryXml)
        {
            var doc = new XmlDocument();
            // Fragments side by side get one parent, so any form of the query parses.
            doc.LoadXml("<CamlRoot>" + (queryXml ?? string.Empty) + "</CamlRoot>");
            return doc.DocumentElement;
        }

        private static XmlNode Find(XmlElement root, string localName) =>
            root.SelectSingleNode(".//*[local-name()='" + localName + "']");

        private static XmlElement FirstElement(XmlNode node) => node.ChildNodes.OfType<XmlElement>().FirstOrDefault();

        private static bool InScope(SPList list, SPListItem item, string scope)
        {
            // Any other Scope, FilesOnly among them, falls through to the root-folder rule below
            // and so keeps the root folder's folders, whereas SharePoint's FilesOnly scope leaves
            // folders out.
            if (scope.Equals("RecursiveAll", StringComparison.OrdinalIgnoreCase))
                return true;
            if (scope.Equals("Recursive", StringComparison.OrdinalIgnoreCase))
                return !item.IsFolder;
            // Plain list items (no URL) sit in the root folder.
            if (item.ServerRelativeUrl == null)
                return true;
            string parent = item.ServerRelativeUrl.Substring(0, Math.Max(0, item.ServerRelativeUrl.LastIndexOf('/')));
            return parent.Equals(list.RootFolderUrl, StringComparison.OrdinalIgnoreCase);
        }

        private static bool Matches(SPList list, SPListItem item, XmlElement condition)
        {
            var children = condition.ChildNodes.OfType<XmlElement>().ToList();
            switch (condition.LocalName)
            {
                // And and Or here take any number of conditions, so three conditions side by side
                // work. SharePoint's CAML And and Or take exactly two and reject more.
                case "And":
                    return children.All(c => Matches(list, item, c));
                case "Or":
                    return children.Any(c => Matches(list, item, c));
            }

            var fieldRef = children.FirstOrDefault(c => c.LocalName == "FieldRef");
            if (fieldRef == null)
                throw new InvalidOperationException($"The {condition.LocalName} element of the query has no FieldRef.");
            string name = fieldRef.GetAttribute("Name");
            if (list.GetField(name) == null)
                throw new InvalidOperationException($"One or more field types are not installed properly. Field '{name}' does not exist in list '{list.Title}'.");
            bool byLookupId = fieldRef.GetAttribute("LookupId").Equals("TRUE", StringComparison.OrdinalIgnoreCase);
            string actual = ValueOf(item, name);
            // A lookup value is stored as "id;#text" (a multi lookup as "id;#text;#id;#text"):
            // LookupId='TRUE' compares the ids, otherwise SharePoint compares the texts.
            if (actual != null && actual.Contains(";#") && (byLookupId || IsLookup(list, name)))
            {
                var parts = actual.Split(new[] { ";#" }, StringSplitOptions.None);
                var values = parts.Where((p, i) => i % 2 == (byLookupId ? 0 : 1)).ToList();
                if (values.Count > 1 && condition.LocalName != "IsNull" && condition.LocalName != "IsNotNull")
                    return values.Any(v => Matches(list, item, condition, v));
                actual = values.FirstOrDefault();
            }
            return Matches(list, item, condition, actual);
        }

        private static bool IsLookup(SPList list, string name) =>
            list.GetField(name)?.TypeAsString?.StartsWith("Lookup", StringComparison.OrdinalIgnoreCase) == true;

        private static bool Matches(SPList list, SPListItem item, XmlElement condition, string actual)
        {
            var children = condition.ChildNodes.OfType<XmlElement>().ToList();
            string name = children.First(c => c.LocalName == "FieldRef").GetAttribute("Name");

            switch (condition.LocalName)
            {
                case "IsNull":
                    return string.IsNullOrEmpty(actual);
                case "IsNotNull":
                    return !string.IsNullOrEmpty(actual);
                case "In":
                    var values = children.FirstOrDefault(c => c.LocalName == "Values")?.ChildNodes.OfType<XmlElement>() ?? Enumerable.Empty<XmlElement>();
                    return values.Any(v => Compare(list, item, name, actual, v, "Eq"));
                default:
                    var value = children.FirstOrDefault(c => c.LocalName == "Value");
                    if (value == null)
                        throw new InvalidOperationException($"The {condition.LocalName} element of the query has no Value.");
                    return Compare(list, item, name, actual, value, condition.LocalName);
            }
        }

        private static bool Compare(SPList list, SPListItem item, string name, string actual, XmlElement value, string op)
        {
            string type = TypeOf(list, name, value.GetAttribute("Type"));
            string expected = value.InnerText;
            if (type == "Boolean")
            {
                actual = IsTrue(actual) ? "1" : "0";
                expected = IsTrue(expected) ? "1" : "0";
            }
            else if (type == "User")
            {
                // A person compared by name matches the user's login, display name or email.
                var principal = list.Web.Server.ResolvePrincipal(actual, false);
                if (principal != null && (expected.Equals(principal.Title, StringComparison.OrdinalIgnoreCase)
                                          || expected.Equals(principal.Email, StringComparison.OrdinalIgnoreCase)))
                    expected = actual;
            }
            else if (type == "DateTime" && !value.GetAttribute("IncludeTimeValue").Equals("TRUE", StringComparison.OrdinalIgnoreCase))
            {
                actual = DateOnly(actual);
                expected = DateOnly(expected);
            }

            if (actual == null)
                return op == "Neq";
            switch (op)
            {
                case "Contains":
                    return actual.IndexOf(expected, StringComparison.OrdinalIgnoreCase) >= 0;
                case "BeginsWith":
                    return actual.StartsWith(expected, StringComparison.OrdinalIgnoreCase);
            }

            int order = new ValueComparer(type).Compare(actual, expected);
            switch (op)
            {
                case "Eq": return order == 0;
                case "Neq": return order != 0;
                case "Gt": return order > 0;
                case "Geq": return order >= 0;
                case "Lt": return order < 0;
                case "Leq": return order <= 0;
                // Includes, NotIncludes and DateRangesOverlap end here with an exception, and
                // Membership fails earlier for lacking a Value, while SharePoint evaluates all
                // four.
                default:
                    throw new InvalidOperationException($"The query operator {op} is not supported.");
            }
        }

        private static string ValueOf(SPListItem item, string name)
        {
            if (name.Equals("ID", StringComparison.OrdinalIgnoreCase))
                return item.Id.ToString(CultureInfo.InvariantCulture);
            if (name.Equals("FSObjType", StringComparison.OrdinalIgnoreCase))
                return item.IsFolder ? "1" : "0";
            return item.Values.TryGetValue(name, out var value) ? value : null;
        }

        /// <summary>The Type the query gives, else the field's own type.</summary>
        private static string TypeOf(SPList list, string name, string queryType)
        {
            string type = string.IsNullOrEmpty(queryType) ? list.GetField(name)?.TypeAsString : queryType;
            switch (type)
            {
                case "Integer":
                case "Counter":
                case "Number":
                case "Currency":
                    return "Number";
                case "DateTime":
                case "Boolean":
                case "User":
                    return type;
                default:
                    return "Text";
            }
        }

        private static bool IsTrue(string value) =>
            value == "1" || string.Equals(value, "true", StringComparison.OrdinalIgnoreCase) || string.Equals(value, "yes", StringComparison.OrdinalIgnoreCase);

        private static string DateOnly(string value) =>
            DateTime.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out var date)
                ? date.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) : value;

        /// <summary>Orders values as numbers, dates or text, as the type says; a missing value comes first.</summary>
        private class ValueComparer : IComparer<string>
        {
            private readonly string _type;

            public ValueComparer(string type)
            {
                _type = type;
            }

            public int Compare(string x, string y)
            {
                if (x == null || y == null)
                    return x == null ? (y == null ? 0 : -1) : 1;
                if (_type == "Number" && double.TryParse(x, NumberStyles.Any, CultureInfo.InvariantCulture, out var a)
                                      && double.TryParse(y, NumberStyles.Any, CultureInfo.InvariantCulture, out var b))
                    return a.CompareTo(b);
                if (_type == "DateTime" && DateTime.TryParse(x, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out var d1)
                                        && DateTime.TryParse(y, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out var d2))
                    return d1.CompareTo(d2);
                return string.Compare(x, y, StringComparison.OrdinalIgnoreCase);
            }
        }
    }
}
