using TelraNia.Controls;
using TelraNia.Droid.CustomRenderers;
using TelraNia.Droid.DependencyServices;
using TelraNia.Droid.Effects;
using Xamarin.Forms;

// The effects of this app resolve as "TelraNia.<name>".
[assembly: ResolutionGroupName("TelraNia")]
[assembly: ExportEffect(typeof(NoShiftEffect), "NoShiftEffect")]

// The device services whose files carry no [assembly: Dependency]; registered here, so that a push, alarm or boot
// that starts only a service finds them as MainActivity does.
[assembly: Dependency(typeof(TelraNia.Droid.LocalizeDroid))]
[assembly: Dependency(typeof(TelraNia.Droid.DeviceIdentifiersDroid))]
[assembly: Dependency(typeof(TelraNia.Droid.ToastDroid))]
[assembly: Dependency(typeof(TelraNia.Droid.LocationServiceDroid))]
[assembly: Dependency(typeof(VideoThumbnailServiceDroid))]
[assembly: Dependency(typeof(TelraNia.Droid.Helpers.LocationNotificationHelper))]

[assembly: ExportRenderer(typeof(ExtendedEditorControl), typeof(CustomEditorRenderer))]
[assembly: ExportRenderer(typeof(HtmlFormattedLabel), typeof(HtmlFormattedLabelRendererDroid))]
[assembly: ExportRenderer(typeof(Button), typeof(TelraNia.Droid.CustomRenderers.ButtonRenderer))]
