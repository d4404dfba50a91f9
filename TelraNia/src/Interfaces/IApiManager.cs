/*
 * Declares the server calls the rest of the app uses. Each member takes only its request data,
 * path ids or paging, and returns the untouched HTTP response. Members are grouped by area: device
 * registration, alerts and comments, teams and users, positionings, missions, tracking, scenarios,
 * and the IP geolocation lookup.
 */
using System.Net.Http;
using System.Threading.Tasks;
using TelraNia.Models;
using TelraNia.Models.Requests;

namespace TelraNia.Interfaces
{
    /// <summary>
    /// Mirrors IWelviTroerverApi, except GetGeolocationFromIP, which comes from
    /// IGoogleCloudFunctionsApi. It drops the deviceId, accessToken and customerId header arguments
    /// those declare. Results stay raw HttpResponseMessage, so each caller handles the status and
    /// body.
    /// </summary>
    public interface IApiManager
    {
        /// <summary>
        /// The same-named route in IWelviTroerverApi is a GET on the root path and takes no
        /// arguments.
        /// </summary>
        Task<HttpResponseMessage> Ping();
        /// <summary>
        /// This call and VerifyCode have routes with no deviceId, accessToken or customerId
        /// headers, so everything they need travels in the request body.
        /// </summary>
        Task<HttpResponseMessage> RequestCode(RequestCodeRequest request);
        Task<HttpResponseMessage> VerifyCode(VerifyPinCodeBody request);
        /// <summary>
        /// The mine and all variants take the same GetAlertsRequest; only the route decides whose
        /// alerts come back.
        /// </summary>
        Task<HttpResponseMessage> GetMyAlerts(GetAlertsRequest req);
        Task<HttpResponseMessage> GetAllAlerts(GetAlertsRequest req);
        Task<HttpResponseMessage> GetAlert(long id);
        /// <summary>
        /// Comments are read with paging and added with a body, both keyed by the alert id.
        /// </summary>
        Task<HttpResponseMessage> GetComments(long alertId, PagedRequest paging);
        Task<HttpResponseMessage> GetAlertMessages(GetTimelineRequest request);
        Task<HttpResponseMessage> AddComment(long alertId, CommentRequest request);

        Task<HttpResponseMessage> SendSos(SosRequest request);
        Task<HttpResponseMessage> SendAlertUpdate(long alertId, AlertUpdateRequest request);
        Task<HttpResponseMessage> DeleteAlert(long id);

        Task<HttpResponseMessage> SendAlert(SendAlertRequest request);
        /// <summary>
        /// SendAlarm takes the same SendAlertRequest as SendAlert; only the target route differs.
        /// </summary>
        Task<HttpResponseMessage> SendAlarm(SendAlertRequest request);
        /// <summary>
        /// The extension becomes a path segment of the upload-link route for the given alert.
        /// </summary>
        Task<HttpResponseMessage> GetAlertAttachmentUploadlink(long alertId, string extension);
        Task<HttpResponseMessage> GetSubscribersByTarget(GetSubscribersByTargetRequest request);
        Task<HttpResponseMessage> GetMyTeams(TeamsRequest request);
        Task<HttpResponseMessage> GetAllCompanyTeams(TeamsRequest request);
        Task<HttpResponseMessage> GetTeam(long id);
        Task<HttpResponseMessage> GetMe();
        Task<HttpResponseMessage> UpdateDeviceToken(UpdateDeviceTokenRequest request);
        /// <summary>
        /// Corresponds to UpdateSosContactsList in IWelviTroerverApi; the name differs between the
        /// two interfaces.
        /// </summary>
        Task<HttpResponseMessage> UpdateSosList(UpdateSosListRequest request);
        Task<HttpResponseMessage> GetCustomerMemberCount();
        /// <summary>
        /// This id is a string and names the device to remove. It is separate from the deviceId
        /// header that the route also sends.
        /// </summary>
        Task<HttpResponseMessage> DeleteDevice(string id);
        Task<HttpResponseMessage> GetUniqueMemberCount(TeamListRequest request);
        Task<HttpResponseMessage> GetCustomerAppFeatures();
        Task<HttpResponseMessage> GetCustomerWebFeatures();
        Task<HttpResponseMessage> GetCustomerSettings();
        Task<HttpResponseMessage> GetUsersById(GetUsersRequest request);
        Task<HttpResponseMessage> GetCompanyUsers(PagedRequest paging);
        Task<HttpResponseMessage> GetProfilePhotoUploadLink();
        Task<HttpResponseMessage> MakeTeamCall(CallConferenceRequest request);

        Task<HttpResponseMessage> SendPositioning(SendPositioningRequest request);
        Task<HttpResponseMessage> GetUserPositioningStats(long positioningId);
        Task<HttpResponseMessage> GetDevicePositioningStats(long request);
        Task<HttpResponseMessage> GetPositioningDevices(long positioningId, GetPositioningDeviceRequest request);
        Task<HttpResponseMessage> GetUserPositionings(PagedRequest paging);

        Task<HttpResponseMessage> GetMyActiveMissions();
        Task<HttpResponseMessage> AddMission(AddMissionRequest request);
        Task<HttpResponseMessage> FinishMission(long id);
        Task<HttpResponseMessage> UpdateMission(long id, AddMissionRequest request);
        Task<HttpResponseMessage> GetMissionAlarmSubscribers();

        Task<HttpResponseMessage> StartTrackingMe(TrackMeRequest request);
        /// <summary>
        /// Stopping takes a TraceRequest, while starting takes a TrackMeRequest.
        /// </summary>
        Task<HttpResponseMessage> StopTrackingMe(TraceRequest request);
        Task<HttpResponseMessage> GetTracking(long id);
        Task<HttpResponseMessage> GetMyTrackingSubscriptions();

        Task<HttpResponseMessage> GetScenariosForCustomer();
        Task<HttpResponseMessage> GetScenariosTopSorted(int count);
        /// <summary>
        /// GetScenario and SendScenario take customerId as an explicit argument, unlike the other
        /// members, which drop it.
        /// </summary>
        Task<HttpResponseMessage> GetScenario(long id, long customerId);
        Task<HttpResponseMessage> SendScenario(long id, long customerId, SendScenarioRequest request);

        /// <summary>
        /// Takes no API key, while the IGoogleCloudFunctionsApi route it corresponds to needs one
        /// in an ApiKey header.
        /// </summary>
        Task<HttpResponseMessage> GetGeolocationFromIP();
    }
}
