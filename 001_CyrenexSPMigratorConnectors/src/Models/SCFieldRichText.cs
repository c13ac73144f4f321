namespace Cyrenex.SPMigrator.Connectors.Models
{
    using SKModels.SharePoint;
    /// <summary>
    /// SCFieldRichText
    /// </summary>
    /// <seealso cref="Cyrenex.SPMigrator.Connectors.Models.SCField" />
    public class SCFieldRichText : SCField
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SCFieldRichText"/> class.
        /// </summary>
        public SCFieldRichText()
        {
            // Multi-line text maps to the Note kind. NumLines defaults to 0 when it is not set.
            FieldTypeKind = FieldTypeKind.Note;
            FieldTypeAsString = "Note";
        }
        /// <summary>
        /// Gets or sets a value indicating whether [rich text].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [rich text]; otherwise, <c>false</c>.
        /// </value>
        public bool RichText { get; set; }

        /// <summary>
        /// Gets or sets the rich text mode.
        /// </summary>
        /// <value>
        /// The rich text mode.
        /// </value>
        public RichTextMode RichTextMode { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [append only].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [append only]; otherwise, <c>false</c>.
        /// </value>
        public bool AppendOnly { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [isolate styles].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [isolate styles]; otherwise, <c>false</c>.
        /// </value>
        public bool IsolateStyles { get; set; }

        /// <summary>
        /// Gets or sets the number of lines.
        /// </summary>
        /// <value>
        /// The number of lines.
        /// </value>
        public int NumLines { get; set; }
        /// <summary>
        /// Gets or sets the length of the unlimited.
        /// </summary>
        /// <value>
        /// The length of the unlimited.
        /// </value>
        public bool? UnlimitedLengthInDocumentLibrary { get; set; }
    }
}
