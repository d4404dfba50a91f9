using System;
using System.Net.Http;
using System.Threading.Tasks;
using TelraNia.Models.Requests;
using Refit;
using FFImageLoading;
using System.Diagnostics.CodeAnalysis;

namespace TelraNia.Interfaces
{
    /// <summary>
    /// Refit builds the implementation of this interface from its attributes. Each Get or Post
    /// attribute fixes the HTTP verb and a path relative to the client's base address. A {name}
    /// segment is filled from the parameter of the same name, Header parameters become request
    /// headers, and on a POST the request object is sent as the body. Every method returns the raw
    /// HttpResponseMessage, so a non-success status does not throw here; callers must check the
    /// status and read the content themselves. ExcludeFromCodeCoverage keeps the interface out of
    /// coverage reports.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public interface IWelviTroerverApi
    {
        /// <summary>
        /// Ping, RequestCode and VerifyCode are the only routes here that send no device-id,
        /// Authorization or customer-id header, so they can be called before a token is held. Every
        /// other method sends all three headers.
        /// </summary>
        [Get("/api/AvailabilityApi/Ping")]
        Task<HttpResponseMessage> Ping();

        /// <summary>
        /// The request object is the whole body, so the code request carries nothing from the
        /// caller's session.
        /// </summary>
        [Post("/api/UserManagementApi/RequestCode")]
        Task<HttpResponseMessage> RequestCode(RequestCodeRequest request);

        /// <summary>
        /// The verification body is its own VerifyPinCodeBody type, separate from the type
        /// RequestCode sends.
        /// </summary>
        [Post("/api/UserManagementApi/VerifyCode")]
        Task<HttpResponseMessage> VerifyCode(VerifyPinCodeBody request);

        /// <summary>
        /// The token string is written into Authorization exactly as passed, so any scheme prefix
        /// must already be part of it. The long customerId is formatted as text into the
        /// customer-id header. GetMyAlerts and GetAllAlerts take the same GetAlertsRequest and
        /// differ only in route.
        /// </summary>
        [Post("/api/AlertApi/GetMyAlerts")]
        Task<HttpResponseMessage> GetMyAlerts(GetAlertsRequest request, [Header("device-id")]string deviceId, [Header("Authorization")]string token, [Header("customer-id")]long customerId);

        [Post("/api/AlertApi/GetAllAlerts")]
        Task<HttpResponseMessage> GetAllAlerts(GetAlertsRequest request, [Header("device-id")]string deviceId, [Header("Authorization")]string token, [Header("customer-id")]long customerId);

        /// <summary>
        /// The id fills the {id} segment, so id 42 produces /api/AlertApi/GetAlert/42.
        /// </summary>
        [Get("/api/AlertApi/GetAlert/{id}")]
        Task<HttpResponseMessage> GetAlert(long id, [Header("device-id")]string deviceId, [Header("Authorization")]string token, [Header("customer-id")]long customerId);

        /// <summary>
        /// The alert id travels in the path and the paging settings in the body, so one
        /// PagedRequest can be reused across alerts.
        /// </summary>
        [Post("/api/AlertApi/GetComments/{alertId}")]
        Task<HttpResponseMessage> GetComments(long alertId, PagedRequest request, [Header("device-id")]string deviceId, [Header("Authorization")]string token, [Header("customer-id")]long customerId);

        /// <summary>
        /// The target alert comes from the path, and the body holds only the comment itself.
        /// </summary>
        [Post("/api/AlertApi/AddComment/{alertId}")]
        Task<HttpResponseMessage> AddComment(long alertId, CommentRequest request, [Header("device-id")]string deviceId, [Header("Authorization")]string token, [Header("customer-id")]long customerId);

        [Post("/api/AlertApi/GetAlertMessages")]
        Task<HttpResponseMessage> GetAlertMessages(GetTimelineRequest request, [Header("device-id")]string deviceId, [Header("Authorization")]string token, [Header("customer-id")]long customerId);

        /// <summary>
        /// The extension parameter matches no placeholder and has no attribute, so Refit appends it
        /// to this GET as a query string. For example, alertId 7 and extension "jpg" produce
        /// /api/AlertApi/GetAlertAttachmentUploadlink/7?extension=jpg.
        /// </summary>
        [Get("/api/AlertApi/GetAlertAttachmentUploadlink/{alertId}")]
        Task<HttpResponseMessage> GetAlertAttachmentUploadlink(long alertId, string extension, [Header("device-id")]string deviceId, [Header("Authorization")]string token, [Header("customer-id")]long customerId);

        [Post("/api/AlertApi/SendSos")]
        Task<HttpResponseMessage> SendSos(SosRequest request, [Header("device-id")]string deviceId, [Header("Authorization")]string token, [Header("customer-id")]long customerId);

        /// <summary>
        /// The alert being updated is named in the path, so the AlertUpdateRequest body does not
        /// need to identify it.
        /// </summary>
        [Post("/api/AlertApi/SendAlertUpdate/{alertId}")]
        Task<HttpResponseMessage> SendAlertUpdate(long alertId, AlertUpdateRequest request, [Header("device-id")]string deviceId, [Header("Authorization")]string token, [Header("customer-id")]long customerId);

        /// <summary>
        /// Removal goes through a GET with the id in the path, so no body is sent.
        /// </summary>
        [Get("/api/AlertApi/DeleteAlert/{id}")]
        Task<HttpResponseMessage> DeleteAlert(long id, [Header("device-id")]string deviceId, [Header("Authorization")]string token, [Header("customer-id")]long customerId);

        /// <summary>
        /// SendAlert and SendAlarm take the same SendAlertRequest and differ only in route, so a
        /// payload built for one also fits the other.
        /// </summary>
        [Post("/api/AlertApi/SendAlert")]
        Task<HttpResponseMessage> SendAlert(SendAlertRequest request, [Header("device-id")]string deviceId, [Header("Authorization")]string token, [Header("customer-id")]long customerId);

        [Post("/api/AlertApi/SendAlarm")]
        Task<HttpResponseMessage> SendAlarm(SendAlertRequest request, [Header("device-id")]string deviceId, [Header("Authorization")]string token, [Header("customer-id")]long customerId);

        [Post("/api/AlertApi/GetSubscribersByTarget")]
        Task<HttpResponseMessage> GetSubscribersByTarget(GetSubscribersByTargetRequest request, [Header("device-id")]string deviceId, [Header("Authorization")]string token, [Header("customer-id")]long customerId);

        /// <summary>
        /// GetMyTeams and GetAllCompanyTeams share TeamsRequest, and only the route sets which set
        /// of teams comes back.
        /// </summary>
        [Post("/api/CustomerApi/GetMyTeams")]
        Task<HttpResponseMessage> GetMyTeams(TeamsRequest request, [Header("device-id")] string deviceId, [Header("Authorization")] string token, [Header("customer-id")] long customerId);

        [Post("/api/CustomerApi/GetAllCompanyTeams")]
        Task<HttpResponseMessage> GetAllCompanyTeams(TeamsRequest request, [Header("device-id")] string deviceId, [Header("Authorization")] string token, [Header("customer-id")] long customerId);

        [Get("/api/CustomerApi/GetTeam/{id}")]
        Task<HttpResponseMessage> GetTeam(long id, [Header("device-id")] string deviceId, [Header("Authorization")] string token, [Header("customer-id")] long customerId);

        [Get("/api/CustomerApi/GetMe")]
        Task<HttpResponseMessage> GetMe([Header("device-id")]string deviceId, [Header("Authorization")] string token, [Header("customer-id")] long customerId);

        [Post("/api/CustomerApi/UpdateDeviceToken")]
        Task<HttpResponseMessage> UpdateDeviceToken(UpdateDeviceTokenRequest request, [Header("device-id")]string deviceId, [Header("Authorization")]string token, [Header("customer-id")]long customerId);

        [Post("/api/CustomerApi/UpdateSosContactsList")]
        Task<HttpResponseMessage> UpdateSosContactsList(UpdateSosListRequest request, [Header("device-id")]string deviceId, [Header("Authorization")] string token, [Header("customer-id")]long customerId);

        [Get("/api/CustomerApi/GetCustomerMemberCount")]
        Task<HttpResponseMessage> GetCustomerMemberCount([Header("device-id")]string deviceId, [Header("Authorization")] string token, [Header("customer-id")]long customerId);

        /// <summary>
        /// A GET carries no body, so Refit flattens the TeamListRequest's properties into query
        /// string values instead.
        /// </summary>
        [Get("/api/CustomerApi/GetUniqueMemberCount")]
        Task<HttpResponseMessage> GetUniqueMemberCount(TeamListRequest request, [Header("device-id")] string deviceId, [Header("Authorization")] string token, [Header("customer-id")]long customerId);

        /// <summary>
        /// These POSTs have no body parameter. All identification travels in the three headers.
        /// </summary>
        [Post("/api/CustomerApi/GetCustomerAppFeatures")]
        [AttachHttpRequestHeaders(new[] { "Content-Type:application/json" })]
        Task<HttpResponseMessage> GetCustomerAppFeatures([Header("device-id")]string deviceId, [Header("Authorization")] string token, [Header("customer-id")]long customerId);

        [Post("/api/CustomerApi/GetCustomerWebFeatures")]
        [AttachHttpRequestHeaders(new[] { "Content-Type:application/json" })]
        Task<HttpResponseMessage> GetCustomerWebFeatures([Header("device-id")]string deviceId, [Header("Authorization")] string token, [Header("customer-id")]long customerId);

        [Post("/api/CustomerApi/GetCustomerSettings")]
        [AttachHttpRequestHeaders(new[] { "Content-Type:application/json" })]
        Task<HttpResponseMessage> GetCustomerSettings([Header("device-id")]string deviceId, [Header("Authorization")] string token, [Header("customer-id")]long customerId);

        /// <summary>
        /// The string id is a separate parameter from the deviceId header, so the device being
        /// deleted does not have to be the calling device.
        /// </summary>
        [Post("/api/CustomerApi/DeleteDevice")]
        [AttachHttpRequestHeaders(new[] { "Content-Type:application/json" })]
        Task<HttpResponseMessage> DeleteDevice(string id, [Header("device-id")]string deviceId, [Header("Authorization")] string token, [Header("customer-id")]long customerId);

        [Post("/api/UserManagementApi/GetUsersById")]
        Task<HttpResponseMessage> GetUsersById(GetUsersRequest request, [Header("device-id")]string deviceId, [Header("Authorization")]string token, [Header("customer-id")]long customerId);

        /// <summary>
        /// Paging reuses the same PagedRequest type that comment and positioning listings use.
        /// </summary>
        [Post("/api/UserManagementApi/GetCompanyUsers")]
        Task<HttpResponseMessage> GetCompanyUsers(PagedRequest paging, [Header("device-id")]string deviceId, [Header("Authorization")]string token, [Header("customer-id")]long customerId);

        [Get("/api/UserManagementApi/GetProfilePhotoUploadLink")]
        Task<HttpResponseMessage> GetProfilePhotoUploadLink([Header("device-id")]string deviceId, [Header("Authorization")] string token, [Header("customer-id")]long customerId);

        /// <summary>
        /// The conference request is the JSON body, and the caller is identified only by the
        /// headers.
        /// </summary>
        [Post("/api/CallingApi/MakeTeamCall")]
        [AttachHttpRequestHeaders(new[] { "Content-Type:application/json" })]
        Task<HttpResponseMessage> MakeTeamCall(CallConferenceRequest request, [Header("device-id")]string deviceId, [Header("Authorization")] string token, [Header("customer-id")]long customerId);

        [Post("/api/PositioningApi/SendPositioning")]
        [AttachHttpRequestHeaders(new[] { "Content-Type:application/json" })]
        Task<HttpResponseMessage> SendPositioning(SendPositioningRequest request, [Header("device-id")]string deviceId, [Header("Authorization")] string token, [Header("customer-id")]long customerId);

        /// <summary>
        /// User stats and device stats take the same positioningId in the path and differ only in
        /// route.
        /// </summary>
        [Get("/api/PositioningApi/GetUserPositioningStats/{positioningId}")]
        Task<HttpResponseMessage> GetUserPositioningStats(long positioningId, [Header("device-id")]string deviceId, [Header("Authorization")] string token, [Header("customer-id")]long customerId);

        [Get("/api/PositioningApi/GetDevicePositioningStats/{positioningId}")]
        Task<HttpResponseMessage> GetDevicePositioningStats(long positioningId, [Header("device-id")]string deviceId, [Header("Authorization")] string token, [Header("customer-id")]long customerId);

        /// <summary>
        /// The positioning is named by the path, and the body filters which devices are listed.
        /// </summary>
        [Post("/api/PositioningApi/GetPositioningDevices/{positioningId}")]
        Task<HttpResponseMessage> GetPositioningDevices(long positioningId, GetPositioningDeviceRequest request, [Header("device-id")]string deviceId, [Header("Authorization")] string token, [Header("customer-id")]long customerId);

        /// <summary>
        /// The results are the caller's own positionings, so the body carries only paging.
        /// </summary>
        [Post("/api/PositioningApi/GetUserPositionings")]
        Task<HttpResponseMessage> GetUserPositionings(PagedRequest request, [Header("device-id")]string deviceId, [Header("Authorization")]string token, [Header("customer-id")]long customerId);

        [Get("/api/MissionApi/GetMyActiveMissions")]
        Task<HttpResponseMessage> GetMyActiveMissions([Header("device-id")]string deviceId, [Header("Authorization")]string token, [Header("customer-id")]long customerId);

        [Post("/api/MissionApi/AddMission")]
        Task<HttpResponseMessage> AddMission(AddMissionRequest request, [Header("device-id")]string deviceId, [Header("Authorization")]string token, [Header("customer-id")]long customerId);

        /// <summary>
        /// Finishing sends only the id in the path, with no body.
        /// </summary>
        [Post("/api/MissionApi/FinishMission/{id}")]
        Task<HttpResponseMessage> FinishMission(long id, [Header("device-id")]string deviceId, [Header("Authorization")]string token, [Header("customer-id")]long customerId);

        /// <summary>
        /// Updating reuses AddMissionRequest as the body and moves the mission id into the path. An
        /// AddMission payload can therefore be resent with an id.
        /// </summary>
        [Post("/api/MissionApi/UpdateMission/{id}")]
        Task<HttpResponseMessage> UpdateMission(long id, AddMissionRequest request, [Header("device-id")]string deviceId, [Header("Authorization")]string token, [Header("customer-id")]long customerId);

        [Get("/api/MissionApi/GetMissionAlarmSubscribers")]
        Task<HttpResponseMessage> GetMissionAlarmSubscribers([Header("device-id")]string deviceId, [Header("Authorization")]string token, [Header("customer-id")]long customerId);

        /// <summary>
        /// Starting takes a TrackMeRequest while stopping takes a TraceRequest, so the two calls
        /// need different payload types.
        /// </summary>
        [Post("/api/TrackingApi/StartTrackingMe")]
        Task<HttpResponseMessage> StartTrackingMe(TrackMeRequest request, [Header("device-id")]string deviceId, [Header("Authorization")]string token, [Header("customer-id")]long customerId);

        [Post("/api/TrackingApi/StopTrackingMe")]
        Task<HttpResponseMessage> StopTrackingMe(TraceRequest request, [Header("device-id")]string deviceId, [Header("Authorization")]string token, [Header("customer-id")]long customerId);

        /// <summary>
        /// The tracking id fills {id} in the same way the other Get-by-id routes do.
        /// </summary>
        [Get("/api/TrackingApi/GetTracking/{id}")]
        Task<HttpResponseMessage> GetTracking(long id, [Header("device-id")]string deviceId, [Header("Authorization")]string token, [Header("customer-id")]long customerId);

        [Get("/api/TrackingApi/GetMyTrackingSubscriptions")]
        Task<HttpResponseMessage> GetMyTrackingSubscriptions([Header("device-id")]string deviceId, [Header("Authorization")]string token, [Header("customer-id")]long customerId);

        [Get("/api/ScenarioApi/GetScenariosForCustomer")]
        Task<HttpResponseMessage> GetScenariosForCustomer([Header("device-id")]string deviceId, [Header("Authorization")]string token, [Header("customer-id")]long customerId);

        /// <summary>
        /// The count parameter has no placeholder, so it goes into the query string. A count of 5
        /// produces /api/ScenarioApi/GetScenariosTopSorted?count=5.
        /// </summary>
        [Get("/api/ScenarioApi/GetScenariosTopSorted")]
        Task<HttpResponseMessage> GetScenariosTopSorted(int count, [Header("device-id")]string deviceId, [Header("Authorization")]string token, [Header("customer-id")]long customerId);

        [Get("/api/ScenarioApi/GetScenario/{id}")]
        Task<HttpResponseMessage> GetScenario(long id, [Header("device-id")]string deviceId, [Header("Authorization")]string token, [Header("customer-id")]long customerId);

        /// <summary>
        /// The scenario is chosen by the id in the path, and the SendScenarioRequest body supplies
        /// the details for this send.
        /// </summary>
        [Post("/api/ScenarioApi/SendScenario/{id}")]
        Task<HttpResponseMessage> SendScenario(long id, SendScenarioRequest request, [Header("device-id")]string deviceId, [Header("Authorization")]string token, [Header("customer-id")]long customerId);
    }
}
