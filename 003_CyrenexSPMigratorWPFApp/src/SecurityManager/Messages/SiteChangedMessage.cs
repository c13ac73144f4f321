using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.WPF.App.Controls;
using System;
using System.Collections.Generic;

namespace Cyrenex.SPMigrator.WPF.App.Messages.SecurityManager
{
    /// <summary>
    /// Sent by a site tree when its selection changes: the first selected resource (null when
    /// none), the web the tree was opened on, whether more than one node is selected, the
    /// selected nodes and the id of the screen the tree belongs to.
    /// </summary>
    public class SiteChangedMessage
    {
        public SiteChangedMessage(Resource resource, Resource currentWeb, bool isMultipleSelected, List<ResourceNode> selectedResourceNodes, Guid viewModelId)
        {
            Resource = resource;
            CurrentWeb = currentWeb;
            IsMultipleSelected = isMultipleSelected;
            SelectedResourceNodes = selectedResourceNodes;
            ViewModelId = viewModelId;
        }

        public Resource Resource { get; }
        public Resource CurrentWeb { get; }
        public bool IsMultipleSelected { get; }
        public List<ResourceNode> SelectedResourceNodes { get; }
        public Guid ViewModelId { get; }
    }
}
