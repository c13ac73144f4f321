/*
 * Names the list templates that SPListProperties.BaseTemplate holds. Each member is set explicitly
 * to its template id and labelled by a Description attribute.
 */
using System.ComponentModel;

namespace Cyrenex.SPMigrator.SKModels.Governance
{
    /// <summary>
    /// SharePoint list template of a list or library (the template id is the value).
    /// </summary>
    public enum ListTemplateType
    {
        [Description("Custom List")]
        GenericList = 100,
        [Description("Document Library")]
        DocumentLibrary = 101,
        [Description("Survey")]
        Survey = 102,
        [Description("Links")]
        Links = 103,
        [Description("Announcements")]
        Announcements = 104,
        [Description("Contacts")]
        Contacts = 105,
        /// <summary>
        /// ToString gives Events, while the Description text gives Calendar.
        /// </summary>
        [Description("Calendar")]
        Events = 106,
        [Description("Tasks")]
        Tasks = 107,
        [Description("Discussion Board")]
        DiscussionBoard = 108,
        [Description("Picture Library")]
        PictureLibrary = 109,
        /// <summary>
        /// The ids are not contiguous, since 110 to 118 have no member. A number cast to this type
        /// may therefore match no named value and print as the bare number.
        /// </summary>
        [Description("Site Pages")]
        WebPageLibrary = 119,
        [Description("Issue Tracking")]
        IssueTracking = 1100
    }
}
