namespace Cyrenex.SPMigrator.Connectors.Models
{
    using SKModels.SharePoint;
    using System;
    /// <summary>
    /// SCFieldTaxonomy
    /// </summary>
    /// <seealso cref="Cyrenex.SPMigrator.Connectors.Models.SCField" />
    public class SCFieldTaxonomy:SCField
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SCFieldTaxonomy"/> class.
        /// </summary>
        public SCFieldTaxonomy()
        {
            // The Guid members are not nullable and default to Guid.Empty. GroupId and LookupWebId
            // are nullable and default to null.
            FieldTypeKind = FieldTypeKind.Taxonomy;
            FieldTypeAsString = "TaxonomyFieldType";
        }
        /// <summary>
        /// Gets or sets the anchor identifier.
        /// </summary>
        /// <value>
        /// The anchor identifier.
        /// </value>
        public Guid AnchorId { get; set; }
        /// <summary>
        /// Gets or sets a value indicating whether [create values in edit form].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [create values in edit form]; otherwise, <c>false</c>.
        /// </value>
        public bool CreateValuesInEditForm { get; set; }
        /// <summary>
        /// Gets or sets a value indicating whether this instance is a keyword.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is a keyword; otherwise, <c>false</c>.
        /// </value>
        public bool IsKeyword { get; set; }
        /// <summary>
        /// Gets or sets the term set identifier.
        /// </summary>
        /// <value>
        /// The term set identifier.
        /// </value>
        public Guid TermSetId { get; set; }
        /// <summary>
        /// Gets or sets the text field.
        /// </summary>
        /// <value>
        /// The text field.
        /// </value>
        public Guid TextField { get; set; }
        /// <summary>
        /// Gets or sets the name of the filter method.
        /// </summary>
        /// <value>
        /// The name of the filter method.
        /// </value>
        public string FilterMethodName { get; set; }
        /// <summary>
        /// Gets or sets the group identifier.
        /// </summary>
        /// <value>
        /// The group identifier.
        /// </value>
        public Guid? GroupId { get; set; }
        /// <summary>
        /// Gets or sets the name of the filter assembly strong.
        /// </summary>
        /// <value>
        /// The name of the filter assembly strong.
        /// </value>
        public string FilterAssemblyStrongName { get; set; }
        /// <summary>
        /// Gets or sets the name of the filter class.
        /// </summary>
        /// <value>
        /// The name of the filter class.
        /// </value>
        public string FilterClassName { get; set; }
        /// <summary>
        /// Gets or sets a value indicating whether this instance is path rendered.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is path rendered; otherwise, <c>false</c>.
        /// </value>
        public bool IsPathRendered { get; set; }
        /// <summary>
        /// Gets or sets a value indicating whether this instance is user created.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is user created; otherwise, <c>false</c>.
        /// </value>
        public bool IsUserCreated { get; set; }
        /// <summary>
        /// Gets or sets the lookup field.
        /// </summary>
        /// <value>
        /// The lookup field.
        /// </value>
        public string LookupField { get; set; }
        /// <summary>
        /// Gets or sets the name of the filter java script property.
        /// </summary>
        /// <value>
        /// The name of the filter java script property.
        /// </value>
        public string FilterJavascriptProperty { get; set; }
        /// <summary>
        /// Gets or sets a value indicating whether this instance is open.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is open; otherwise, <c>false</c>.
        /// </value>
        public bool IsOpen { get; set; }
        /// <summary>
        /// Gets or sets the target template.
        /// </summary>
        /// <value>
        /// The target template.
        /// </value>
        public string TargetTemplate { get; set; }
        /// <summary>
        /// Gets or sets the term store identifier.
        /// </summary>
        /// <value>
        /// The term store identifier.
        /// </value>
        public Guid TermStoreId { get; set; }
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
    }
}
