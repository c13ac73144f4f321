/*
 * Builds the default chart definitions that the ModelHelper partial class hands out: one method
 * returns seven charts over activity logs, documents, libraries and sites, the other ten over
 * content types and site columns. Each definition is a GraphInformation filled in by an object
 * initializer with a chart kind, X and Y column names with aggregate names, a last-seven-days date
 * window and, for most entries, a list of ViewFilter objects. Neither method takes input or
 * touches shared state, and each call builds a new list of new objects with a fresh Guid per
 * entry. The only other method called is GetViewFilterEnumAsString, which supplies each filter's
 * EnumType from the filter's column name.
 */
using Cyrenex.SKGovernance.Services.Models;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.SKModels.Governance;
using Cyrenex.SPMigrator.SKModels.Office365API;
using Cyrenex.SPMigrator.SKModels.ViewModel;
using System;
using System.Collections.Generic;

namespace Cyrenex.SPMigrator.WPF.App.Helper
{
    public static partial class ModelHelper
    {
        /// <summary>
        /// Returns seven templates, all with ReportModule.ActivityLogs and DateFilter.Last7Days.
        /// The first five report on SPItemType.ActivityLogs with ReportType.Row and count rows
        /// through YAggregate "Count". The last two report on Documents and Sites with
        /// ReportType.BarChart. Id is set from Guid.NewGuid inside the initializer, so a template
        /// kept from one call never shares an Id with the same template built by a later call.
        /// </summary>
        public static List<GraphInformation> GetDefaultListItemTemplates()
        {
            // Entries are added in the order written, so index 0 is the internal-versus-external
            // chart and index 6 is the sites chart; anything that picks templates by position
            // depends on this order.
            var graphInformations = new List<GraphInformation>
            {
                new GraphInformation()
                {
                    // Plots two series per activity date on a multiple-axis scatter: Y counts rows
                    // as "Activities" and Y2 counts distinct values as "Users". The split between
                    // internal and external comes from SelectedLegend rather than from a filter,
                    // so, unlike the next four charts, this one has no "Is External User" filter
                    // and keeps both kinds of activity. Its three filters are identical apart from
                    // SPItemType (ActivityLogs, Document, Item), and each is joined with AND.
                    Name = "Internal vs External content activities and unique users",
                    ReportModule = ReportModule.ActivityLogs,
                    ReportOn = SPItemType.ActivityLogs,
                    WidgeType = ChartControlType.MultipleAxisXYScatter,
                    ReportType = ReportType.Row,
                    XName = "Activity Date",
                    YName = "Activities",
                    YAggregate = "Count",
                    SelectedLegend = "Internal vs External",
                    Y2Name = "Users",
                    Y2Aggregate = "Distinct",
                    DateFilter = DateFilter.Last7Days,
                    ViewFilters = new List<ViewFilter>()
                    {
                        new ViewFilter()
                        {
                            // The same "Activity On" date filter shape is repeated once per
                            // SPItemType in every list here. Name and the argument passed to
                            // GetViewFilterEnumAsString are the same string, so the header and its
                            // EnumType always describe the same column; renaming the column means
                            // changing both strings together in each copy.
                            SelectedColumn = new DataGridHeader()
                            {
                                Name = "Activity On",
                                ControlType = SGFieldType.DateTime
                            },
                            SPItemType = SPItemType.ActivityLogs,
                            EnumType = GetViewFilterEnumAsString("Activity On"),
                            LogicalOperator = LogicalOperator.AND
                        },
                        new ViewFilter()
                        {
                            SelectedColumn = new DataGridHeader()
                            {
                                Name = "Activity On",
                                ControlType = SGFieldType.DateTime
                            },
                            SPItemType = SPItemType.Document,
                            EnumType = GetViewFilterEnumAsString("Activity On"),
                            LogicalOperator = LogicalOperator.AND
                        },
                        new ViewFilter()
                        {
                            SelectedColumn = new DataGridHeader()
                            {
                                Name = "Activity On",
                                ControlType = SGFieldType.DateTime
                            },
                            SPItemType = SPItemType.Item,
                            EnumType = GetViewFilterEnumAsString("Activity On"),
                            LogicalOperator = LogicalOperator.AND
                        }
                    },
                    Id = Guid.NewGuid()
                },
                new GraphInformation()
                {
                    Name = "Top External users with highest content activities",
                    ReportModule = ReportModule.ActivityLogs,
                    ReportOn = SPItemType.ActivityLogs,
                    WidgeType = ChartControlType.VerticalBarC,
                    ReportType = ReportType.Row,
                    XName = "User Name",
                    YName = "Activities",
                    YAggregate = "Count",
                    DateFilter = DateFilter.Last7Days,
                    ViewFilters = new List<ViewFilter>()
                    {
                        new ViewFilter()
                        {
                            // Restricts this chart to external users: a Yes_No column with
                            // IsChecked set to true. It is the first filter in its list and the
                            // only one with LogicalOperator.None, while the three date filters
                            // after it use AND; it sets neither SPItemType nor EnumType. The chart
                            // draws one vertical bar per "User Name" with the row count as height.
                            SelectedColumn = new DataGridHeader()
                            {
                                Name = "Is External User",
                                ControlType = SGFieldType.Yes_No
                            },
                            IsChecked = true,
                            LogicalOperator = LogicalOperator.None
                        },
                        new ViewFilter()
                        {
                            SelectedColumn = new DataGridHeader()
                            {
                                Name = "Activity On",
                                ControlType = SGFieldType.DateTime
                            },
                            SPItemType = SPItemType.ActivityLogs,
                            EnumType = GetViewFilterEnumAsString("Activity On"),
                            LogicalOperator = LogicalOperator.AND
                        },
                        new ViewFilter()
                        {
                            SelectedColumn = new DataGridHeader()
                            {
                                Name = "Activity On",
                                ControlType = SGFieldType.DateTime
                            },
                            SPItemType = SPItemType.Document,
                            EnumType = GetViewFilterEnumAsString("Activity On"),
                            LogicalOperator = LogicalOperator.AND
                        },
                        new ViewFilter()
                        {
                            SelectedColumn = new DataGridHeader()
                            {
                                Name = "Activity On",
                                ControlType = SGFieldType.DateTime
                            },
                            SPItemType = SPItemType.Item,
                            EnumType = GetViewFilterEnumAsString("Activity On"),
                            LogicalOperator = LogicalOperator.AND
                        }
                    },
                    Id = Guid.NewGuid()
                },
                new GraphInformation()
                {
                    Name = "Top content Activities by type",
                    ReportModule = ReportModule.ActivityLogs,
                    ReportOn = SPItemType.ActivityLogs,
                    WidgeType = ChartControlType.VerticalBarC,
                    ReportType = ReportType.Row,
                    XName = "Activity",
                    YName = "Activities",
                    YAggregate = "Count",
                    DateFilter = DateFilter.Last7Days,
                    ViewFilters = new List<ViewFilter>()
                    {
                        new ViewFilter()
                        {
                            // Uses the same external-only filter and date filters as the previous
                            // chart, but groups by the "Activity" column, so each bar is one
                            // activity value and its height is the number of matching rows within
                            // the last seven days.
                            SelectedColumn = new DataGridHeader()
                            {
                                Name = "Is External User",
                                ControlType = SGFieldType.Yes_No
                            },
                            IsChecked = true,
                            LogicalOperator = LogicalOperator.None
                        },
                        new ViewFilter()
                        {
                            SelectedColumn = new DataGridHeader()
                            {
                                Name = "Activity On",
                                ControlType = SGFieldType.DateTime
                            },
                            SPItemType = SPItemType.ActivityLogs,
                            EnumType = GetViewFilterEnumAsString("Activity On"),
                            LogicalOperator = LogicalOperator.AND
                        },
                        new ViewFilter()
                        {
                            SelectedColumn = new DataGridHeader()
                            {
                                Name = "Activity On",
                                ControlType = SGFieldType.DateTime
                            },
                            SPItemType = SPItemType.Document,
                            EnumType = GetViewFilterEnumAsString("Activity On"),
                            LogicalOperator = LogicalOperator.AND
                        },
                        new ViewFilter()
                        {
                            SelectedColumn = new DataGridHeader()
                            {
                                Name = "Activity On",
                                ControlType = SGFieldType.DateTime
                            },
                            SPItemType = SPItemType.Item,
                            EnumType = GetViewFilterEnumAsString("Activity On"),
                            LogicalOperator = LogicalOperator.AND
                        }
                    },
                    Id = Guid.NewGuid()
                },
                new GraphInformation()
                {
                    Name = "Top Sites with highest document activities and unique users",
                    ReportModule = ReportModule.ActivityLogs,
                    ReportOn = SPItemType.ActivityLogs,
                    WidgeType = ChartControlType.MultipleAxisXYScatter,
                    ReportType = ReportType.Row,
                    XName = "Site Name",
                    YName = "Activities",
                    YAggregate = "Count",
                    Y2Name = "Users",
                    Y2Aggregate = "Distinct",
                    DateFilter = DateFilter.Last7Days,
                    ViewFilters = new List<ViewFilter>()
                    {
                        new ViewFilter()
                        {
                            // A two-axis scatter per "Site Name": Y counts rows as "Activities"
                            // and Y2 counts distinct "Users". Where the first chart showed
                            // internal and external users side by side through its legend, this
                            // chart keeps only external users through this IsChecked filter, so
                            // both series describe external activity alone.
                            SelectedColumn = new DataGridHeader()
                            {
                                Name = "Is External User",
                                ControlType = SGFieldType.Yes_No
                            },
                            IsChecked = true,
                            LogicalOperator = LogicalOperator.None
                        },
                        new ViewFilter()
                        {
                            SelectedColumn = new DataGridHeader()
                            {
                                Name = "Activity On",
                                ControlType = SGFieldType.DateTime
                            },
                            SPItemType = SPItemType.ActivityLogs,
                            EnumType = GetViewFilterEnumAsString("Activity On"),
                            LogicalOperator = LogicalOperator.AND
                        },
                        new ViewFilter()
                        {
                            SelectedColumn = new DataGridHeader()
                            {
                                Name = "Activity On",
                                ControlType = SGFieldType.DateTime
                            },
                            SPItemType = SPItemType.Document,
                            EnumType = GetViewFilterEnumAsString("Activity On"),
                            LogicalOperator = LogicalOperator.AND
                        },
                        new ViewFilter()
                        {
                            SelectedColumn = new DataGridHeader()
                            {
                                Name = "Activity On",
                                ControlType = SGFieldType.DateTime
                            },
                            SPItemType = SPItemType.Item,
                            EnumType = GetViewFilterEnumAsString("Activity On"),
                            LogicalOperator = LogicalOperator.AND
                        }
                    },
                    Id = Guid.NewGuid()
                },
                new GraphInformation()
                {
                    Name = "Popular Extensions with highest activities count",
                    ReportModule = ReportModule.ActivityLogs,
                    ReportOn = SPItemType.ActivityLogs,
                    WidgeType = ChartControlType.VerticalBarC,
                    ReportType = ReportType.Row,
                    XName = "Source File Extension",
                    YName = "Activities",
                    YAggregate = "Count",
                    DateFilter = DateFilter.Last7Days,
                    ViewFilters = new List<ViewFilter>()
                    {
                        new ViewFilter()
                        {
                            // Groups external-only activity rows by "Source File Extension",
                            // giving one bar per extension with the row count as its height. Apart
                            // from Name and XName, this entry matches the user-name and
                            // activity-type charts above field for field.
                            SelectedColumn = new DataGridHeader()
                            {
                                Name = "Is External User",
                                ControlType = SGFieldType.Yes_No
                            },
                            IsChecked = true,
                            LogicalOperator = LogicalOperator.None
                        },
                        new ViewFilter()
                        {
                            SelectedColumn = new DataGridHeader()
                            {
                                Name = "Activity On",
                                ControlType = SGFieldType.DateTime
                            },
                            SPItemType = SPItemType.ActivityLogs,
                            EnumType = GetViewFilterEnumAsString("Activity On"),
                            LogicalOperator = LogicalOperator.AND
                        },
                        new ViewFilter()
                        {
                            SelectedColumn = new DataGridHeader()
                            {
                                Name = "Activity On",
                                ControlType = SGFieldType.DateTime
                            },
                            SPItemType = SPItemType.Document,
                            EnumType = GetViewFilterEnumAsString("Activity On"),
                            LogicalOperator = LogicalOperator.AND
                        },
                        new ViewFilter()
                        {
                            SelectedColumn = new DataGridHeader()
                            {
                                Name = "Activity On",
                                ControlType = SGFieldType.DateTime
                            },
                            SPItemType = SPItemType.Item,
                            EnumType = GetViewFilterEnumAsString("Activity On"),
                            LogicalOperator = LogicalOperator.AND
                        }
                    },
                    Id = Guid.NewGuid()
                },
                new GraphInformation()
                {
                    Name = "Top libraries with highest documents",
                    ReportModule = ReportModule.ActivityLogs,
                    ReportOn = SPItemType.Documents,
                    WidgeType = ChartControlType.MultipleAxisXYScatter,
                    ReportType = ReportType.BarChart,
                    XName = "List Title",
                    YName = "Files Count",
                    YAggregate = "Count",
                    Y2Name = "Total Size",
                    Y2Aggregate = "Count",
                    DateFilter = DateFilter.Last7Days,
                    ViewFilters = new List<ViewFilter>()
                    {
                        new ViewFilter()
                        {
                            // From here the list moves away from activity rows: this entry reports
                            // on SPItemType.Documents with ReportType.BarChart, although
                            // ReportModule is still ActivityLogs. Its only filter sets
                            // BaseType.DocumentLibrary, takes EnumType from the "Base Type" column
                            // name, uses LogicalOperator.None and sets no SPItemType. The chart is
                            // per "List Title", with "Files Count" on Y and "Total Size" on Y2,
                            // both with aggregate "Count". The sites entry after it sets no
                            // ViewFilters at all.
                            SelectedColumn = new DataGridHeader()
                            {
                                Name = "Base Type",
                                ControlType = SGFieldType.DateTime
                            },
                            BaseType = BaseType.DocumentLibrary,
                            EnumType = GetViewFilterEnumAsString("Base Type"),
                            LogicalOperator = LogicalOperator.None
                        }
                    },
                    Id = Guid.NewGuid()
                },
                new GraphInformation()
                {
                    Name = "Top sites with highest documents",
                    ReportModule = ReportModule.ActivityLogs,
                    ReportOn = SPItemType.Sites,
                    WidgeType = ChartControlType.MultipleAxisXYScatter,
                    ReportType = ReportType.BarChart,
                    XName = "Site Name",
                    YName = "Total Items",
                    YAggregate = "Count",
                    Y2Name = "Total Size",
                    Y2Aggregate = "Count",
                    DateFilter = DateFilter.Last7Days,
                    Id = Guid.NewGuid()
                }
            };
            // The list goes back to the caller as built; nothing is cached, so each call pays for
            // building all seven entries and their filters again.
            return graphInformations;
        }
        /// <summary>
        /// Returns ten templates: the first six report on SPItemType.ContentTypes, the last four on
        /// SPItemType.SiteColumns, all under ReportModule.ActivityLogs with DateFilter.Last7Days
        /// and YAggregate "Count". In this method each ReportType.Row entry carries exactly one
        /// "Activity On" filter, and no ReportType.BarChart entry sets ViewFilters.
        /// </summary>
        public static List<GraphInformation> GetDefaultContentTypeTemplates()
        {
            // "Activity date and activities count" and "Activity type and activities count" each
            // appear twice in this list, once for content types and once for site columns, so Name
            // alone does not tell entries apart; ReportOn and Id do.
            var graphInformations = new List<GraphInformation>()
            {
                new GraphInformation()
                {
                    // Bars per content type "Name", with the height being the row count labelled
                    // "Activities". It is the only ContentTypes chart that sets ReportType.Row
                    // with a vertical bar chart; the other bar charts for content types use
                    // BarChart and no filters.
                    Name = "Top content types usage by list/libraries",
                    ReportModule = ReportModule.ActivityLogs,
                    ReportOn = SPItemType.ContentTypes,
                    WidgeType = ChartControlType.VerticalBarC,
                    ReportType = ReportType.Row,
                    XName = "Name",
                    YName = "Activities",
                    YAggregate = "Count",
                    DateFilter = DateFilter.Last7Days,
                    ViewFilters = new List<ViewFilter>()
                    {
                        new ViewFilter()
                        {
                            // The sole filter's SPItemType matches the entry's ReportOn, as it
                            // does in every filtered entry of this method. It is marked AND even
                            // though no other filter sits in the list.
                            SelectedColumn = new DataGridHeader()
                            {
                                Name = "Activity On",
                                ControlType = SGFieldType.DateTime
                            },
                            EnumType = GetViewFilterEnumAsString("Activity On"),
                            SPItemType = SPItemType.ContentTypes,
                            LogicalOperator = LogicalOperator.AND
                        }
                    },
                    Id = Guid.NewGuid()
                },
                new GraphInformation()
                {
                    Name = "Top Content types with highest site columns",
                    ReportModule = ReportModule.ActivityLogs,
                    ReportOn = SPItemType.ContentTypes,
                    WidgeType = ChartControlType.VerticalBarC,
                    ReportType = ReportType.BarChart,
                    XName = "Name",
                    YName = "Fields Count",
                    YAggregate = "Count",
                    DateFilter = DateFilter.Last7Days,
                    Id = Guid.NewGuid()
                },
                new GraphInformation()
                {
                    Name = "Activity date and activities count",
                    ReportModule = ReportModule.ActivityLogs,
                    ReportOn = SPItemType.ContentTypes,
                    WidgeType = ChartControlType.LineC,
                    ReportType = ReportType.Row,
                    XName = "Activity Date",
                    YName = "Activities",
                    YAggregate = "Count",
                    DateFilter = DateFilter.Last7Days,
                    ViewFilters = new List<ViewFilter>()
                    {
                        new ViewFilter()
                        {
                            // Line chart of the row count per "Activity Date" for content types,
                            // narrowed by the same single "Activity On" filter; with the seven-day
                            // window this gives at most seven points, one per date that has rows.
                            SelectedColumn = new DataGridHeader()
                            {
                                Name = "Activity On",
                                ControlType = SGFieldType.DateTime
                            },
                            EnumType = GetViewFilterEnumAsString("Activity On"),
                            SPItemType = SPItemType.ContentTypes,
                            LogicalOperator = LogicalOperator.AND
                        }
                    },
                    Id = Guid.NewGuid()
                },
                new GraphInformation()
                {
                    Name = "Activity type and activities count",
                    ReportModule = ReportModule.ActivityLogs,
                    ReportOn = SPItemType.ContentTypes,
                    WidgeType = ChartControlType.PieC,
                    ReportType = ReportType.Row,
                    XName = "Activity",
                    YName = "Activities",
                    YAggregate = "Count",
                    DateFilter = DateFilter.Last7Days,
                    ViewFilters = new List<ViewFilter>()
                    {
                        new ViewFilter()
                        {
                            // Pie chart of row counts per "Activity" value for content types, so
                            // each slice is one activity value and the slices together make up all
                            // matching rows in the window.
                            SelectedColumn = new DataGridHeader()
                            {
                                Name = "Activity On",
                                ControlType = SGFieldType.DateTime
                            },
                            EnumType = GetViewFilterEnumAsString("Activity On"),
                            SPItemType = SPItemType.ContentTypes,
                            LogicalOperator = LogicalOperator.AND
                        }
                    },
                    Id = Guid.NewGuid()
                },
                new GraphInformation()
                {
                    Name = "Source and content types",
                    ReportModule = ReportModule.ActivityLogs,
                    ReportOn = SPItemType.ContentTypes,
                    WidgeType = ChartControlType.VerticalBarC,
                    ReportType = ReportType.BarChart,
                    XName = "Scope",
                    YName = "Content type Objects",
                    YAggregate = "Count",
                    DateFilter = DateFilter.Last7Days,
                    Id = Guid.NewGuid()
                },
                new GraphInformation()
                {
                    Name = "Content types by Group",
                    ReportModule = ReportModule.ActivityLogs,
                    ReportOn = SPItemType.ContentTypes,
                    WidgeType = ChartControlType.VerticalBarC,
                    ReportType = ReportType.BarChart,
                    XName = "Group",
                    YName = "Content type Objects",
                    YAggregate = "Count",
                    DateFilter = DateFilter.Last7Days,
                    Id = Guid.NewGuid()
                },
                new GraphInformation()
                {
                    Name = "Site Columns by Group",
                    ReportModule = ReportModule.ActivityLogs,
                    ReportOn = SPItemType.SiteColumns,
                    WidgeType = ChartControlType.VerticalBarC,
                    ReportType = ReportType.BarChart,
                    XName = "Group",
                    YName = "Column Objects",
                    YAggregate = "Count",
                    DateFilter = DateFilter.Last7Days,
                    Id = Guid.NewGuid()
                },
                new GraphInformation()
                {
                    Name = "Site Columns by Scope",
                    ReportModule = ReportModule.ActivityLogs,
                    ReportOn = SPItemType.SiteColumns,
                    WidgeType = ChartControlType.VerticalBarC,
                    ReportType = ReportType.BarChart,
                    XName = "Scope",
                    YName = "Column Objects",
                    YAggregate = "Count",
                    DateFilter = DateFilter.Last7Days,
                    Id = Guid.NewGuid()
                },
                new GraphInformation()
                {
                    Name = "Activity date and activities count",
                    ReportModule = ReportModule.ActivityLogs,
                    ReportOn = SPItemType.SiteColumns,
                    WidgeType = ChartControlType.LineC,
                    ReportType = ReportType.Row,
                    XName = "Activity Date",
                    YName = "Activities",
                    YAggregate = "Count",
                    DateFilter = DateFilter.Last7Days,
                    ViewFilters = new List<ViewFilter>()
                    {
                        new ViewFilter()
                        {
                            // Site-column version of the activity-date line chart: it has the same
                            // Name as the content-type entry and differs only in ReportOn and in
                            // the filter's SPItemType, both SiteColumns.
                            SelectedColumn = new DataGridHeader()
                            {
                                Name = "Activity On",
                                ControlType = SGFieldType.DateTime
                            },
                            EnumType = GetViewFilterEnumAsString("Activity On"),
                            SPItemType = SPItemType.SiteColumns,
                            LogicalOperator = LogicalOperator.AND
                        }
                    },
                    Id = Guid.NewGuid()
                },
                new GraphInformation()
                {
                    Name = "Activity type and activities count",
                    ReportModule = ReportModule.ActivityLogs,
                    ReportOn = SPItemType.SiteColumns,
                    WidgeType = ChartControlType.PieC,
                    ReportType = ReportType.Row,
                    XName = "Activity",
                    YName = "Activities",
                    YAggregate = "Count",
                    DateFilter = DateFilter.Last7Days,
                    ViewFilters = new List<ViewFilter>()
                    {
                        new ViewFilter()
                        {
                            // Site-column version of the activity-type pie, again sharing its Name
                            // with the content-type entry and using SiteColumns for both ReportOn
                            // and the filter's SPItemType.
                            SelectedColumn = new DataGridHeader()
                            {
                                Name = "Activity On",
                                ControlType = SGFieldType.DateTime
                            },
                            EnumType = GetViewFilterEnumAsString("Activity On"),
                            SPItemType = SPItemType.SiteColumns,
                            LogicalOperator = LogicalOperator.AND
                        }
                    },
                    Id = Guid.NewGuid()
                }
            };
            // Returns the ten-entry list built above; like the other method, each call yields new
            // objects with new Ids.
            return graphInformations;
        }
    }
}
