/*
 * Saves, updates and counts the notification history, which lives as one JSON array in a file.
 * Every change goes through ChangeHistory, which reads the whole list, applies the change and
 * writes the whole list back, all while holding _storeLock. The unread count reads under the same
 * lock, so it never sees a file mid-write. Notifications are matched by Id, and an empty Id is
 * replaced by a new one before the notification is stored.
 */
using Cyrenex.SPMigrator.SKModels.Notifications;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Cyrenex.SPMigrator.Services.NotificationManager
{
    /// <summary>
    /// Keeps the notification history as a JSON file in the program's local store
    /// (AppData\Cyrenex, beside FileSystemColumnMapping.json). A missing file is an empty history.
    /// </summary>
    public class NotificationHistoryManager : INotificationHistoryManager
    {
        private const string HistoryFileName = "NotificationHistory.json";

        private readonly string _historyFilePath;

        // One read-modify-write at a time: toasts close and new ones arrive on several threads.
        private readonly SemaphoreSlim _storeLock = new SemaphoreSlim(1, 1);

        public NotificationHistoryManager()
            : this(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Cyrenex"))
        {
        }

        public NotificationHistoryManager(string storeFolderPath)
        {
            _historyFilePath = Path.Combine(storeFolderPath, HistoryFileName);
        }

        public async Task SaveNotificationAsync(Notification notification)
        {
            // A notification without an Id gets one here, so a later UpdateNotification can find
            // it by that Id.
            if (notification.Id == Guid.Empty)
                notification.Id = Guid.NewGuid();

            await ChangeHistory(history => history.Add(notification));
        }

        public async Task UpdateNotification(Notification notification)
        {
            if (notification.Id == Guid.Empty)
            {
                // Saved through SaveNotificationAsync rather than inside ChangeHistory, because
                // the semaphore is not reentrant and taking it twice would wait forever.
                await SaveNotificationAsync(notification);
                return;
            }

            await ChangeHistory(history =>
            {
                // Only the first entry with this Id is replaced; if none matches, the notification
                // is appended.
                var index = history.FindIndex(n => n.Id == notification.Id);
                if (index >= 0)
                    history[index] = notification;
                else
                    history.Add(notification);
            });
        }

        public async Task<int> GetUnReadNotificationsCount()
        {
            await _storeLock.WaitAsync();
            try
            {
                return ReadHistory().Count(n => !n.IsRead);
            }
            finally
            {
                _storeLock.Release();
            }
        }

        private async Task ChangeHistory(Action<List<Notification>> change)
        {
            await _storeLock.WaitAsync();
            try
            {
                var history = ReadHistory();
                change(history);
                // Creates the store folder on the first write; it does nothing when the folder
                // already exists.
                Directory.CreateDirectory(Path.GetDirectoryName(_historyFilePath));
                File.WriteAllText(_historyFilePath, JsonConvert.SerializeObject(history));
            }
            finally
            {
                _storeLock.Release();
            }
        }

        private List<Notification> ReadHistory()
        {
            if (!File.Exists(_historyFilePath))
                return new List<Notification>();

            return JsonConvert.DeserializeObject<List<Notification>>(File.ReadAllText(_historyFilePath)) ?? new List<Notification>();
        }
    }
}
