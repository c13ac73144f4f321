/*
 * Turns a Query model from the query builder into CAML XML text. GetQuery asks four private
 * builders for the ViewFields, Where, OrderBy and QueryOptions fragments, joins them and formats
 * the result. The Where builder turns each Filter into a comparison element. It relies on the two
 * GetCamlFieldProp overloads to map the field's type and the user's input to the value text, the
 * Value Type attribute and any extra attributes, and it nests successive clauses inside the
 * filters' logical operators. No state is kept between calls, and a builder with nothing to emit
 * returns an empty string or null, so its part of the query is left out.
 */
using System;
using System.Text;
using System.Globalization;
using System.Security;
using Cyrenex.SPMigrator.WPF.App.CAMLQueryBuilder.Models;
using Cyrenex.SPMigrator.SKModels;
using System.Collections.Generic;
using System.Linq;
using Cyrenex.SPMigrator.WPF.App.CAMLQueryBuilder.Models.FilterValues;
using Cyrenex.SPMigrator.SKModels.SharePoint;
using Cyrenex.SPMigrator.SKModels.SecurityManager;
using Cyrenex.SPMigrator.SKModels.ViewModel;

namespace Cyrenex.SPMigrator.WPF.App.CAMLQueryBuilder
{
    /// <summary>
    /// Holds no fields, so one instance can build any number of queries.
    /// </summary>
    public class  QueryBuilder
    {
        /// <summary>
        /// Where is placed before OrderBy inside Query, ViewFields comes before Query and
        /// QueryOptions after it. A fragment returned as null or empty formats as nothing, so a
        /// query with no filters or sorting leaves Query with no children.
        /// </summary>
        public string  GetQuery(Query qry)
        {


            string  caml = String.Format(
            @"<CamlQuery>{0}<Query>{3}{1}</Query>{2}</CamlQuery>",
            GetViewFields(qry.SelectedFields),
            GetOrderByString(qry.OrderBys),
            GetQueryOptionsString(qry.QueryOptions),
            GetWhereString(qry.Filters));
            // The three fragments are siblings, so the temporary CamlQuery element gives them one
            // enclosing element while they pass through Helper.FormatXml; the Replace calls then
            // remove that wrapper's tag text from the result.
            return Helper.FormatXml(caml).Replace("<CamlQuery>", "").Replace("</CamlQuery>", "");
        }


        #region Private Methods
        /// <summary>
        /// Example: fields with internal names Title and Modified give
        /// &lt;ViewFields&gt;&lt;FieldRef Name='Title' /&gt;&lt;FieldRef Name='Modified'
        /// /&gt;&lt;/ViewFields&gt;.
        /// </summary>
        private string  GetViewFields(Caliburn.Micro.BindableCollection<SKField> fields)
        {

            if (fields != null && fields.Count > 0)
            {
                string  fieldXml = string.Empty;

                foreach (var field in fields)
                {
                    fieldXml += string.Format("<FieldRef Name='{0}' />", field.InternalName);
                }

                return string.Format("<ViewFields>{0}</ViewFields>", fieldXml);
            }

            // Null rather than empty here; String.Format in GetQuery writes a null argument as
            // nothing, so the effect is the same.
            return null;
        }

        /// <summary>
        /// Expects every OrderBy in the collection to have a non-null SelectedOrderByValue; entries
        /// without a chosen field are dropped.
        /// </summary>
        private string GetOrderByString(Caliburn.Micro.BindableCollection<OrderBy> orderBys)
        {

            if (orderBys == null)
                return string.Empty;

            StringBuilder sb = new StringBuilder();

            foreach (OrderBy ob in orderBys)
            {

                if (ob.SelectedOrderByValue.SKField == null)
                    continue;

                // CAML sorts ascending when the Ascending attribute is absent, so only a
                // non-ascending sort writes Ascending='FALSE'. With the shorter format the "FALSE"
                // argument has no placeholder and is ignored. Example: Title descending gives
                // <FieldRef Name='Title' Ascending='FALSE' />.
                sb.AppendFormat(ob.SelectedOrderByValue.SortType != SortType.Ascending ?
                    "<FieldRef Name='{0}' Ascending='{1}' />" : "<FieldRef Name='{0}' />",
                    ob.SelectedOrderByValue.SKField.InternalName, "FALSE");

            }

            // When every entry was skipped, an empty string is returned instead of an empty
            // OrderBy element.
            return !string.IsNullOrEmpty(sb.ToString()) ? string.Format("<OrderBy>{0}</OrderBy>", sb.ToString()) : string.Empty;
        }

        /// <summary>
        /// Builds the Where fragment from the filters in collection order. Filters with no field,
        /// or with a field whose Id is Guid.Empty, are skipped, and so are filters whose value
        /// resolves to empty text.
        /// </summary>
        private string GetWhereString(Caliburn.Micro.BindableCollection<Filter> filters)
        {

            if (filters == null)
                return string.Empty;

            StringBuilder sb = new StringBuilder();
            if (filters != null && filters.Count > 0)
            {
                // count and clauses grow together, one step for each emitted clause, so
                // clauses[count - 2] is always the clause emitted just before the current one.
                var count = 0;
                var clauses = new List<Filter>();
                foreach (Filter filterObj in filters)
                {
                    // When SKField is null the lifted comparison of null with Guid.Empty is true,
                    // so the block is entered and the null check below is what skips the filter.
                    if (filterObj.SelectedFilterValue.FilterSkField.SKField?.Id != Guid.Empty)
                    {
                        // Placeholders: 0 operator name, 1 internal field name, 5 extra FieldRef
                        // attributes such as LookupId='TRUE', 2 IncludeTimeValue attribute for
                        // dates, 3 value type, 4 escaped value.
                        String format = "<{0}><FieldRef  Name='{1}' {5} /><Value {2} Type='{3}'>{4}</Value></{0}>";

                        if (filterObj.SelectedFilterValue.FilterSkField.SKField == null)
                            continue;

                        bool flag = false;
                        // IsNull and IsNotNull take no Value element, so they are emitted whatever
                        // the input is and always count as a clause.
                        if (filterObj.SelectedFilterValue.FilterOperator == FilterOperator.IsNull ||
                            filterObj.SelectedFilterValue.FilterOperator == FilterOperator.IsNotNull)
                        {
                            count++;
                            flag = true;
                            clauses.Add(filterObj);
                            sb.AppendFormat("<{0}><FieldRef Name='{1}' /></{0}>",
                            filterObj.SelectedFilterValue.FilterOperator,
                            filterObj.SelectedFilterValue.FilterSkField.SKField.InternalName);
                        }
                        else if (filterObj.SelectedFilterValue.FilterOperator == FilterOperator.In)
                        {
                            // In lists several Value elements inside Values; placeholder 2 here
                            // carries the extra FieldRef attributes and 3 the joined values.
                            format = "<{0}><FieldRef  Name='{1}' {2} /><Values>{3}</Values></{0}>";

                            StringBuilder multiFilterStr = new StringBuilder();
                            var multiValueFormat = "<Value {0} Type='{1}'>{2}</Value>";

                            // Each value overwrites this, so the FieldRef gets the ExtraParam of
                            // the last value processed; for a people field mixing id and name
                            // matches, only the last one's attribute is kept.
                            var tempFieldExtraParams = string.Empty;

                            // The field type decides where the list of values comes from: taxonomy
                            // terms, a multi-select people picker, the single text value for
                            // yes/no style fields, or SelectedFieldValues for the rest.
                            switch (filterObj.SelectedFilterValue.FilterSkField.SKField.FieldTypeAsString)
                            {
                                case FieldTypes.TaxonomyFieldType:
                                case FieldTypes.TaxonomyFieldTypeMulti:
                                    if (filterObj.SelectedFilterValue.MetaDataProperties != null)
                                    {
                                        foreach (var metaDataProperty in filterObj.SelectedFilterValue.MetaDataProperties.CustomValues)
                                        {
                                            var metadata = GetCamlFieldProp(filterObj, metaDataProperty);
                                            tempFieldExtraParams = metadata.ExtraParam;
                                            if (!string.IsNullOrEmpty(metadata.Value))
                                            {
                                                // SecurityElement.Escape replaces <, >, &, " and '
                                                // with entities so the value cannot break the
                                                // surrounding XML.
                                                multiFilterStr.Append(string.Format(multiValueFormat,
                                                metadata.Date,
                                                metadata.Type,
                                                SecurityElement.Escape(metadata.Value)));
                                            }

                                        }
                                    }
                                    break;
                                case FieldTypes.User:
                                case FieldTypes.SendTo:
                                case FieldTypes.CallTo:
                                case FieldTypes.UserMulti:
                                case "GbwParticipants":
                                    if (filterObj.SelectedFilterValue.MultiPeoplePicker != null)
                                    {
                                        foreach (var selectedPeoplePicker in filterObj.SelectedFilterValue.MultiPeoplePicker.SelectedItems)
                                        {
                                            var peopleValue = GetCamlFieldProp(filterObj, selectedPeoplePicker);
                                            tempFieldExtraParams = peopleValue.ExtraParam;
                                            if (!string.IsNullOrEmpty(peopleValue.Value))
                                            {
                                                multiFilterStr.Append(string.Format(multiValueFormat,
                                                    peopleValue.Date,
                                                    peopleValue.Type,
                                                    SecurityElement.Escape(peopleValue.Value)));
                                            }
                                        }
                                    }
                                    break;
                                case FieldTypes.Boolean:
                                case FieldTypes.Recurrence:
                                case FieldTypes.AllDayEvent:
                                case FieldTypes.Confidential:
                                case FieldTypes.WhatsNew:
                                case FieldTypes.AllowEditing:
                                case FieldTypes.CrossProjectLink:
                                case FieldTypes.Attachments:
                                case FieldTypes.ObaBooleanField:
                                case FieldTypes.ExemptField:
                                    // These types supply only the one FilterFieldValue, so at most
                                    // one Value is produced. In the per-value overload only
                                    // Boolean and Attachments are turned into 1 or 0; the other
                                    // types listed here pass their text through with their own
                                    // type name.
                                    if (filterObj.FilterFieldValue != null)
                                    {
                                        var booleanValue = GetCamlFieldProp(filterObj, filterObj.FilterFieldValue);
                                        tempFieldExtraParams = booleanValue.ExtraParam;
                                        if (!string.IsNullOrEmpty(booleanValue.Value))
                                        {
                                            multiFilterStr.Append(string.Format(multiValueFormat,
                                            booleanValue.Date,
                                            booleanValue.Type,
                                            SecurityElement.Escape(booleanValue.Value)));
                                        }
                                    }
                                    break;
                                default:
                                    if (filterObj.SelectedFilterValue.SelectedFieldValues != null)
                                    {
                                        foreach (var selFieldValue in filterObj.SelectedFilterValue.SelectedFieldValues)
                                        {
                                            var fieldValue = GetCamlFieldProp(filterObj, selFieldValue);
                                            tempFieldExtraParams = fieldValue.ExtraParam;
                                            if (!string.IsNullOrEmpty(fieldValue.Value))
                                            {
                                                multiFilterStr.Append(string.Format(multiValueFormat,
                                                    fieldValue.Date,
                                                    fieldValue.Type,
                                                    SecurityElement.Escape(fieldValue.Value)));
                                            }
                                        }
                                    }
                                    break;
                            }
                            // An In filter whose values all came out empty produces no clause and
                            // does not advance count.
                            if (multiFilterStr.Length > 0)
                            {
                                count++;
                                flag = true;
                                clauses.Add(filterObj);
                                sb.Append(string.Format(format,
                                  filterObj.SelectedFilterValue.FilterOperator,
                                  filterObj.SelectedFilterValue.FilterSkField.SKField.InternalName, tempFieldExtraParams,
                                  multiFilterStr.ToString()));

                            }
                        }
                        else
                        {
                            // Every other operator compares against one value resolved by the
                            // single-argument overload.
                            var selFieldValue = GetCamlFieldProp(filterObj);

                            if (!string.IsNullOrEmpty(selFieldValue.Value))
                            {
                                count++;
                                flag = true;
                                clauses.Add(filterObj);
                                sb.Append(string.Format(format,
                                    filterObj.SelectedFilterValue.FilterOperator,
                                    filterObj.SelectedFilterValue.FilterSkField.SKField.InternalName, selFieldValue.Date,
                                    selFieldValue.Type, SecurityElement.Escape(selFieldValue.Value), selFieldValue.ExtraParam));
                            }

                        }

                        // Each new clause wraps everything built so far in the logical operator of
                        // the clause before it, giving a left-nested chain of two-child elements.
                        // Example: clauses A, B, C with operators L1, L2 give <L1>AB</L1> after B
                        // and <L2><L1>AB</L1>C</L2> after C. The last clause's operator is never
                        // used. flag limits this to iterations that actually emitted a clause.
                        if (count >= 2 & flag)
                        {
                            sb.Insert(0, "<" + clauses[count - 2].SelectedFilterValue.LogicalOperator.ToString() + ">");
                            sb.Append("</" + clauses[count - 2].SelectedFilterValue.LogicalOperator.ToString() + ">");
                        }
                    }


                }
            }

            // With no emitted clauses the result is empty, not an empty Where element.
            return !string.IsNullOrEmpty(sb.ToString()) ? string.Format("<Where>{0}</Where>", sb.ToString()) : string.Empty;

        }

        /// <summary>
        /// Resolves the single comparison value of a filter. It starts from the typed text in
        /// FilterFieldValue and the field's own type name, then lets the field type substitute the
        /// value, the Type attribute, a FieldRef attribute or a Value date attribute.
        /// </summary>
        private CamlFieldProp GetCamlFieldProp(Filter filter)
        {
            string selectedFilterFieldValue = filter.FilterFieldValue;
            string type = filter.SelectedFilterValue.FilterSkField.SKField.FieldTypeAsString;
            var extraParam = string.Empty;
            var date = string.Empty;
            switch (filter.SelectedFilterValue.FilterSkField.SKField.FieldTypeAsString)
            {
                case FieldTypes.CallTime:
                case FieldTypes.DueDate:
                case FieldTypes.Until:
                case FieldTypes.From:
                case FieldTypes.DateTime:
                case FieldTypes.PublishingScheduleStartDateFieldType:
                case FieldTypes.PublishingScheduleEndDateFieldType:
                case FieldTypes.GbwSREnd:
                case FieldTypes.GbwSRStart:
                case FieldTypes.ObaDateTimeField:
                    var dtField = (filter.SelectedFilterValue.FilterSkField.SKField as SKFieldDateTime);
                    // Date-only fields get IncludeTimeValue='false' so only the day is compared;
                    // every other format gets 'true'.
                    var isDateTime = dtField.Format == DateTimeFormat.DateOnly ? "false" : "true";
                    date = "IncludeTimeValue='" + isDateTime + "'";
                    DateTime dt;
                    // Only text in the exact invariant pattern M/d/yyyy h:mm:ss tt is rewritten
                    // into the sortable form, with 2:05:00 PM becoming 14:05:00. The trailing Z is
                    // a literal character and no time-zone conversion is done. Text that does not
                    // match is passed on unchanged.
                    if (DateTime.TryParseExact(selectedFilterFieldValue, "M/d/yyyy h:mm:ss tt", CultureInfo.InvariantCulture, DateTimeStyles.None, out dt))
                        selectedFilterFieldValue = dt.ToString(@"yyyy-MM-ddTHH\:mm\:ssZ");
                    break;
                case FieldTypes.Boolean:
                case FieldTypes.Recurrence:
                case FieldTypes.AllDayEvent:
                case FieldTypes.Confidential:
                case FieldTypes.WhatsNew:
                case FieldTypes.AllowEditing:
                case FieldTypes.CrossProjectLink:
                case FieldTypes.Attachments:
                case FieldTypes.ObaBooleanField:
                case FieldTypes.ExemptField:
                    bool boolval = false;
                    // bool.TryParse ignores case, so "True" or "false" work; the value becomes 1
                    // or 0, and empty or unparsable text is sent as 0.
                    if (!string.IsNullOrEmpty(selectedFilterFieldValue) && bool.TryParse(selectedFilterFieldValue, out boolval))
                        selectedFilterFieldValue = boolval ? "1" : "0";
                    else
                        selectedFilterFieldValue = "0";
                    break;
                case FieldTypes.TaxonomyFieldType:
                case FieldTypes.TaxonomyFieldTypeMulti:
                    // Taxonomy values are compared as Text against the first chosen term's
                    // CustomValue; further terms are ignored on this path.
                    type = "Text";                    
                    if (filter.SelectedFilterValue.MetaDataProperties != null)
                    {
                        var customValuesList = filter.SelectedFilterValue.MetaDataProperties.CustomValues.Cast<FieldValueNode>().ToList();
                        if (customValuesList.Count > 0)
                            selectedFilterFieldValue = customValuesList[0].CustomValue;
                    }                   
                    break;
                case FieldTypes.OutcomeChoice:
                case FieldTypes.Choice:
                case FieldTypes.MultiChoice:
                case FieldTypes.HoldsField:
                    if (filter.SelectedFilterValue.FieldValueNode != null ||
                        (filter.SelectedFilterValue.FillInChoiceValue != null))
                    {
                        type = "Choice";
                        // A fill-in choice typed by the user wins over a choice picked from the
                        // list. With neither set, the type and the typed text stay as they were.
                        if (filter.SelectedFilterValue.FillInChoiceValue != null)
                            selectedFilterFieldValue = filter.SelectedFilterValue.FillInChoiceValue;
                        else
                            selectedFilterFieldValue = filter.SelectedFilterValue.FieldValueNode.CustomValue;
                    }
                    break;
                case FieldTypes.User:
                case FieldTypes.SendTo:
                case FieldTypes.CallTo:
                case FieldTypes.UserMulti:
                case "GbwParticipants":
                    if (filter.SelectedFilterValue.PeoplePicker?.SelectedItems != null)
                    {
                        // Only the first selected principal is used. A nonzero Id is sent as an
                        // Integer with LookupId='TRUE' so the field's user id is matched; an Id of
                        // 0 makes the principal's Name the value, typed User.
                        var selectedPeoples = filter.SelectedFilterValue.PeoplePicker.SelectedItems.Cast<SMPrincipal>().ToList();
                        if (selectedPeoples.Count > 0)
                            selectedFilterFieldValue = Convert.ToString(selectedPeoples[0].Id);
                        if (selectedFilterFieldValue == "0")
                        {
                            type = "User";
                            selectedFilterFieldValue = selectedPeoples[0].Name;
                        }
                        else
                        {
                            type = "Integer";
                            extraParam = "LookupId='TRUE'";
                        }
                        
                    }

                    break;
                case "ModStat":
                case FieldTypes.Lookup:
                case FieldTypes.Facilities:
                case FieldTypes.LookupMulti:
                    // Lookup fields compare on the selected item's Id with LookupId='TRUE', not on
                    // its display text.
                    if (filter.SelectedFilterValue.FieldValueNode != null)
                    {
                        var selLookupValue = filter.SelectedFilterValue.FieldValueNode;
                        type = "Integer";
                        extraParam = "LookupId='TRUE'";
                        selectedFilterFieldValue = selLookupValue.Id;
                    }
                    break;
                case FieldTypes.Calculated:
                    var calcField = filter.SelectedFilterValue.FilterSkField.SKField as SKFieldCalculated;
                    // A calculated field is compared as the type of its result, taken from
                    // OutputDataType, with the typed text left unchanged.
                    type = calcField.OutputDataType.ToString();
                    break;
                default:
                    break;
            }
            return new CamlFieldProp
            {
                Value = selectedFilterFieldValue,
                Type = type,
                ExtraParam = extraParam,
                Date = date
            };
        }

        /// <summary>
        /// Resolves one item of an In list. fieldValue is whatever the list holds (a string,
        /// FieldValueNode or SMPrincipal) and its ToString result is the fallback value; fieldValue
        /// must not be null, because ToString is called on it first.
        /// </summary>
        private CamlFieldProp GetCamlFieldProp(Filter filter, object fieldValue)
        {
            string type = filter.SelectedFilterValue.FilterSkField.SKField.FieldTypeAsString;
            string extraParam = string.Empty;
            string date = string.Empty;
            string selectedFilterFieldValue = fieldValue.ToString();
            switch (filter.SelectedFilterValue.FilterSkField.SKField.FieldTypeAsString)
            {
                // Only From and DateTime are converted here; other date types keep their text.
                // DateTime.TryParse follows the current culture, unlike the fixed pattern of the
                // single-value overload.
                case FieldTypes.From:
                case FieldTypes.DateTime:
                    string dateTime = fieldValue as string;
                    var dtField = (filter.SelectedFilterValue.FilterSkField.SKField as SKFieldDateTime);
                    var isDateTime = dtField.Format == DateTimeFormat.DateOnly ? "false" : "true";
                    date = "IncludeTimeValue='" + isDateTime + "'";

                    DateTime dt;
                    if (DateTime.TryParse(dateTime, out dt))
                        selectedFilterFieldValue = dt.ToString(@"yyyy-MM-ddTHH\:mm\:ssZ");
                    break;
                case FieldTypes.Attachments:
                case FieldTypes.Boolean:
                    string sBoolVal = fieldValue as string;
                    bool boolval = false;
                    if (!string.IsNullOrEmpty(sBoolVal) && bool.TryParse(sBoolVal, out boolval))
                        selectedFilterFieldValue = boolval ? "1" : "0";
                    else
                        selectedFilterFieldValue = "0";
                    break;
                case FieldTypes.TaxonomyFieldType:
                case FieldTypes.TaxonomyFieldTypeMulti:
                    // Items that are not FieldValueNode keep their ToString text but are still
                    // typed Text.
                    var selTaxValue = fieldValue as FieldValueNode;
                    type = "Text";
                    if (selTaxValue != null)
                    {
                        selectedFilterFieldValue = selTaxValue.CustomValue;
                    }
                    break;
                case FieldTypes.OutcomeChoice:
                case FieldTypes.Choice:
                case FieldTypes.MultiChoice:
                    if (fieldValue != null)
                    {
                        string selValue = fieldValue.ToString();
                        type = "Choice";
                        selectedFilterFieldValue = selValue;
                    }
                    break;
                case FieldTypes.User:
                case FieldTypes.SendTo:
                case FieldTypes.CallTo:
                case FieldTypes.UserMulti:
                case "GbwParticipants":
                    // Same id-or-name rule as the single-value overload, applied to every
                    // principal in the list.
                    SMPrincipal selPeopleValue = fieldValue as SMPrincipal;

                    if (selPeopleValue != null)
                    {
                        selectedFilterFieldValue = Convert.ToString(selPeopleValue.Id);
                        if (selectedFilterFieldValue == "0")
                        {
                            type = "User";
                            selectedFilterFieldValue = selPeopleValue.Name;
                        }
                        else
                        {
                            type = "Integer";
                            extraParam = "LookupId='TRUE'";
                        }
                    }

                    break;
                case FieldTypes.ModStat:
                case FieldTypes.Lookup:
                case FieldTypes.Facilities:
                case FieldTypes.LookupMulti:
                    // Items that are not FieldValueNode keep their ToString text and the field's
                    // own type name.
                    var selLookupValue = fieldValue as FieldValueNode;
                    if (selLookupValue != null)
                    {
                        type = "Integer";
                        extraParam = "LookupId='TRUE'";
                        selectedFilterFieldValue = selLookupValue.Id;
                    }
                    break;
                case FieldTypes.Calculated:
                    var calcField = filter.SelectedFilterValue.FilterSkField.SKField as SKFieldCalculated;
                    type = calcField.OutputDataType.ToString();
                    break;
                default:
                    break;
            }
            return new CamlFieldProp { Value = selectedFilterFieldValue, Type = type, ExtraParam = extraParam, Date = date };
        }

        /// <summary>
        /// Builds the QueryOptions fragment; each enabled option adds one element and an options
        /// object with nothing set yields an empty string.
        /// </summary>
        private string GetQueryOptionsString(QueryOptions options)
        {
            if (options == null)
                return string.Empty;

            if (options != null)
            {
                StringBuilder sb = new StringBuilder();
                if (options.IncludeAttachmentUrls)
                    sb.Append("<IncludeAttachmentUrls>True</IncludeAttachmentUrls>");
                if (options.IncludeAttachmentVersion)
                    sb.Append("<IncludeAttachmentVersion>True</IncludeAttachmentVersion>");
                if (options.IncludeMandatoryColumns)
                    sb.Append("<IncludeMandatoryColumns>True</IncludeMandatoryColumns>");
                if (options.UtcDate)
                    sb.Append("<DateInUtc>True</DateInUtc>");
                // RowLimit is written only when it is positive; zero or less adds no limit.
                if (options.RowLimit > 0)
                    sb.AppendFormat("<RowLimit>{0}</RowLimit>", options.RowLimit);
                if (options.ExpandUserField)
                    sb.Append("<ExpandUserField>True</ExpandUserField>");
#pragma warning disable CS0618 // Type or member is obsolete
                // This option adds a RecursiveAll scope when any of the three all-folder flags is
                // set; with none set it appends an empty string.
                if (options.FileAndFolderOptions)
                {
                    String viewAttributes = String.Empty;
                    if (options.QueryFilesAndFoldersInAllFolders || options.QueryOnlyFilesInAllFolders || options.QueryOnlyFoldersInAllFolders)
                        viewAttributes = @"<ViewAttributes Scope='RecursiveAll' />";
                    sb.Append(viewAttributes);
                }
#pragma warning restore CS0618 // Type or member is obsolete

                // AllFilesAndFolders takes precedence and asks for RecursiveAll; OnlyFiles alone
                // gives Recursive. This block and the one above append independently, so both can
                // add a ViewAttributes element.
                if (options.ContentMigrationQueryoptions != null)
                {
                    if (options.ContentMigrationQueryoptions.AllFilesAndFolders)
                    {
                        sb.Append(@"<ViewAttributes Scope='RecursiveAll' />");
                    }
                    else if (options.ContentMigrationQueryoptions.OnlyFiles)
                    {
                        sb.Append(@"<ViewAttributes Scope='Recursive' />");

                    }

                }
                return !string.IsNullOrEmpty(sb.ToString()) ? string.Format("<QueryOptions>{0}</QueryOptions>", sb.ToString()) : "";
            }

            return string.Empty;
        }
        #endregion
    }
}

namespace Cyrenex.SPMigrator.WPF.App.CAMLQueryBuilder.Models
{
    /// <summary>
    /// Carries the parts of one resolved filter value from GetCamlFieldProp to GetWhereString.
    /// </summary>
    public class CamlFieldProp
    {
        /// <summary>
        /// Unescaped value text; the Where builder escapes it when writing it.
        /// </summary>
        public string Value { get; set; }
        /// <summary>
        /// Text for the Type attribute of the Value element.
        /// </summary>
        public string Type { get; set; }
        /// <summary>
        /// Attribute text placed inside FieldRef, such as LookupId='TRUE', or empty.
        /// </summary>
        public string ExtraParam { get; set; }
        /// <summary>
        /// Attribute text placed inside the Value element, IncludeTimeValue for date fields, or
        /// empty.
        /// </summary>
        public string Date { get; set; }

    }
}
