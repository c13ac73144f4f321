/*
 * A plain record of one recent activity entry: user or group name, email, action, object id, a UI
 * tag, and its time held twice.
 */
using Cyrenex.SPMigrator.SKModels.Governance;
using System;

namespace Cyrenex.SPMigrator.WPF.App.Governance.Models
{
    public class RecentActivity
    {
        public string UITag
        {
            get; set;
        }
        public string UserGroupName
        {
            get; set;
        }
        public string Action
        {
            get; set;
        }
        public string ObjectId
        {
            get; set;
        }
        public string ActivityTime
        {
            get; set;
        }
        public string UserEmail
        {
            get; set;
        }
        /// <summary>
        /// The time is held both as the ActivityTime string and as this DateTime, which is
        /// non-nullable and defaults to DateTime.MinValue when unset.
        /// </summary>
        public DateTime ActivityAt
        {
            get; set;
        }

    }
}
