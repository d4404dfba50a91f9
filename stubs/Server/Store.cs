// Stand-in for the app's backend: the in-memory state behind the routes (customers, users, teams,
// scenarios, sessions, issued login codes, alerts, missions, trackings, uploads and the pushes sent to devices'
// registration tokens), seeded from seed.json.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Encodings.Web;
using System.Text.Json;

namespace Server
{
    public class Feature
    {
        public string FeatureName { get; set; }
        public int SortIndex { get; set; }
    }

    public class CustomerData
    {
        public long Id { get; set; }
        public string Name { get; set; }
        public string Plan { get; set; }
        public List<Feature> AppMenu { get; set; } = new List<Feature>();
        public List<Feature> AppTeamMenu { get; set; } = new List<Feature>();
        public List<Feature> WebFeatures { get; set; } = new List<Feature>();
        public Dictionary<string, string> Settings { get; set; } = new Dictionary<string, string>();
    }

    public class DeviceData
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string Os { get; set; }
        public string PushToken { get; set; }
        public double? AppVersion { get; set; }
        public DateTime Created { get; set; } = DateTime.UtcNow;
        /// <summary>When the device last registered (its push token and app version).</summary>
        public DateTime Updated { get; set; } = DateTime.UtcNow;
    }

    public class PositionData
    {
        public double Lat { get; set; }
        public double Lng { get; set; }
        public long Radius { get; set; }
    }

    public class SosContactData
    {
        public string Key { get; set; }
        public string Value { get; set; }
    }

    public class UserData
    {
        public long UserId { get; set; }
        public string Name { get; set; }
        public string Email { get; set; }
        public string Mobile { get; set; }
        public string Role { get; set; }
        public string ProfilePhoto { get; set; }
        public List<long> CustomerIds { get; set; } = new List<long>();
        public List<SosContactData> Sos { get; set; } = new List<SosContactData>();
        public List<DeviceData> Devices { get; set; } = new List<DeviceData>();
        public long ActiveTrackingId { get; set; } = -1;

        /// <summary>The app's administrator roles (Helpers/AppConfig.AdministratorRole and SuperAdministratorRole).</summary>
        public bool IsAdmin => string.Equals(Role, "administrator", StringComparison.OrdinalIgnoreCase)
                               || string.Equals(Role, "superadministrator", StringComparison.OrdinalIgnoreCase);
    }

    public class TeamData
    {
        public long TeamId { get; set; }
        public long CustomerId { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public List<long> UserIds { get; set; } = new List<long>();
    }

    public class TargetData
    {
        public bool Company { get; set; }
        public List<long> Teams { get; set; } = new List<long>();
        public List<long> Locations { get; set; } = new List<long>();
        public List<long> Users { get; set; } = new List<long>();
        public List<string> Devices { get; set; } = new List<string>();
        public string AdHocLocation { get; set; }
    }

    public class AttachmentData
    {
        public string Name { get; set; }
        public string Url { get; set; }
        public long Size { get; set; }
    }

    public class ScenarioAlertData
    {
        public string Title { get; set; }
        public string Body { get; set; }
        public bool Silent { get; set; }
        public string Reason { get; set; }
        public bool SimulationMode { get; set; }
        public long MissionId { get; set; }
        public TargetData Target { get; set; } = new TargetData();
    }

    public class ScenarioData
    {
        public long Id { get; set; }
        public long CustomerId { get; set; }
        public long UserId { get; set; }
        public long FolderId { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public int SortIndex { get; set; }
        public string AlertType { get; set; }
        public bool IncludePosition { get; set; }
        public DateTime Created { get; set; } = DateTime.UtcNow;
        public ScenarioAlertData AlertData { get; set; } = new ScenarioAlertData();
        public List<AttachmentData> Attachments { get; set; } = new List<AttachmentData>();
    }

    public class GeolocationData
    {
        public string Country { get; set; }
        public string Region { get; set; }
        public string City { get; set; }
        public string CityLatLng { get; set; }
    }

    public class SeedData
    {
        public List<CustomerData> Customers { get; set; } = new List<CustomerData>();
        public List<UserData> Users { get; set; } = new List<UserData>();
        public List<TeamData> Teams { get; set; } = new List<TeamData>();
        public List<ScenarioData> Scenarios { get; set; } = new List<ScenarioData>();
        public GeolocationData Geolocation { get; set; } = new GeolocationData();
    }

    public class Session
    {
        public string Token { get; set; }
        public long UserId { get; set; }
        public string DeviceId { get; set; }
    }

    public class IssuedCode
    {
        public string Msisdn { get; set; }
        public string Code { get; set; }
        public string DeviceId { get; set; }
        public DateTime Issued { get; set; }
    }

    /// <summary>One push (or SMS) to one device or number for one alert; its status moves with the callbacks.</summary>
    public class MessageData
    {
        public long MessageId { get; set; }
        public long UserId { get; set; }
        public string UserName { get; set; }
        public string ProfilePhoto { get; set; }
        public string DeviceId { get; set; }
        public string DeviceName { get; set; }
        public string DeviceOS { get; set; }
        public string Channel { get; set; }
        public string Status { get; set; }
        public DateTime SentTs { get; set; }
        public DateTime UpdateTs { get; set; }
        public PositionData Position { get; set; }
    }

    public class TimelineData
    {
        public long TimelineId { get; set; }
        public long AlertId { get; set; }
        public DateTime Created { get; set; }
        public string MessageType { get; set; }
        public long UserId { get; set; }
        public string UserName { get; set; }
        public string UserProfilePhoto { get; set; }
        public string Message { get; set; }
        public List<AttachmentData> Attachments { get; set; } = new List<AttachmentData>();
    }

    public class AlertRecord
    {
        public long AlertId { get; set; }
        public string AlertType { get; set; }
        public string Status { get; set; } = "active";
        public long CustomerId { get; set; }
        public long UserId { get; set; }
        public DateTime SentTs { get; set; }
        public string Title { get; set; }
        public string Message { get; set; }
        public string Reason { get; set; }
        public string Place { get; set; }
        public TargetData Target { get; set; } = new TargetData();
        public PositionData Position { get; set; }
        public bool Silent { get; set; }
        public bool SimulationMode { get; set; }
        public long MissionId { get; set; }
        public List<AttachmentData> Attachments { get; set; } = new List<AttachmentData>();
        public List<MessageData> Messages { get; set; } = new List<MessageData>();
        public List<TimelineData> Timeline { get; set; } = new List<TimelineData>();
    }

    public class MissionData
    {
        public long Id { get; set; }
        public long UserId { get; set; }
        public long CustomerId { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
        public string Status { get; set; } = "active";
        public DateTimeOffset Start { get; set; }
        public DateTimeOffset End { get; set; }
        public DateTimeOffset Remind { get; set; }
        public DateTime Created { get; set; }
        public DateTime? Updated { get; set; }
        public DateTime? Finished { get; set; }
        public long StartedBy { get; set; }
        public long FinishedBy { get; set; }
        public long AlarmId { get; set; }
        public bool AlarmFired { get; set; }
        public DateTime? AlarmStarted { get; set; }
    }

    public class TrackData
    {
        public long Id { get; set; }
        public double Lat { get; set; }
        public double Lng { get; set; }
        public long Radius { get; set; }
        public DateTimeOffset LocTime { get; set; }
        public DateTime Updated { get; set; }
    }

    public class TrackingData
    {
        public long TrackingId { get; set; }
        public long UserId { get; set; }
        public long CustomerId { get; set; }
        public string DeviceId { get; set; }
        public List<long> SubscriberIds { get; set; } = new List<long>();
        public bool Active { get; set; } = true;
        public DateTime Created { get; set; }
        public long TrackingAlertId { get; set; }
        public long SubscriberAlertId { get; set; }
        public List<TrackData> Tracks { get; set; } = new List<TrackData>();
    }

    public class UploadSlot
    {
        public string Key { get; set; }
        public long UserId { get; set; }
        public bool ProfilePhoto { get; set; }
        public byte[] Content { get; set; }
    }

    /// <summary>A push the backend hands to FCM for one device's registration token (the flat data keys the app reads).</summary>
    public class PushData
    {
        public string DeviceId { get; set; }
        public string Token { get; set; }
        public string MessageId { get; set; }
        public long AlertId { get; set; }
        public string AlertType { get; set; }
        public string EventType { get; set; }
        public string Title { get; set; }
        public string Message { get; set; }
        public string CallbackUrl { get; set; }
        public long UserId { get; set; }
        public string UserName { get; set; }
        public long AuthorId { get; set; }
        public string AuthorName { get; set; }
        public string Silent { get; set; }
        public long CustomerId { get; set; }
    }

    public class Store
    {
        public static readonly JsonSerializerOptions Json = new JsonSerializerOptions(JsonSerializerDefaults.Web) { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

        public readonly object Gate = new object();
        public readonly List<CustomerData> Customers;
        public readonly List<UserData> Users;
        public readonly List<TeamData> Teams;
        public readonly List<ScenarioData> Scenarios;
        public readonly GeolocationData Geolocation;
        public readonly Dictionary<string, Session> Sessions = new Dictionary<string, Session>();
        public readonly Dictionary<string, IssuedCode> Codes = new Dictionary<string, IssuedCode>();
        public readonly List<IssuedCode> Outbox = new List<IssuedCode>();
        public readonly List<AlertRecord> Alerts = new List<AlertRecord>();
        public readonly List<MissionData> Missions = new List<MissionData>();
        public readonly List<TrackingData> Trackings = new List<TrackingData>();
        public readonly Dictionary<string, UploadSlot> Uploads = new Dictionary<string, UploadSlot>();
        public readonly List<PushData> Pushes = new List<PushData>();
        /// <summary>Raised (under Gate) for each push queued, as it goes to FCM.</summary>
        public event Action<PushData> Pushed;
        public readonly List<string> Calls = new List<string>();
        private long _nextId = 1000;
        private readonly Random _random = new Random();

        public Store(string seedPath)
        {
            var seed = JsonSerializer.Deserialize<SeedData>(File.ReadAllText(seedPath), Json);
            Customers = seed.Customers;
            Users = seed.Users;
            Teams = seed.Teams;
            Scenarios = seed.Scenarios;
            Geolocation = seed.Geolocation ?? new GeolocationData();
        }

        public long NextId() => ++_nextId;

        public string NewCode() => _random.Next(0, 1000000).ToString("D6");

        /// <summary>The last login code sent to this number (the SMS outbox), or null.</summary>
        public IssuedCode LastCode(string msisdn)
        {
            lock (Gate)
            {
                var number = NormalizeMsisdn(msisdn);
                return Outbox.LastOrDefault(c => c.Msisdn == number);
            }
        }

        public static string NormalizeMsisdn(string msisdn)
        {
            if (msisdn == null)
            {
                return null;
            }
            var digits = new string(msisdn.Where(c => char.IsDigit(c) || c == '+').ToArray());
            return digits.StartsWith("00") ? "+" + digits.Substring(2) : digits;
        }

        public UserData User(long id) => Users.FirstOrDefault(u => u.UserId == id);

        public CustomerData Customer(long id) => Customers.FirstOrDefault(c => c.Id == id);

        public IEnumerable<UserData> CustomerUsers(long customerId) => Users.Where(u => u.CustomerIds.Contains(customerId));

        /// <summary>The customer's administrators but one (the sender).</summary>
        public List<UserData> Admins(long customerId, long exceptUserId) =>
            CustomerUsers(customerId).Where(u => u.IsAdmin && u.UserId != exceptUserId).ToList();

        /// <summary>The customer's users that an alert target names (whole company, teams, users, devices).</summary>
        public List<UserData> ResolveTarget(long customerId, TargetData target)
        {
            var members = CustomerUsers(customerId).ToList();
            if (target == null)
            {
                return new List<UserData>();
            }
            if (target.Company)
            {
                return members;
            }
            var ids = new HashSet<long>(target.Users ?? new List<long>());
            foreach (var team in Teams.Where(t => t.CustomerId == customerId && (target.Teams ?? new List<long>()).Contains(t.TeamId)))
            {
                ids.UnionWith(team.UserIds);
            }
            foreach (var deviceId in target.Devices ?? new List<string>())
            {
                var owner = members.FirstOrDefault(u => u.Devices.Any(d => d.Id == deviceId));
                if (owner != null)
                {
                    ids.Add(owner.UserId);
                }
            }
            return members.Where(u => ids.Contains(u.UserId)).ToList();
        }

        /// <summary>A push message to one device of a user, sent at the given time.</summary>
        public MessageData NewPushMessage(UserData user, DeviceData device, DateTime sent) => new MessageData
        {
            MessageId = NextId(),
            UserId = user.UserId,
            UserName = user.Name,
            ProfilePhoto = user.ProfilePhoto,
            DeviceId = device.Id,
            DeviceName = device.Name,
            DeviceOS = device.Os,
            Channel = "push",
            Status = "sent",
            SentTs = sent,
            UpdateTs = sent
        };

        /// <summary>
        /// Stores a new alert and one message per device of each recipient (only the named devices
        /// when the target lists devices), and queues the push each device would get.
        /// </summary>
        public AlertRecord AddAlert(AlertRecord alert, List<UserData> recipients, string callbackUrl)
        {
            alert.AlertId = NextId();
            alert.SentTs = DateTime.UtcNow;
            var author = User(alert.UserId);
            var namedDevices = alert.Target?.Devices ?? new List<string>();
            foreach (var user in recipients)
            {
                foreach (var device in user.Devices.Where(d => namedDevices.Count == 0 || namedDevices.Contains(d.Id)))
                {
                    var message = NewPushMessage(user, device, alert.SentTs);
                    alert.Messages.Add(message);
                    Push(device, AlertPush(alert, user, author, "start", alert.Message, message.MessageId.ToString(), callbackUrl));
                }
            }
            Alerts.Add(alert);
            return alert;
        }

        /// <summary>A comment or update ("comment", "update") by its author, pushed to each device that the alert reached.</summary>
        public void PushToRecipients(AlertRecord alert, UserData author, string eventType, string text)
        {
            foreach (var sent in alert.Messages.Where(m => m.Channel == "push").GroupBy(m => m.DeviceId).Select(g => g.First()).ToList())
            {
                var user = User(sent.UserId);
                var device = user?.Devices.FirstOrDefault(d => d.Id == sent.DeviceId);
                if (device != null)
                {
                    Push(device, AlertPush(alert, user, author, eventType, text, NextId().ToString(), null));
                }
            }
        }

        /// <summary>The push about an alert that one user's device gets (the callback URL is where receipts go).</summary>
        public static PushData AlertPush(AlertRecord alert, UserData user, UserData author, string eventType, string text, string messageId, string callbackUrl) => new PushData
        {
            MessageId = messageId,
            AlertId = alert.AlertId,
            AlertType = alert.AlertType,
            EventType = eventType,
            Title = alert.Title,
            Message = text,
            CallbackUrl = callbackUrl,
            UserId = user.UserId,
            UserName = user.Name,
            AuthorId = author?.UserId ?? alert.UserId,
            AuthorName = author?.Name,
            Silent = alert.Silent ? "true" : "false",
            CustomerId = alert.CustomerId
        };

        /// <summary>Queues a push to the device's registration token and hands it to FCM (Pushed).</summary>
        public void Push(DeviceData device, PushData push)
        {
            push.DeviceId = device.Id;
            push.Token = device.PushToken;
            Pushes.Add(push);
            Pushed?.Invoke(push);
        }
    }
}
