/*
 * Sends one alert mail for each saved rule that is active and whose Status and MigrationTypes
 * match the ended run's report. The rules are read afresh from IAlertManager on each call, and the
 * MigrationAlert template is filled in once and shared by all of them.
 */
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.SKModels.Migration;
using System.Linq;

namespace Cyrenex.SPMigrator.Services.Templates
{
    /// <summary>
    /// Mails the run's summary, when a migration ends, to every active alert rule that watches the
    /// run's migration type and the outcome it ended in.
    /// </summary>
    public class MigrationAlertSender
    {
        private readonly IAlertManager alertManager;

        public MigrationAlertSender(IAlertManager alertManager)
        {
            this.alertManager = alertManager;
        }

        /// <summary>Sends the alerts the ended run matches; returns how many mails went out.</summary>
        public int SendAlerts(MigrationReport report)
        {
            // A rule whose MigrationTypes is null never matches, rather than matching every
            // module.
            var rules = alertManager.GetAllAlerts()
                .Where(a => a.IsActive && a.Status == report.Status && a.MigrationTypes != null && a.MigrationTypes.Contains(report.Module))
                .ToList();
            // When no rule matches, no EmailHelper is created and the template is not read.
            if (rules.Count == 0)
                return 0;

            int sent = 0;
            using (var helper = new EmailHelper())
            {
                var license = MigratorClientContext.Current.LicenseInfo;
                // Completed gives a green colour and any other conclusion gives red; with no
                // LicenseInfo, both license fields get the not-activated text.
                var body = helper.GetEmailTemplate(EmailTemplateFor.MigrationAlert)
                    .Replace("{Module}", report.Module.ToString())
                    .Replace("{Status}", $"{report.Status} ({report.Success} succeeded, {report.Warning} warnings, {report.Error} errors; {report.StartTime:g} - {report.EndTime:g})")
                    .Replace("{Source}", $"{report.SourceName} {report.SourceUrl}")
                    .Replace("{Destination}", $"{report.DestinationName} {report.DestinationUrl}")
                    .Replace("{Header}", "MIGRATION ALERT")
                    .Replace("{TemplateColor}", report.Status == MigrationConclusion.Completed ? "#2d842d" : "#c0392b")
                    .Replace("{Version}", SKConstant.CurrentVersion.ToString())
                    .Replace("{ActivationKey}", license?.LicenseKey ?? "User not yet activated the license")
                    .Replace("{LicenseType}", license == null ? "User not yet activated the license" : license.IsTrial ? "Trial" : "Purchased");
                // A send that returns false only leaves the count unchanged: three matching rules
                // with one failed mail return 2.
                foreach (var rule in rules)
                    if (helper.SendEmail($"Migration alert: {report.Module} {report.Status}", body, SKConstant.cyrenexMigratorAlias, rule.ToAddress, rule.CCAddress))
                        sent++;
            }
            return sent;
        }
    }
}
