/*
 * Event payload published through the event aggregator; it carries a list of selected resources
 * and stores the given parent id as ViewModelId from MessageBase.
 */
using Cyrenex.SPMigrator.Helper.Common;
using Cyrenex.SPMigrator.SKModels;
using System;
using System.Collections.Generic;

namespace Cyrenex.SPMigrator.WPF.App.SecurityManager
{
    public class SiteObjectSelectedMessage : MessageBase
    {
        public List<Resource> Resources { get; set; }
        public SiteObjectSelectedMessage(List<Resource> resources, Guid parentId)
        {
            ViewModelId = parentId;
            Resources = resources;
        }
    }
}
