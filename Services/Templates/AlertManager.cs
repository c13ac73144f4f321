/*
 * Stores alert rules as one indented JSON array in a file under a given folder, by default a
 * Cyrenex folder in the user's application data. Each operation reads the whole file, changes the
 * list in memory and writes the whole list back. All of this happens under one static lock shared
 * by every instance, so managers in the same process cannot interleave a read and a write.
 */
using Cyrenex.SPMigrator.SKModels;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;

namespace Cyrenex.SPMigrator.Services.Templates
{
    /// <summary>
    /// Keeps the migration alert rules as a JSON file in the program's local store
    /// (AppData\Cyrenex\Alerts.json). A rule is known by its ID; a missing file holds no rules.
    /// </summary>
    public class AlertManager : IAlertManager
    {
        private const string AlertsFileName = "Alerts.json";

        /// <summary>
        /// The lock is static, so separate instances pointed at the same file still serialize their
        /// read-change-write cycles.
        /// </summary>
        private static readonly object storeLock = new object();
        private readonly string alertsFilePath;

        public AlertManager()
            : this(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Cyrenex"))
        {
        }

        public AlertManager(string storeFolderPath)
        {
            alertsFilePath = Path.Combine(storeFolderPath, AlertsFileName);
        }

        public List<Alert> GetAllAlerts()
        {
            lock (storeLock)
                return Read();
        }

        public void SaveAlert(Alert alert)
        {
            // ID is the key for replacing and deleting, so an alert without one is refused before
            // the file is touched.
            if (string.IsNullOrEmpty(alert?.ID))
                throw new ArgumentException("An alert is saved with its ID.", nameof(alert));

            lock (storeLock)
            {
                var alerts = Read();
                // An existing ID is replaced in place and keeps its position in the file; a new ID
                // is appended at the end.
                int index = alerts.FindIndex(a => a.ID == alert.ID);
                if (index >= 0)
                    alerts[index] = alert;
                else
                    alerts.Add(alert);
                Write(alerts);
            }
        }

        public Alert DeleteAlert(Alert alert)
        {
            // A null alert changes nothing and returns null.
            if (alert == null)
                return null;

            lock (storeLock)
            {
                var alerts = Read();
                // The file is rewritten only when something was removed. The argument is returned
                // either way, even when no stored rule had its ID.
                if (alerts.RemoveAll(a => a.ID == alert.ID) > 0)
                    Write(alerts);
            }
            return alert;
        }

        public void ChangeAlertStatus(Alert alert)
        {
            lock (storeLock)
            {
                var alerts = Read();
                // Only IsActive is copied onto the stored rule, so other changes in the argument
                // are not saved. An unknown ID changes nothing.
                var stored = alerts.Find(a => a.ID == alert.ID);
                if (stored == null)
                    return;
                stored.IsActive = alert.IsActive;
                Write(alerts);
            }
        }

        private List<Alert> Read()
        {
            if (!File.Exists(alertsFilePath))
                return new List<Alert>();
            // A file holding JSON null reads as an empty list, while malformed JSON makes Json.NET
            // throw.
            return JsonConvert.DeserializeObject<List<Alert>>(File.ReadAllText(alertsFilePath)) ?? new List<Alert>();
        }

        private void Write(List<Alert> alerts)
        {
            // The store folder is created on the first write; CreateDirectory does nothing when it
            // already exists.
            Directory.CreateDirectory(Path.GetDirectoryName(alertsFilePath));
            File.WriteAllText(alertsFilePath, JsonConvert.SerializeObject(alerts, Formatting.Indented));
        }
    }
}
