using Xamarin.CommunityToolkit.UI.Views;

namespace TelraNia.Controls
{
    /// <summary>
    /// The toolkit's media player, used for video and audio attachments.
    /// </summary>
    public class CustomMediaElement : MediaElement
    {
    }
}
