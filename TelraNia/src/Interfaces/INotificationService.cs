/*
 * Covers push registration and permission checks, mission reminders scheduled and deleted by
 * mission id, and local notifications for alerts, info messages and button presses that have no
 * action. Reminders need the customer id and title when added but only the mission id when
 * deleted.
 */
using System;
using System.Threading.Tasks;
using Acr.UserDialogs;
using TelraNia.Models;

namespace TelraNia.Interfaces
{
    public interface INotificationService
    {
        Task<bool> RegisterNotifications();
        Task<bool> HasRegisteredForNotifications();
        Task<bool> HasAllowedNotifications();
        Task<bool> AddMissionReminder(DateTime reminder, long missionId, long customerId, string missionTitle);
        void DeleteMissionReminder(long missionId);
        void ShowLocalNotification(AlertDto alert, object originalMessageData);
        Task ShowInfoNotification(string title, string message, int removeAfterSeconds = 0);
        /// <summary>
        /// When callers omit the optional arguments, removeAfterSeconds is 0 and buttonId is an
        /// empty string.
        /// </summary>
        Task ShowFlicNoActionInfoNotification(string title, string message, int removeAfterSeconds = 0, string buttonId = "");
        Task CheckNotificationPolicyPermission(IUserDialogs userDialogs);
        bool CheckNotificationPolicyPermission();
        void ResetDeviceVolume();
    }
}
