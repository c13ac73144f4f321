using Caliburn.Micro;
using Cyrenex.SPMigrator.SKModels;
using System.Collections.Generic;
using System.Linq;

namespace Cyrenex.SPMigrator.WPF.App.Controls
{
    /// <summary>
    /// A resource as a node of an explorer's tree or list: its parent, its children, whether it is
    /// checked, expanded or hidden by a search. A node whose children are not loaded yet holds one
    /// placeholder child (AddDummyChild), so the tree shows it as expandable; the explorer swaps the
    /// placeholder for the real children when the node is first expanded.
    /// </summary>
    public class ResourceNode : PropertyChangedBase
    {
        private bool isSelected;
        private bool isNodeExpanded;
        private bool canHideNode;

        public ResourceNode(Resource resource) : this(resource, null)
        {
        }

        /// <summary>isTreeNode: the node stands in a tree (a site tree) rather than in a flat list (lists, error rows).</summary>
        public ResourceNode(Resource resource, ResourceNode parent, bool isTreeNode = false)
        {
            Resource = resource;
            Parent = parent;
            IsTreeNode = isTreeNode;
            Children = new BindableCollection<ResourceNode>();
        }

        public Resource Resource { get; }

        public ResourceNode Parent { get; }

        public bool IsTreeNode { get; }

        public BindableCollection<ResourceNode> Children { get; }

        /// <summary>The loaded children, without the placeholder (what the node maps to when saved).</summary>
        public List<ResourceNode> Childrens => Children.Where(c => !c.IsDummy).ToList();

        /// <summary>Set once the node's children have been asked for, whether any came back or not.</summary>
        public bool SearchedForChildren { get; set; }

        /// <summary>Whether the node still holds only its placeholder child.</summary>
        public bool HasDummyChild => Children.Count == 1 && Children[0].IsDummy;

        private bool IsDummy { get; set; }

        public bool IsSelected
        {
            get { return isSelected; }
            set
            {
                isSelected = value;
                NotifyOfPropertyChange(() => IsSelected);
            }
        }

        public bool IsNodeExpanded
        {
            get { return isNodeExpanded; }
            set
            {
                isNodeExpanded = value;
                NotifyOfPropertyChange(() => IsNodeExpanded);
            }
        }

        /// <summary>Hidden because neither it nor anything below it matches the search.</summary>
        public bool CanHideNode
        {
            get { return canHideNode; }
            set
            {
                canHideNode = value;
                NotifyOfPropertyChange(() => CanHideNode);
            }
        }

        public void AddDummyChild()
        {
            if (!HasDummyChild)
                Children.Add(new ResourceNode(new Resource(SharePointSiteObject.None), this) { IsDummy = true });
        }
    }
}
