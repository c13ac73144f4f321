using System;
using System.Collections.Generic;
using Cyrenex.SPMigrator.Alfresco.Models;
using Cyrenex.SPMigrator.SKModels.SharePoint;

namespace Cyrenex.SPMigrator.Alfresco
{
    /// <summary>
    /// What the Alfresco screens know of the content model: the explorer's group of a node type,
    /// the column order of a data list type, the default (auditable) columns and how Alfresco
    /// types and names meet SharePoint's.
    /// </summary>
    public static class Constant
    {
        private static readonly string[] SiteComponents = { "documentLibrary", "dataLists", "links", "calendar", "wiki", "discussions", "blog" };

        /// <summary>The properties every node has (the name, cm:titled and cm:auditable).</summary>
        public static readonly List<Property> DefaultColumns = new List<Property>
        {
            new Property { Id = "cm:name", Title = "Name", DataType = "d:text" },
            new Property { Id = "cm:title", Title = "Title", DataType = "d:mltext" },
            new Property { Id = "cm:description", Title = "Description", DataType = "d:mltext" },
            new Property { Id = "cm:created", Title = "Created", DataType = "d:datetime" },
            new Property { Id = "cm:creator", Title = "Creator", DataType = "d:text" },
            new Property { Id = "cm:modified", Title = "Modified", DataType = "d:datetime" },
            new Property { Id = "cm:modifier", Title = "Modifier", DataType = "d:text" }
        };

        /// <summary>The data list types' columns, in the order the explorer shows them (names as SKHelper.SplitColumnName gives them).</summary>
        private static readonly Dictionary<string, List<string>> ColumnsByNodeType = new Dictionary<string, List<string>>(StringComparer.OrdinalIgnoreCase)
        {
            ["dl:contact"] = new List<string> { "FirstName", "LastName", "Email", "Company", "JobTitle", "PhoneOffice", "PhoneMobile", "Notes" },
            ["dl:issue"] = new List<string> { "ID", "Status", "Priority", "DueDate", "Comments" },
            ["dl:task"] = new List<string> { "Title", "Description", "Priority", "Status", "Comments" },
            ["dl:todoList"] = new List<string> { "Title", "DueDate", "Priority", "Status", "Notes" },
            ["dl:event"] = new List<string> { "Title", "Description", "Location", "StartDate", "EndDate" },
            ["dl:location"] = new List<string> { "Title", "Address1", "Address2", "Address3", "ZipCode", "State", "Country", "Description" },
            ["dl:meetingAgenda"] = new List<string> { "Ref", "Title", "Description", "Time", "Owner" },
            ["dl:eventAgenda"] = new List<string> { "Ref", "StartTime", "EndTime", "SessionName", "Presenter", "Audience", "Notes" },
            ["lnk:link"] = new List<string> { "Title", "Description", "URL" },
            ["ia:calendarEvent"] = new List<string> { "WhatEvent", "WhereEvent", "FromDate", "ToDate", "Description" }
        };

        /// <summary>
        /// The group the explorer lists a node under: site components (a site's documentLibrary,
        /// dataLists ...) by name, the rest by type; unknown types are "Others".
        /// </summary>
        public static string GetGroupByName(string nodeType, string name)
        {
            if (Array.Exists(SiteComponents, c => c.Equals(name, StringComparison.OrdinalIgnoreCase)))
                return "Site Components";
            switch (nodeType)
            {
                case "st:site": return "Sites";
                case "rma:rmsite": return "Records Management Sites";
                case "st:sites":
                case "cm:folder": return "Folders";
                case "cm:content": return "Files";
                case "dl:dataList": return "Data Lists";
                case "app:filelink":
                case "app:folderlink": return "Links";
                default: return "Others";
            }
        }

        /// <summary>The known columns of a node type in display order; none for other types.</summary>
        public static List<string> GetColumnsByNodeType(string nodeType)
        {
            return nodeType != null && ColumnsByNodeType.TryGetValue(nodeType, out var columns) ? new List<string>(columns) : new List<string>();
        }

        /// <summary>The SharePoint column kind that holds an Alfresco data type's values.</summary>
        public static FieldTypeKind GetSPFieldTypeByAlfrescoType(string dataType)
        {
            switch (dataType?.ToLowerInvariant())
            {
                case "d:mltext": return FieldTypeKind.Note;
                case "d:int":
                case "d:long": return FieldTypeKind.Integer;
                case "d:float":
                case "d:double": return FieldTypeKind.Number;
                case "d:date":
                case "d:datetime": return FieldTypeKind.DateTime;
                case "d:boolean": return FieldTypeKind.Boolean;
                case "cm:person": return FieldTypeKind.User;
                case "attachable": return FieldTypeKind.URL;
                default: return FieldTypeKind.Text;
            }
        }

        /// <summary>The SharePoint column name of an Alfresco property title where the two differ (Creator is Created By ...).</summary>
        public static string GetSPNameByAlfrescoName(string name)
        {
            switch (name)
            {
                case "Creator": return "Created By";
                case "Modifier": return "Modified By";
                case "Tags": return "Enterprise Keywords";
                default: return name;
            }
        }
    }
}
