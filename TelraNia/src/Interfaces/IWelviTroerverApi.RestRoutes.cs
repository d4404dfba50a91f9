/*
 * Declares the backend's REST routes for Refit, which generates the client. Each method binds an
 * HTTP verb and path and returns the raw HttpResponseMessage. Every route except Ping, RequestCode
 * and VerifyCode also takes deviceId, accessToken and customerId arguments, which Refit sends as
 * headers of those names. Path placeholders such as {id} are filled from the parameter of the same
 * name. Objects marked [Query] are flattened into the query string, and objects marked [Body] are
 * serialized as the request body.
 */
using System.Net.Http;
using System.Threading.Tasks;
using Refit;
using TelraNia.Models.Requests;
using TelraNia.Models;

namespace TelraNia.Interfaces
{
    /// <summary>
    /// These headers are applied to every method below, so GET and DELETE calls also send
    /// Content-Type, and a change to the version value affects every route at once.
    /// </summary>
    [Headers("Content-Type: application/json", "X-Version: 2.1")]
    public interface IWelviTroerverApi
    {
        /// <summary>
        /// Sends no arguments and no auth headers, only the interface-level headers.
        /// </summary>
        [Get("/")]
        Task<HttpResponseMessage> Ping();
        /// <summary>
        /// Registration and verification carry only a body; neither sends deviceId, accessToken or
        /// customerId headers.
        /// </summary>
        [Post("/api/devices/register")]
        Task<HttpResponseMessage> RequestCode([Body] RequestCodeRequest request);
        [Post("/api/devices/verify")]
        Task<HttpResponseMessage> VerifyCode([Body] VerifyPinCodeBody request);
        /// <summary>
        /// Refit turns the public properties of the [Query] object into query parameters. For
        /// example, a property named Page holding 2 is sent as Page=2 unless an alias attribute
        /// renames it.
        /// </summary>
        [Get("/api/alerts/mine")]
        Task<HttpResponseMessage> GetMyAlerts([Query] GetAlertsRequest request, [Header("deviceId")] string deviceId, [Header("accessToken")] string token, [Header("customerId")] long customerId);
        [Get("/api/alerts/all")]
        Task<HttpResponseMessage> GetAllAlerts([Query] GetAlertsRequest request, [Header("deviceId")] string deviceId, [Header("accessToken")] string token, [Header("customerId")] long customerId);
        /// <summary>
        /// {id} is bound by name to the long id parameter. Renaming either the parameter or the
        /// placeholder alone leaves the placeholder unmatched, and Refit rejects the interface when
        /// it builds the client.
        /// </summary>
        [Get("/api/alerts/{id}")]
        Task<HttpResponseMessage> GetAlert(long id, [Header("deviceId")] string deviceId, [Header("accessToken")] string token, [Header("customerId")] long customerId);
        /// <summary>
        /// Reading and adding comments share one path: GET with paging in the query reads them, and
        /// POST with a body adds one.
        /// </summary>
        [Get("/api/alerts/{alertId}/comments")]
        Task<HttpResponseMessage> GetComments(long alertId, [Query] PagedRequest request, [Header("deviceId")] string deviceId, [Header("accessToken")] string token, [Header("customerId")] long customerId);
        [Post("/api/alerts/{alertId}/comments")]
        Task<HttpResponseMessage> AddComment(long alertId, [Body] CommentRequest request, [Header("deviceId")] string deviceId, [Header("accessToken")] string token, [Header("customerId")] long customerId);
        /// <summary>
        /// This route sits outside the /api prefix and sends its request as a POST body instead of
        /// query parameters.
        /// </summary>
        [Post("/device/getAlertMessages")]
        Task<HttpResponseMessage> GetAlertMessages([Body] GetTimelineRequest request, [Header("deviceId")] string deviceId, [Header("accessToken")] string token, [Header("customerId")] long customerId);

        /// <summary>
        /// Both alertId and extension are path segments, and Refit URL-encodes each of them before
        /// building the address.
        /// </summary>
        [Get("/api/alerts/{alertId}/comments/attachmentUploadUrl/{extension}")]
        Task<HttpResponseMessage> GetAlertAttachmentUploadlink(long alertId, string extension, [Header("deviceId")] string deviceId, [Header("accessToken")] string token, [Header("customerId")] long customerId);

        [Post("/api/alerts/sos")]
        Task<HttpResponseMessage> SendSos([Body] SosRequest request, [Header("deviceId")] string deviceId, [Header("accessToken")] string token, [Header("customerId")] long customerId);
        /// <summary>
        /// An alert update is posted under the alert's comments path, not to the alert itself.
        /// </summary>
        [Post("/api/alerts/{alertId}/comments/update")]
        Task<HttpResponseMessage> SendAlertUpdate(long alertId, [Body] AlertUpdateRequest request, [Header("deviceId")] string deviceId, [Header("accessToken")] string token, [Header("customerId")] long customerId);
        [Delete("/api/alerts/{id}")]
        Task<HttpResponseMessage> DeleteAlert(long id, [Header("deviceId")] string deviceId, [Header("accessToken")] string token, [Header("customerId")] long customerId);

        /// <summary>
        /// SendAlert and SendAlarm send the same SendAlertRequest shape. Only the final path
        /// segment, alert or alarm, differs.
        /// </summary>
        [Post("/api/alerts/alert")]
        Task<HttpResponseMessage> SendAlert([Body] SendAlertRequest request, [Header("deviceId")] string deviceId, [Header("accessToken")] string token, [Header("customerId")] long customerId);
        [Post("/api/alerts/alarm")]
        Task<HttpResponseMessage> SendAlarm([Body] SendAlertRequest request, [Header("deviceId")] string deviceId, [Header("accessToken")] string token, [Header("customerId")] long customerId);
        /// <summary>
        /// Despite its Get name, this is a POST, so the target criteria travel in the body.
        /// </summary>
        [Post("/api/alerts/target")]
        Task<HttpResponseMessage> GetSubscribersByTarget([Body] GetSubscribersByTargetRequest request, [Header("deviceId")] string deviceId, [Header("accessToken")] string token, [Header("customerId")] long customerId);
        /// <summary>
        /// My teams and all company teams take the same TeamsRequest query and differ only by path.
        /// </summary>
        [Get("/api/teams/mine")]
        Task<HttpResponseMessage> GetMyTeams([Query] TeamsRequest request, [Header("deviceId")] string deviceId, [Header("accessToken")] string token, [Header("customerId")] long customerId);
        [Get("/api/teams")]
        Task<HttpResponseMessage> GetAllCompanyTeams([Query] TeamsRequest request, [Header("deviceId")] string deviceId, [Header("accessToken")] string token, [Header("customerId")] long customerId);
        [Get("/api/teams/{id}")]
        Task<HttpResponseMessage> GetTeam(long id, [Header("deviceId")] string deviceId, [Header("accessToken")] string token, [Header("customerId")] long customerId);
        [Get("/api/me")]
        Task<HttpResponseMessage> GetMe([Header("deviceId")] string deviceId, [Header("accessToken")] string token, [Header("customerId")] long customerId);
        /// <summary>
        /// This is a PUT to the device collection with no id in the path. Besides the body, the
        /// device is named only by the deviceId header.
        /// </summary>
        [Put("/api/devices")]
        Task<HttpResponseMessage> UpdateDeviceToken([Body] UpdateDeviceTokenRequest request, [Header("deviceId")] string deviceId, [Header("accessToken")] string token, [Header("customerId")] long customerId);
        /// <summary>
        /// IApiManager exposes this route under the name UpdateSosList.
        /// </summary>
        [Put("/api/sosContacts")]
        Task<HttpResponseMessage> UpdateSosContactsList([Body] UpdateSosListRequest request, [Header("deviceId")] string deviceId, [Header("accessToken")] string token, [Header("customerId")] long customerId);
        [Get("/api/customer/memberCount")]
        Task<HttpResponseMessage> GetCustomerMemberCount([Header("deviceId")] string deviceId, [Header("accessToken")] string token, [Header("customerId")] long customerId);
        [Get("/api/teams/unique-member-count")]
        Task<HttpResponseMessage> GetUniqueMemberCount([Query] TeamListRequest request, [Header("deviceId")] string deviceId, [Header("accessToken")] string token, [Header("customerId")] long customerId);
        [Get("/api/features/app")]
        Task<HttpResponseMessage> GetCustomerAppFeatures([Header("deviceId")] string deviceId, [Header("accessToken")] string token, [Header("customerId")] long customerId);
        [Get("/api/features/web")]
        Task<HttpResponseMessage> GetCustomerWebFeatures([Header("deviceId")] string deviceId, [Header("accessToken")] string token, [Header("customerId")] long customerId);
        [Get("/api/customerSettings")]
        Task<HttpResponseMessage> GetCustomerSettings([Header("deviceId")] string deviceId, [Header("accessToken")] string token, [Header("customerId")] long customerId);
        /// <summary>
        /// The string id fills the path and names the device to delete. It is separate from the
        /// deviceId header.
        /// </summary>
        [Delete("/api/devices/{id}")]
        Task<HttpResponseMessage> DeleteDevice(string id, [Header("deviceId")] string deviceId, [Header("accessToken")] string token, [Header("customerId")] long customerId);
        [Get("/api/users/by-ids")]
        Task<HttpResponseMessage> GetUsersById([Query] GetUsersRequest request, [Header("deviceId")] string deviceId, [Header("accessToken")] string token, [Header("customerId")] long customerId);
        [Get("/api/users")]
        Task<HttpResponseMessage> GetCompanyUsers([Query] PagedRequest paging, [Header("deviceId")] string deviceId, [Header("accessToken")] string token, [Header("customerId")] long customerId);
        [Get("/api/me/profilePhotoUploadLink")]
        Task<HttpResponseMessage> GetProfilePhotoUploadLink([Header("deviceId")] string deviceId, [Header("accessToken")] string token, [Header("customerId")] long customerId);
        [Post("/api/teams/conference")]
        Task<HttpResponseMessage> MakeTeamCall([Body] CallConferenceRequest request, [Header("deviceId")] string deviceId, [Header("accessToken")] string token, [Header("customerId")] long customerId);

        /// <summary>
        /// Creates a positioning from the body. The routes that follow read its per-user stats,
        /// per-device stats and devices by positioningId, and page through your own positionings.
        /// </summary>
        [Post("/api/positionings")]
        Task<HttpResponseMessage> SendPositioning([Body] SendPositioningRequest request, [Header("deviceId")] string deviceId, [Header("accessToken")] string token, [Header("customerId")] long customerId);
        [Get("/api/positionings/{positioningId}/stats/users")]
        Task<HttpResponseMessage> GetUserPositioningStats(long positioningId, [Header("deviceId")] string deviceId, [Header("accessToken")] string token, [Header("customerId")] long customerId);
        [Get("/api/positionings/{positioningId}/stats/devices")]
        Task<HttpResponseMessage> GetDevicePositioningStats(long positioningId, [Header("deviceId")] string deviceId, [Header("accessToken")] string token, [Header("customerId")] long customerId);
        /// <summary>
        /// Combines a path id with a query object: positioningId fills the path, and the request's
        /// properties become query parameters.
        /// </summary>
        [Get("/api/positionings/{positioningId}/devices")]
        Task<HttpResponseMessage> GetPositioningDevices(long positioningId, [Query] GetPositioningDeviceRequest request, [Header("deviceId")] string deviceId, [Header("accessToken")] string token, [Header("customerId")] long customerId);
        [Get("/api/positionings/mine")]
        Task<HttpResponseMessage> GetUserPositionings([Query] PagedRequest request, [Header("deviceId")] string deviceId, [Header("accessToken")] string token, [Header("customerId")] long customerId);
        /// <summary>
        /// The missions group lists active missions, creates them, finishes them, updates them and
        /// reads mission alarm subscribers from a separate top-level path.
        /// </summary>
        [Get("/api/missions/mine/active")]
        Task<HttpResponseMessage> GetMyActiveMissions([Header("deviceId")] string deviceId, [Header("accessToken")] string token, [Header("customerId")] long customerId);
        [Post("/api/missions")]
        Task<HttpResponseMessage> AddMission([Body] AddMissionRequest request, [Header("deviceId")] string deviceId, [Header("accessToken")] string token, [Header("customerId")] long customerId);
        /// <summary>
        /// Finishing sends no body; apart from the headers, the server receives only the id in the
        /// path.
        /// </summary>
        [Put("/api/missions/{id}/finish")]
        Task<HttpResponseMessage> FinishMission(long id, [Header("deviceId")] string deviceId, [Header("accessToken")] string token, [Header("customerId")] long customerId);
        /// <summary>
        /// Updating reuses AddMissionRequest, so any field added for creation is also sent on
        /// update.
        /// </summary>
        [Put("/api/missions/{id}")]
        Task<HttpResponseMessage> UpdateMission(long id, [Body] AddMissionRequest request, [Header("deviceId")] string deviceId, [Header("accessToken")] string token, [Header("customerId")] long customerId);
        [Get("/api/missionSubscribers")]
        Task<HttpResponseMessage> GetMissionAlarmSubscribers([Header("deviceId")] string deviceId, [Header("accessToken")] string token, [Header("customerId")] long customerId);
        /// <summary>
        /// Start and stop take different body types, TrackMeRequest and TraceRequest, on parallel
        /// paths.
        /// </summary>
        [Post("/api/tracking/start")]
        Task<HttpResponseMessage> StartTrackingMe([Body] TrackMeRequest request, [Header("deviceId")] string deviceId, [Header("accessToken")] string token, [Header("customerId")] long customerId);
        [Post("/api/tracking/stop")]
        Task<HttpResponseMessage> StopTrackingMe([Body] TraceRequest request, [Header("deviceId")] string deviceId, [Header("accessToken")] string token, [Header("customerId")] long customerId);
        [Get("/api/tracking/{id}")]
        Task<HttpResponseMessage> GetTracking(long id, [Header("deviceId")] string deviceId, [Header("accessToken")] string token, [Header("customerId")] long customerId);
        /// <summary>
        /// Lists the tracking subscriptions for the caller identified by the headers, with no id in
        /// the path.
        /// </summary>
        [Get("/api/tracking/subscriptions")]
        Task<HttpResponseMessage> GetMyTrackingSubscriptions([Header("deviceId")] string deviceId, [Header("accessToken")] string token, [Header("customerId")] long customerId);
        [Get("/api/scenarios/customer")]
        Task<HttpResponseMessage> GetScenariosForCustomer([Header("deviceId")] string deviceId, [Header("accessToken")] string token, [Header("customerId")] long customerId);
        /// <summary>
        /// count fills the path. For example, count 5 requests /api/scenarios/customer/top/5.
        /// </summary>
        [Get("/api/scenarios/customer/top/{count}")]
        Task<HttpResponseMessage> GetScenariosTopSorted(int count, [Header("deviceId")] string deviceId, [Header("accessToken")] string token, [Header("customerId")] long customerId);
        /// <summary>
        /// The path holds only the scenario id; the customer is identified by the customerId
        /// header.
        /// </summary>
        [Get("/api/scenarios/customer/{id}")]
        Task<HttpResponseMessage> GetScenario(long id, [Header("deviceId")] string deviceId, [Header("accessToken")] string token, [Header("customerId")] long customerId);
        /// <summary>
        /// Posts to the same path that GetScenario reads, so the verb alone decides between sending
        /// and fetching.
        /// </summary>
        [Post("/api/scenarios/customer/{id}")]
        Task<HttpResponseMessage> SendScenario(long id, SendScenarioRequest request, [Header("deviceId")] string deviceId, [Header("accessToken")] string token, [Header("customerId")] long customerId);
    }
}
