namespace Cyrenex.SPMigrator.Connectors.Models
{
    using SKModels.SharePoint;
    using System;

    /// <summary>
    /// SCFieldUser
    /// </summary>
    /// <seealso cref="Cyrenex.SPMigrator.Connectors.Models.SCField" />
    public class SCFieldUser : SCField
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SCFieldUser"/> class.
        /// </summary>
        public SCFieldUser()
        {
            // AllowDisplay is computed: it is true only when ForcedDisplay is null or empty.
            // Setting ForcedDisplay turns it off.
            FieldTypeKind = FieldTypeKind.User;
            FieldTypeAsString = "User";
        }

        /// <summary>
        /// Gets a value indicating whether [display].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [display]; otherwise, <c>false</c>.
        /// </value>
        public bool AllowDisplay { get { return string.IsNullOrEmpty(ForcedDisplay); } }
        /// <summary>
        /// Gets or sets the lookup list.
        /// </summary>
        /// <value>
        /// The lookup list.
        /// </value>
        public string LookupList { get; set; }
        /// <summary>
        /// Gets or sets the lookup web identifier.
        /// </summary>
        /// <value>
        /// The lookup web identifier.
        /// </value>
        public Guid? LookupWebId { get; set; }
        /// <summary>
        /// Gets or sets the selection mode.
        /// </summary>
        /// <value>
        /// The selection mode.
        /// </value>
        public FieldUserSelectionMode SelectionMode { get; set; }
        /// <summary>
        /// Gets or sets the forced display.
        /// </summary>
        /// <value>
        /// The forced display.
        /// </value>
        public string ForcedDisplay { get; set; }
        /// <summary>
        /// Gets or sets a value indicating whether [with picture].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [with picture]; otherwise, <c>false</c>.
        /// </value>
        public bool WithPicture { get; set; }
        /// <summary>
        /// Gets or sets the lookup field.
        /// </summary>
        /// <value>
        /// The lookup field.
        /// </value>
        public string LookupField { get; set; }
        /// <summary>
        /// Gets or sets a value indicating whether [online presence].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [online presence]; otherwise, <c>false</c>.
        /// </value>
        public bool Presence { get; set; }
        /// <summary>
        /// Gets or sets a value indicating whether [with picture detail].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [with picture detail]; otherwise, <c>false</c>.
        /// </value>
        public bool WithPictureDetail { get; set; }
        /// <summary>
        /// Gets or sets the selection group.
        /// </summary>
        /// <value>
        /// The selection group.
        /// </value>
        public int SelectionGroup { get; set; }
    }
}
