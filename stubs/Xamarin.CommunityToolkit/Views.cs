// Stand-in for Xamarin.CommunityToolkit.UI.Views: Expander (a header that shows or hides its content when tapped)
// and MediaElement (a media view that keeps its source and playback settings and reports MediaOpened).
using System;
using Xamarin.CommunityToolkit.Core;
using Xamarin.Forms;

namespace Xamarin.CommunityToolkit.UI.Views
{
    [ContentProperty(nameof(ExpandedContent))]
    public class Expander : ContentView
    {
        public static readonly BindableProperty HeaderProperty = BindableProperty.Create(nameof(Header), typeof(View), typeof(Expander), null,
            propertyChanged: (b, o, n) => ((Expander)b).OnHeaderChanged((View)o, (View)n));

        public static readonly BindableProperty IsExpandedProperty = BindableProperty.Create(nameof(IsExpanded), typeof(bool), typeof(Expander), false, BindingMode.TwoWay,
            propertyChanged: (b, o, n) => ((Expander)b).ShowContent());

        public static readonly BindableProperty ContentTemplateProperty = BindableProperty.Create(nameof(ContentTemplate), typeof(DataTemplate), typeof(Expander), null,
            propertyChanged: (b, o, n) => ((Expander)b).ShowContent());

        readonly StackLayout _layout = new StackLayout { Spacing = 0 };
        readonly TapGestureRecognizer _headerTap = new TapGestureRecognizer();
        View _expandedContent;

        public Expander()
        {
            _headerTap.Tapped += (sender, e) => IsExpanded = !IsExpanded;
            Content = _layout;
        }

        public View Header
        {
            get => (View)GetValue(HeaderProperty);
            set => SetValue(HeaderProperty, value);
        }

        /// <summary>The view the header shows or hides: the one written inside the tag.</summary>
        public View ExpandedContent
        {
            get => _expandedContent;
            set
            {
                if (_expandedContent != null)
                    _layout.Children.Remove(_expandedContent);
                _expandedContent = value;
                if (value != null)
                    _layout.Children.Add(value);
                ShowContent();
            }
        }

        /// <summary>Makes the content, the first time the expander opens, when none is written inside it.</summary>
        public DataTemplate ContentTemplate
        {
            get => (DataTemplate)GetValue(ContentTemplateProperty);
            set => SetValue(ContentTemplateProperty, value);
        }

        public bool IsExpanded
        {
            get => (bool)GetValue(IsExpandedProperty);
            set => SetValue(IsExpandedProperty, value);
        }

        void OnHeaderChanged(View oldHeader, View newHeader)
        {
            if (oldHeader != null)
            {
                oldHeader.GestureRecognizers.Remove(_headerTap);
                _layout.Children.Remove(oldHeader);
            }
            if (newHeader != null)
            {
                newHeader.GestureRecognizers.Add(_headerTap);
                _layout.Children.Insert(0, newHeader);
            }
        }

        /// <summary>
        /// Here the content is shown or hidden at once, whereas the toolkit's Expander animates the
        /// change in height.
        /// </summary>
        void ShowContent()
        {
            if (_expandedContent == null && IsExpanded && ContentTemplate != null)
                ExpandedContent = (View)ContentTemplate.CreateContent();
            if (_expandedContent != null)
                _expandedContent.IsVisible = IsExpanded;
        }
    }

    /// <summary>
    /// This stub plays nothing: it only keeps its settings and raises MediaOpened synchronously
    /// when a source is set while it has a parent. The toolkit's MediaElement hands the source to a
    /// platform player and raises MediaOpened once that player has loaded the media.
    /// </summary>
    public class MediaElement : View
    {
        public static readonly BindableProperty SourceProperty = BindableProperty.Create(nameof(Source), typeof(MediaSource), typeof(MediaElement), null,
            propertyChanged: (b, o, n) => ((MediaElement)b).OnSourceChanged());

        public static readonly BindableProperty AspectProperty = BindableProperty.Create(nameof(Aspect), typeof(Aspect), typeof(MediaElement), Aspect.AspectFit);

        public static readonly BindableProperty AutoPlayProperty = BindableProperty.Create(nameof(AutoPlay), typeof(bool), typeof(MediaElement), true);

        public static readonly BindableProperty ShowsPlaybackControlsProperty = BindableProperty.Create(nameof(ShowsPlaybackControls), typeof(bool), typeof(MediaElement), false);

        // The source that was last opened, so the same source is not opened twice.
        MediaSource _openedSource;

        public MediaSource Source
        {
            get => (MediaSource)GetValue(SourceProperty);
            set => SetValue(SourceProperty, value);
        }

        public Aspect Aspect
        {
            get => (Aspect)GetValue(AspectProperty);
            set => SetValue(AspectProperty, value);
        }

        public bool AutoPlay
        {
            get => (bool)GetValue(AutoPlayProperty);
            set => SetValue(AutoPlayProperty, value);
        }

        public bool ShowsPlaybackControls
        {
            get => (bool)GetValue(ShowsPlaybackControlsProperty);
            set => SetValue(ShowsPlaybackControlsProperty, value);
        }

        /// <summary>Raised when a source has been opened.</summary>
        public event EventHandler MediaOpened;

        void OnSourceChanged()
        {
            // A source opens once the element stands in a visual tree, as a platform player would open it.
            if (Parent != null)
                Open();
        }

        protected override void OnParentSet()
        {
            base.OnParentSet();
            if (Parent != null && !Equals(_openedSource, Source))
                Open();
        }

        void Open()
        {
            _openedSource = Source;
            if (Source != null)
                MediaOpened?.Invoke(this, EventArgs.Empty);
        }
    }
}

namespace Xamarin.CommunityToolkit.Core
{
    /// <summary>Where a MediaElement's media comes from: an address or a file path.</summary>
    public class MediaSource
    {
        /// <summary>
        /// The toolkit's MediaSource is abstract, with public FromUri and FromFile returning
        /// UriMediaSource or FileMediaSource; this stub keeps both kinds in one class, reachable
        /// only through the implicit conversions.
        /// </summary>
        MediaSource(Uri uri, string file)
        {
            Uri = uri;
            File = file;
        }

        public Uri Uri { get; }

        public string File { get; }

        public override bool Equals(object obj) => obj is MediaSource other && Equals(Uri, other.Uri) && File == other.File;

        public override int GetHashCode() => (Uri?.GetHashCode() ?? 0) ^ (File?.GetHashCode() ?? 0);

        static MediaSource FromUri(Uri uri) => uri == null ? null : new MediaSource(uri, null);

        static MediaSource FromFile(string file) => file == null ? null : new MediaSource(null, file);

        public static implicit operator MediaSource(string source) =>
            Uri.TryCreate(source, UriKind.Absolute, out var uri) && uri.Scheme != Uri.UriSchemeFile ? FromUri(uri) : FromFile(source);

        public static implicit operator MediaSource(Uri uri) => FromUri(uri);
    }
}
