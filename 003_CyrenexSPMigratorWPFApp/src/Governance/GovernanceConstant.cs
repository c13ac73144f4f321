/*
 * Holds the governance retention window in days, the fixed messages shown for empty results,
 * missing permission categories and widget previews, and a start date derived from that window.
 */
using System;

namespace Cyrenex.SPMigrator.WPF.App.Governance {
    public class GovernanceConstant {
        public const int RententionPeriod = 364;
        public const string NoItemsFound = "No items found";
        public const string NoListsFound = "No lists/libraries found";
        public const string NoUniquePermListsFound = "Lists with unique permissions are not found";
        public const string NoInheritPermListsFound = "Lists with inheriting permissions are not found";
        public const string AtleastOnePermCategory = "Select at least one permission category to display lists and libraries of its type";
        public const string PreviewWidgetMsg = "Add details to see preview of your customized widget here!";
        public const string EmptyWidgetMsg = "No data found with specified criteria";

        /// <summary>
        /// Computed once when the type is initialized, not on each read, so it stays 364 days
        /// before that moment rather than following the clock.
        /// </summary>
        public static DateTime FromDateByRetention = DateTime.Now.AddDays(-RententionPeriod);
    }
}
