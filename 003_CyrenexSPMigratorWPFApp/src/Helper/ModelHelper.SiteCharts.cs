/*
 * Builds the built-in chart presets for the site and list dashboards as lists of GraphInformation
 * objects. Each preset fixes the module and item level it reports on, the chart kind, axis labels
 * with their aggregations, an optional legend split, a date range, and sometimes an audit
 * operation set or view filters. Both methods build fresh objects on every call and share no
 * state, so they can be called in any order. The list method also calls GetViewFilterEnumAsString
 * to fill in the enum type of one filter.
 */
using Cyrenex.SKGovernance.Services.Models;
using Cyrenex.SPMigrator.SKModels.Office365API;
using System;
using System.Collections.Generic;
using Cyrenex.SPMigrator.SKModels.Governance;

namespace Cyrenex.SPMigrator.WPF.App.Helper
{
    public static partial class ModelHelper
    {
        /// <summary>
        /// Returns sixteen presets covering site and web level charts, in the order they are added.
        /// Every call creates new GraphInformation instances with new Guid Ids, so the Ids from one
        /// call never match those from another; code that persists or compares presets by Id must
        /// keep the instances it got. Presets marked Predefined mostly read activity data, while
        /// those marked Predefined2 read inventory data such as templates, languages, list counts
        /// and sharing settings.
        /// </summary>
        public static List<GraphInformation> GetDefaultSiteTemplates()
        {
            // The list keeps insertion order, so the position of each Add below is the display
            // order a caller receives.
            List<GraphInformation> defaultList = new List<GraphInformation>();
            // Plots two series per site on one spline: Activities with Count, and Users with
            // Distinct, so a user acting many times on a site adds to Activities each time but to
            // Users only once. The "Internal vs External" legend splits each series by user type.
            var defaultInfo1 = new GraphInformation
            {
                Name = "Top Sites with highest activities and unique users",
                ReportModule = ReportModule.Activities,
                ReportOn = SPItemType.Site,
                WidgeType = ChartControlType.Spline,
                ReportType = ReportType.Predefined,
                XName = "Site Name",
                YName = "Activities",
                YAggregate = "Count",
                Y2Name = "Users",
                Y2Aggregate = "Distinct",
                SelectedLegend = "Internal vs External",
                Id = Guid.NewGuid(),
                DateFilter = DateFilter.Last_7_Days
            };
            defaultList.Add(defaultInfo1);

            // Same chart as the first preset but at web level, so the X axis label becomes Web
            // Title instead of Site Name.
            var defaultInfo2 = new GraphInformation
            {
                Name = "Top webs with highest activities and unique users",
                ReportModule = ReportModule.Activities,
                ReportOn = SPItemType.Web,
                WidgeType = ChartControlType.Spline,
                ReportType = ReportType.Predefined,
                XName = "Web Title",
                YName = "Activities",
                YAggregate = "Count",
                Y2Name = "Users",
                Y2Aggregate = "Distinct",
                SelectedLegend = "Internal vs External",
                Id = Guid.NewGuid(),
                DateFilter = DateFilter.Last_7_Days
            };
            defaultList.Add(defaultInfo2);

            // A time series rather than a ranking: the X axis is Activity Date, and the area is
            // split by the internal versus external legend. It uses the Sites module rather than
            // Activities and has no second Y series.
            var defaultInfo3 = new GraphInformation
            {
                Name = "Internal vs External Activities",
                ReportModule = ReportModule.Sites,
                ReportOn = SPItemType.Site,
                WidgeType = ChartControlType.Area,
                ReportType = ReportType.Predefined,
                XName = "Activity Date",
                YName = "Activities",
                YAggregate = "Count",
                SelectedLegend = "Internal vs External",
                DateFilter = DateFilter.Last_7_Days,
                Id = Guid.NewGuid()
            };
            defaultList.Add(defaultInfo3);

            // Has the same Name as the previous preset and differs only in ReportOn (Web instead
            // of Site), so Name alone cannot tell these two apart; use ReportOn or Id.
            var defaultInfo4 = new GraphInformation
            {
                Name = "Internal vs External Activities",
                ReportModule = ReportModule.Sites,
                ReportOn = SPItemType.Web,
                WidgeType = ChartControlType.Area,
                ReportType = ReportType.Predefined,
                XName = "Activity Date",
                YName = "Activities",
                YAggregate = "Count",
                SelectedLegend = "Internal vs External",
                DateFilter = DateFilter.Last_7_Days,
                Id = Guid.NewGuid()
            };
            defaultList.Add(defaultInfo4);

            // The "Activity" legend splits each site's bar by activity type instead of by user
            // type.
            var defaultInfo5 = new GraphInformation
            {
                Name = "Sites by Activities",
                ReportModule = ReportModule.Sites,
                ReportOn = SPItemType.Site,
                WidgeType = ChartControlType.Bar,
                ReportType = ReportType.Predefined,
                XName = "Site Name",
                YName = "Activities",
                YAggregate = "Count",
                SelectedLegend = "Activity",
                DateFilter = DateFilter.Last_7_Days,
                Id = Guid.NewGuid()
            };
            defaultList.Add(defaultInfo5);

            // Web level twin of the previous preset, with the X axis on Web Title.
            var defaultInfo6 = new GraphInformation
            {
                Name = "Webs by Activities",
                ReportModule = ReportModule.Sites,
                ReportOn = SPItemType.Web,
                WidgeType = ChartControlType.Bar,
                ReportType = ReportType.Predefined,
                XName = "Web Title",
                YName = "Activities",
                YAggregate = "Count",
                SelectedLegend = "Activity",
                DateFilter = DateFilter.Last_7_Days,
                Id = Guid.NewGuid()
            };
            defaultList.Add(defaultInfo6);

            // Narrows the first site preset in two ways. AuditOperations limits counted activities
            // to the sharing operation set, and a single view filter keeps only rows where "Is
            // External User" equals true, since the filter is marked checked with the eq operator.
            var defaultInfo7 = new GraphInformation
            {
                Name = "Top sites with highest external sharing activities and unique users",
                ReportModule = ReportModule.Activities,
                ReportOn = SPItemType.Site,
                WidgeType = ChartControlType.Bar,
                ReportType = ReportType.Predefined,
                XName = "Site Name",
                YName = "Activities",
                YAggregate = "Count",
                Y2Name = "Users",
                Y2Aggregate = "Distinct",
                AuditOperations = OperationConstant.ListOfSharingActivies,
                ViewFilters = new List<ViewFilter>()
                {
                    new ViewFilter{
                        // The filter column is described by a DataGridHeader whose Name must match
                        // the column name the filter is applied to; its Bool control type is why
                        // IsChecked carries the compared value.
                        SelectedColumn = new SKModels.ViewModel.DataGridHeader()
                        {
                            Name = "Is External User",
                            ControlType = SGFieldType.Bool,
                            IsSelected = true
                        },
                        FilterOperator = SKModels.FilterOperator.eq,
                        IsChecked = true
                    }
                },
                DateFilter = DateFilter.Last_7_Days,
                Id = Guid.NewGuid()
            };
            defaultList.Add(defaultInfo7);

            // Counts only the operations in the site create, modify and delete set, giving one
            // area point per site name with no legend split.
            var defaultInfo8 = new GraphInformation
            {
                Name = "Recent creations, modifications, deletions",
                ReportModule = ReportModule.Sites,
                ReportOn = SPItemType.Site,
                WidgeType = ChartControlType.Area,
                ReportType = ReportType.Predefined,
                XName = "Site Name",
                YName = "Activities",
                YAggregate = "Count",
                AuditOperations = OperationConstant.CreatedModifiedDeletedSiteOperations,
                DateFilter = DateFilter.Last_7_Days,
                Id = Guid.NewGuid()
            };
            defaultList.Add(defaultInfo8);

            // A pie with one slice per site template, each slice sized by the Count of activities.
            var defaultInfo9 = new GraphInformation
            {
                Name = "Template & activities count",
                ReportModule = ReportModule.Sites,
                ReportOn = SPItemType.Site,
                WidgeType = ChartControlType.Pie,
                ReportType = ReportType.Predefined,
                XName = "Template",
                YName = "Activities",
                YAggregate = "Count",
                DateFilter = DateFilter.Last_7_Days,
                Id = Guid.NewGuid()
            };
            defaultList.Add(defaultInfo9);

            // Predefined2 presets take values from inventory data rather than activity records.
            // Here YAggregate holds the marker "--NA--" instead of an aggregation name, and there
            // is no second series.
            var defaultInfo10 = new GraphInformation
            {
                Name = "Top Sites with highest Lists/Libraries",
                ReportModule = ReportModule.Sites,
                ReportOn = SPItemType.Site,
                WidgeType = ChartControlType.Area,
                ReportType = ReportType.Predefined2,
                XName = "Site Name",
                YName = "List/Libraries count",
                DateFilter = DateFilter.Last_7_Days,
                YAggregate = "--NA--",
                Id = Guid.NewGuid()
            };
            defaultList.Add(defaultInfo10);

            // Web level twin of the previous preset, grouping by Web Title.
            var defaultInfo11 = new GraphInformation
            {
                Name = "Top Webs with highest Lists/Libraries",
                ReportModule = ReportModule.Sites,
                ReportOn = SPItemType.Web,
                WidgeType = ChartControlType.Area,
                ReportType = ReportType.Predefined2,
                XName = "Web Title",
                YName = "List/Libraries count",
                DateFilter = DateFilter.Last_7_Days,
                YAggregate = "--NA--",
                Id = Guid.NewGuid()
            };
            defaultList.Add(defaultInfo11);


            // Both series use Count, Page Views on Y and Page Visits on Y2, so the spline compares
            // the two totals per site rather than a count against a distinct count.
            var defaultInfo12 = new GraphInformation
            {
                Name = "Top Sites with highest visits and unique viewers",
                ReportModule = ReportModule.Sites,
                ReportOn = SPItemType.Site,
                WidgeType = ChartControlType.Spline,
                ReportType = ReportType.Predefined2,
                XName = "Site Name",
                YName = "Page Views",
                YAggregate = "Count",
                Y2Name = "Page Visits",
                Y2Aggregate = "Count",
                DateFilter = DateFilter.Last_7_Days,
                Id = Guid.NewGuid()
            };
            defaultList.Add(defaultInfo12);

            // Counts site objects per site template. Unlike the earlier template pie, this one
            // counts sites, not their activities.
            var defaultInfo13 = new GraphInformation
            {
                Name = "Site template and sites count",
                ReportModule = ReportModule.Sites,
                ReportOn = SPItemType.Site,
                WidgeType = ChartControlType.Bar,
                ReportType = ReportType.Predefined2,
                XName = "Template",
                YName = "Site Objects",
                YAggregate = "Count",
                DateFilter = DateFilter.Last_7_Days,
                Id = Guid.NewGuid()
            };
            defaultList.Add(defaultInfo13);

            // Counts web objects per web template. No DateFilter is set here, so it keeps whatever
            // default GraphInformation gives it.
            var defaultInfo14 = new GraphInformation
            {
                Name = "Web template and webs count",
                ReportModule = ReportModule.Sites,
                ReportOn = SPItemType.Web,
                WidgeType = ChartControlType.Bar,
                ReportType = ReportType.Predefined2,
                XName = "Web Template",
                YName = "Web Objects",
                YAggregate = "Count",
                Id = Guid.NewGuid()
            };
            defaultList.Add(defaultInfo14);


            // Groups sites by language and counts the site objects in each group.
            var defaultInfo15 = new GraphInformation
            {
                Name = "Language and sites count",
                ReportModule = ReportModule.Sites,
                ReportOn = SPItemType.Site,
                WidgeType = ChartControlType.Bar,
                ReportType = ReportType.Predefined2,
                XName = "Language",
                YName = "Site Objects",
                YAggregate = "Count",
                DateFilter = DateFilter.Last_7_Days,
                Id = Guid.NewGuid()
            };
            defaultList.Add(defaultInfo15);


            // A pie with one slice per external sharing setting, sized by how many sites use it.
            var defaultInfo16 = new GraphInformation
            {
                Name = "External sharing settings and sites count",
                ReportModule = ReportModule.Sites,
                ReportOn = SPItemType.Site,
                WidgeType = ChartControlType.Pie,
                ReportType = ReportType.Predefined2,
                XName = "Content Shared with",
                YName = "Site Objects",
                YAggregate = "Count",
                DateFilter = DateFilter.Last_7_Days,
                Id = Guid.NewGuid()
            };
            defaultList.Add(defaultInfo16);

            // The caller receives all sixteen presets added above, in that order.
            return defaultList;
        }


        /// <summary>
        /// Returns nine list and library presets, in the order they are added below. The variable
        /// numbers are not consecutive and do not match list positions; only the order of the Add
        /// calls matters. As with the site presets, each call creates new Guid Ids.
        /// </summary>
        public static List<GraphInformation> GetDefaultListTemplates()
        {
            List<GraphInformation> defaultList = new List<GraphInformation>();
            // Ranks lists by activity Count with a second series of Distinct users. Unlike the
            // site version it sets no legend.
            var defaultInfo1 = new GraphInformation
            {
                Name = "Top Lists/Libraries with highest activities and unique users",
                ReportModule = ReportModule.Lists,
                ReportOn = SPItemType.List,
                WidgeType = ChartControlType.Spline,
                ReportType = ReportType.Predefined,
                XName = "List Title",
                YName = "Activities",
                YAggregate = "Count",
                Y2Name = "Users",
                Y2Aggregate = "Distinct",
                DateFilter = DateFilter.Last_7_Days,
                Id = Guid.NewGuid()
            };
            defaultList.Add(defaultInfo1);

            // Library version of the external sharing chart, drawn as a spline. Its two filters
            // are joined by the And set on the first one, so a row must be by an external user and
            // also have Activity On equal to Library.
            var defaultInfo7 = new GraphInformation
            {
                Name = "Top libraries with highest external sharing activities and unique users",
                ReportModule = ReportModule.Activities,
                ReportOn = SPItemType.List,
                WidgeType = ChartControlType.Spline,
                ReportType = ReportType.Predefined,
                XName = "List Title",
                YName = "Activities",
                YAggregate = "Count",
                Y2Name = "Users",
                Y2Aggregate = "Distinct",
                AuditOperations = OperationConstant.ListOfSharingActivies,
                ViewFilters = new List<ViewFilter>()
                {
                    new ViewFilter{
                        // Unlike the site sharing preset, this header does not set IsSelected, so
                        // the two sharing filters are not built identically.
                        SelectedColumn = new SKModels.ViewModel.DataGridHeader()
                        {
                            Name = "Is External User",
                            ControlType = SGFieldType.Bool
                        },
                        FilterOperator = SKModels.FilterOperator.eq,
                        IsChecked = true,
                        LogicalOperator = SKModels.LogicalOperator.And
                    },
                    new ViewFilter
                    {
                        SelectedColumn = new SKModels.ViewModel.DataGridHeader()
                        {
                            Name = "Activity On",
                            ControlType = SGFieldType.Enum
                        },
                        EnumType = GetViewFilterEnumAsString("Activity On"),
                        FilterOperator = SKModels.FilterOperator.eq,
                        SPItemType = SPItemType.Library
                    }
                },
                DateFilter = DateFilter.Last_7_Days,
                Id = Guid.NewGuid()
            };
            defaultList.Add(defaultInfo7);

            // A date series of list and library activity split into internal and external users.
            var defaultInfo3 = new GraphInformation
            {
                Name = "Internal vs External List/Library activities",
                ReportModule = ReportModule.Lists,
                ReportOn = SPItemType.List,
                WidgeType = ChartControlType.Area,
                ReportType = ReportType.Predefined,
                XName = "Activity Date",
                YName = "Activities",
                YAggregate = "Count",
                SelectedLegend = "Internal vs External",
                DateFilter = DateFilter.Last_7_Days,
                Id = Guid.NewGuid()
            };
            defaultList.Add(defaultInfo3);

            // Ranks lists by activity Count, with each bar split by activity type through the
            // "Activity" legend.
            var defaultInfo5 = new GraphInformation
            {
                Name = "Top List/Library Activities by activity type",
                ReportModule = ReportModule.Lists,
                ReportOn = SPItemType.List,
                WidgeType = ChartControlType.Bar,
                ReportType = ReportType.Predefined,
                XName = "List Title",
                YName = "Activities",
                YAggregate = "Count",
                SelectedLegend = "Activity",
                DateFilter = DateFilter.Last_7_Days,
                Id = Guid.NewGuid()
            };
            defaultList.Add(defaultInfo5);

            // Counts only the operations in the list create, modify and delete set, plotted per
            // list title.
            var defaultInfo8 = new GraphInformation
            {
                Name = "Recent list creations, modifications, deletions",
                ReportModule = ReportModule.Lists,
                ReportOn = SPItemType.List,
                WidgeType = ChartControlType.Area,
                ReportType = ReportType.Predefined,
                XName = "List Title",
                YName = "Activities",
                YAggregate = "Count",
                AuditOperations = OperationConstant.ListCreateModifyDeleteOperations,
                DateFilter = DateFilter.Last_7_Days,
                Id = Guid.NewGuid()
            };
            defaultList.Add(defaultInfo8);

            // A pie counting lists and libraries per list template. It sets no DateFilter, so the
            // default from GraphInformation applies.
            var defaultInfo9 = new GraphInformation
            {
                Name = "Lists/Libraries by templates",
                ReportModule = ReportModule.Lists,
                ReportOn = SPItemType.List,
                WidgeType = ChartControlType.Pie,
                ReportType = ReportType.Predefined2,
                XName = "List Template",
                YName = "Lists & Libraries",
                YAggregate = "Count",
                Id = Guid.NewGuid()
            };
            defaultList.Add(defaultInfo9);

            // Ranks lists by Total Size. It sets no YAggregate, so the Y values are taken as given
            // rather than aggregated by name.
            var defaultInfo12 = new GraphInformation
            {
                Name = "Top Libraries by size",
                ReportModule = ReportModule.Lists,
                ReportOn = SPItemType.List,
                WidgeType = ChartControlType.Bar,
                ReportType = ReportType.Predefined2,
                XName = "List Title",
                YName = "Total Size",
                DateFilter = DateFilter.Last_7_Days,
                Id = Guid.NewGuid()
            };
            defaultList.Add(defaultInfo12);

            // Ranks lists by Items count, also with no YAggregate.
            var defaultInfo11 = new GraphInformation
            {
                Name = "Top List/Libraries with highest items",
                ReportModule = ReportModule.Lists,
                ReportOn = SPItemType.List,
                WidgeType = ChartControlType.Bar,
                ReportType = ReportType.Predefined2,
                XName = "List Title",
                YName = "Items count",
                DateFilter = DateFilter.Last_7_Days,
                Id = Guid.NewGuid()
            };
            defaultList.Add(defaultInfo11);

            // Keeps only lists where "Has Item with Unique Permissions" is checked and plots each
            // list's Unique Item Count. This filter sets no FilterOperator or LogicalOperator. The
            // Name ends with a space, so exact string matches must include it.
            var defaultInfo17 = new GraphInformation
            {
                Name = "List & Library with unique item permissions ",
                ReportModule = ReportModule.Lists,
                ReportOn = SPItemType.List,
                ReportType = ReportType.Predefined2,
                XName = "List Title",
                YName = "Unique Item Count",
                WidgeType = ChartControlType.Bar,
                ViewFilters = new List<ViewFilter>()
                {
                    new ViewFilter()
                    {
                        // The Bool control type means IsChecked holds the value the column is
                        // compared with.
                        SelectedColumn = new SKModels.ViewModel.DataGridHeader
                        {
                            Name = "Has Item with Unique Permissions",
                            ControlType = SGFieldType.Bool
                        },
                        IsChecked = true
                    }
                },
                DateFilter = DateFilter.Last_7_Days,
                Id = Guid.NewGuid()
            };

            // This is the last preset, so it is the final item in the returned list.
            defaultList.Add(defaultInfo17);
            // The caller receives the nine presets in the order they were added.
            return defaultList;
        }
    }
}
