using Caliburn.Micro;

namespace Cyrenex.SPMigrator.WPF.App.Controls
{
    /// <summary>
    /// An item of a source explorer's list (an Alfresco node ...): the source's own object, its
    /// type, and the group the list shows it under.
    /// </summary>
    public class ResourceNode<T> : PropertyChangedBase
    {
        public T Node { get; set; }

        public string NodeType { get; set; }

        /// <summary>The group header the list sorts the item under (the list groups by this property's name).</summary>
        public string GroupByAttribute { get; set; }
    }
}
