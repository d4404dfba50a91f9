/*
 * Holds the string keys under which the app stores cached values: the user, culture, access token,
 * map and alert defaults, the info-message fields, a details-view usage counter and a tracking end
 * time.
 */
namespace TelraNia.Helpers
{
    public static  class CacheKeys
    {
        public const string UserCacheKey = "UserCacheKey";
        public const string CultureInfoCacheKey = "CultureCacheKey";
        public const string AccessTokenKey = "Accesstoken";
        public const string DefaultMapType = "DefaultMapType";
        public const string DefaultCompanyAlertsEnabled = "DefaultCompanyAlertsEnabled";
        public const string HasInfoMessage = "HasInfoMessage";
        public const string InfoMessageBody = "InfoMessageBody";
        public const string InfoMessageTitle = "InfoMessageTitle";
        public const string InfoMessageButtonAddress = "InfoMessageButtonAddress";
        public const string DetailsViewUsageCounter = "DetailsViewUsageCounter";
        public const string TrackingEndTimeStamp = "TrackingEndTimeStamp";
    }
}
