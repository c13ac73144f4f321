/*
 * Saves three notifications to a fresh temporary folder, marks one read through
 * UpdateNotification, then counts the unread ones through a second manager on the same folder. The
 * expected count of 2 must therefore come from what was stored, not from the first manager's
 * memory.
 */
using Cyrenex.SPMigrator.Services.NotificationManager;
using Cyrenex.SPMigrator.SKModels.Notifications;
using System;
using System.IO;
using System.Threading.Tasks;
using Xunit;

namespace Cyrenex.SPMigrator.Tests.Start
{
    public class NotificationHistoryManagerTests
    {
        [Fact]
        public async Task UnreadCountLeavesOutNotificationsMarkedReadAndSurvivesARestart()
        {
            // A new GUID folder per run keeps earlier runs' notifications out of the count, and
            // the finally block removes it even when an assertion fails.
            var store = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            try
            {
                var manager = new NotificationHistoryManager(store);
                Assert.Equal(0, await manager.GetUnReadNotificationsCount());

                var seen = new Notification();
                await manager.SaveNotificationAsync(seen);
                await manager.SaveNotificationAsync(new Notification());
                await manager.SaveNotificationAsync(new Notification());
                seen.IsRead = true;
                await manager.UpdateNotification(seen);

                Assert.Equal(2, await new NotificationHistoryManager(store).GetUnReadNotificationsCount());
            }
            finally
            {
                if (Directory.Exists(store))
                    Directory.Delete(store, true);
            }
        }
    }
}
