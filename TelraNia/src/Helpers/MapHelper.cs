using TelraNia.Themes;
using Xamarin.Forms.GoogleMaps;

namespace TelraNia.Helpers
{
    public static class MapHelper
    {
        // Google Maps style for street maps under the dark theme.
        const string DarkMapStyle = @"[
  { ""elementType"": ""geometry"", ""stylers"": [ { ""color"": ""#242f3e"" } ] },
  { ""elementType"": ""labels.text.fill"", ""stylers"": [ { ""color"": ""#746855"" } ] },
  { ""elementType"": ""labels.text.stroke"", ""stylers"": [ { ""color"": ""#242f3e"" } ] },
  { ""featureType"": ""road"", ""elementType"": ""geometry"", ""stylers"": [ { ""color"": ""#38414e"" } ] },
  { ""featureType"": ""water"", ""elementType"": ""geometry"", ""stylers"": [ { ""color"": ""#17263c"" } ] }
]";

        /// <summary>
        /// Applies the map type chosen in the map layer popup (Preferences "DefaultMapType":
        /// "Street", "Satellite" or "Terrain"; Street when unset) and, for a street map, the style
        /// of the current theme.
        /// </summary>
        public static void SetMapStyle(Map map)
        {
            if (map == null)
                return;

            switch (Xamarin.Essentials.Preferences.Get("DefaultMapType", "Street"))
            {
                case "Satellite":
                    map.MapType = MapType.Satellite;
                    break;
                case "Terrain":
                    map.MapType = MapType.Terrain;
                    break;
                default:
                    map.MapType = MapType.Street;
                    break;
            }

            map.MapStyle = map.MapType == MapType.Street && ThemeHelper.CurrentTheme == "Dark"
                ? MapStyle.FromJson(DarkMapStyle)
                : null;
        }
    }
}
