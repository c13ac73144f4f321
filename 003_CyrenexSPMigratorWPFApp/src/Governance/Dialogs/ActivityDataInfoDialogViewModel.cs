/*
 * Turns one audit row into name/value pairs for the dialog. FetchItemDetails reads every property
 * the row's type descriptor reports, renders each value through Format and drops the empty ones.
 * That reading runs on a worker thread through Task.Run, while Activity, ItemDetails and the busy
 * and has-items flags are set around it.
 */
using Cyrenex.SPMigrator.Helper.ConfigPackage;
using Cyrenex.SPMigrator.SKModels.Governance;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.WPF.App.Dialogs;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;

namespace Cyrenex.SPMigrator.WPF.App.Governance.Dialogs
{
    /// <summary>
    /// Shows one audit row of an activity grid (opened from AuditReportGridControlViewModel): the
    /// activity and every detail the row holds, as name/value pairs.
    /// </summary>
    public class ActivityDataInfoDialogViewModel : DialogBase
    {
        private AuditReportView activity;
        private List<KeyValuePair<string, string>> itemDetails = new List<KeyValuePair<string, string>>();

        public ActivityDataInfoDialogViewModel(GovernanceConfigPackage governanceConfig, Guid parentId)
        {
            GovernanceConfig = governanceConfig;
            ParentViewModelId = parentId;
            PopupTitle = "Activity details";
        }

        public AuditReportView Activity { get => activity; set { activity = value; NotifyOfPropertyChange(() => Activity); } }

        /// <summary>The row's non-empty values by column name, e.g. ("Operation", "FileModified").</summary>
        public List<KeyValuePair<string, string>> ItemDetails { get => itemDetails; set { itemDetails = value; NotifyOfPropertyChange(() => ItemDetails); } }

        /// <summary>Takes the row and lists its values; a null row leaves the dialog empty.</summary>
        public async Task FetchItemDetails(AuditReportView auditReportView)
        {
            try
            {
                IsBusy = true;
                Activity = auditReportView;
                // Keys are property display names, so a DisplayName attribute replaces the
                // property name; a value Format turns into null or an empty string is left out.
                ItemDetails = auditReportView == null ? new List<KeyValuePair<string, string>>() : await Task.Run(() =>
                    TypeDescriptor.GetProperties(auditReportView).Cast<PropertyDescriptor>()
                        .Select(p => new KeyValuePair<string, string>(p.DisplayName, Format(p.GetValue(auditReportView))))
                        .Where(p => !string.IsNullOrEmpty(p.Value)).ToList());
                // False when the row was null or every value came out empty.
                HasItems = ItemDetails.Count > 0;
            }
            finally
            {
                // Runs even if reading a property throws; the exception still reaches the awaiting
                // caller.
                IsBusy = false;
            }
        }

        /// <summary>
        /// Booleans become Yes/No, XML nodes their inner markup, enums their description, anything
        /// else its ToString text; null stays null so the pair is dropped.
        /// </summary>
        private static string Format(object value)
        {
            switch (value)
            {
                case null: return null;
                case bool b: return b ? "Yes" : "No";
                case System.Xml.XmlNode node: return node.InnerXml;
                case Enum e: return e.GetEnumDescription();
                default: return value.ToString();
            }
        }
    }
}
