using TelraNia.Controls;
using TelraNia.Droid.CustomRenderers;
using TelraNia.Droid.Effects;
using Xamarin.Forms;

// The effects of this app resolve as "TelraNia.<name>".
[assembly: ResolutionGroupName("TelraNia")]
[assembly: ExportEffect(typeof(NoShiftEffect), "NoShiftEffect")]

[assembly: ExportRenderer(typeof(ExtendedEditorControl), typeof(CustomEditorRenderer))]
[assembly: ExportRenderer(typeof(HtmlFormattedLabel), typeof(HtmlFormattedLabelRendererDroid))]
[assembly: ExportRenderer(typeof(Button), typeof(TelraNia.Droid.CustomRenderers.ButtonRenderer))]
