namespace Cyrenex.SPMigrator.Connectors.Models
{
    
    using System.Collections.Generic;

    /// <summary>
    /// A group together with its members. GroupUsers is a public field created empty, so it is
    /// never null on a new instance.
    /// </summary>
    public class SCGroup
    {
        /// <summary>
        /// Gets or sets the identifier.
        /// </summary>
        /// <value>
        /// The identifier.
        /// </value>
        public string Id { get; set; }
        /// <summary>
        /// Gets or sets the name of the display.
        /// </summary>
        /// <value>
        /// The name of the display.
        /// </value>
        public string DisplayName { get; set; }

        /// <summary>
        /// The group users
        /// </summary>
        public List<SCUser> GroupUsers = new List<SCUser>();
    }
}
