/*
 * Holds the column type names a field's TypeAsString reports, as string constants to compare it
 * against. The single-value types come first, with each multi-value variant as a name of its own.
 * After them come the names that built-in list templates give to columns of an existing type. A
 * type name not listed here, such as that of a custom field type, matches none of them.
 */
namespace Cyrenex.SPMigrator.SKModels.SharePoint
{
    /// <summary>
    /// Type names of SharePoint columns as a field's TypeAsString gives them.
    /// </summary>
    public static class FieldTypes
    {
        public const string Boolean = "Boolean";
        public const string DateTime = "DateTime";
        public const string Calculated = "Calculated";
        public const string Choice = "Choice";
        /// <summary>
        /// A multi-choice column reports MultiChoice, not Choice, so a test for Choice alone leaves
        /// it out.
        /// </summary>
        public const string MultiChoice = "MultiChoice";
        public const string OutcomeChoice = "OutcomeChoice";
        public const string Lookup = "Lookup";
        /// <summary>
        /// A lookup that allows several values reports LookupMulti rather than Lookup.
        /// </summary>
        public const string LookupMulti = "LookupMulti";
        public const string User = "User";
        public const string UserMulti = "UserMulti";
        public const string Attachments = "Attachments";
        public const string TaxonomyFieldType = "TaxonomyFieldType";
        /// <summary>
        /// A managed metadata column that takes several terms reports TaxonomyFieldTypeMulti rather
        /// than TaxonomyFieldType.
        /// </summary>
        public const string TaxonomyFieldTypeMulti = "TaxonomyFieldTypeMulti";
        public const string ModStat = "ModStat";
        // Columns of the built-in list templates (calendar, tasks, phone calls, facilities,
        // holds, publishing, business data) that carry one of the types above under their own name.
        public const string CallTime = "CallTime";
        public const string DueDate = "DueDate";
        public const string Until = "Until";
        public const string From = "From";
        public const string PublishingScheduleStartDateFieldType = "PublishingScheduleStartDateFieldType";
        public const string PublishingScheduleEndDateFieldType = "PublishingScheduleEndDateFieldType";
        public const string GbwSREnd = "GbwSREnd";
        public const string GbwSRStart = "GbwSRStart";
        public const string ObaDateTimeField = "ObaDateTimeField";
        public const string Recurrence = "Recurrence";
        public const string AllDayEvent = "AllDayEvent";
        public const string Confidential = "Confidential";
        public const string WhatsNew = "WhatsNew";
        public const string AllowEditing = "AllowEditing";
        public const string CrossProjectLink = "CrossProjectLink";
        public const string ObaBooleanField = "ObaBooleanField";
        public const string ExemptField = "ExemptField";
        public const string HoldsField = "HoldsField";
        public const string SendTo = "SendTo";
        public const string CallTo = "CallTo";
        /// <summary>
        /// These template names differ from the type they carry, so a test against that type's
        /// constant alone does not match them.
        /// </summary>
        public const string Facilities = "Facilities";
    }
}
