/*
 * A data-only message that bundles a target view-model Guid with an audit filter, a list of
 * security-manager resources and a governance configuration package; every member is a settable
 * auto-property.
 */
using System;
using System.Collections.Generic;
using Cyrenex.SPMigrator.SKModels.Governance;

namespace Cyrenex.SPMigrator.WPF.App.Governance.Models.Messages
{
    public class RefreshGraphItemMessage
    {
        public Guid ViewModelId
        {
            get;set;
        }

        public AuditFilter AuditFilter
        {
            get;set;
        }

        public List<SKModels.SecurityManager.SMResource> SMResources
        {
            get;set;
        }

        public global::Cyrenex.SPMigrator.Helper.ConfigPackage.GovernanceConfigPackage GovernanceConfig
        {
            get; set;
        }
    }
}
