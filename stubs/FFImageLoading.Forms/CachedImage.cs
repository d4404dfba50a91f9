// Stand-in for FFImageLoading.Forms.CachedImage (FFImageLoading.Forms): an image view that keeps its source,
// placeholders, cache settings and transformations, works out its cache key and reports Finish once it has loaded.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using FFImageLoading.Cache;
using FFImageLoading.Forms.Converters;
using FFImageLoading.Work;
using Xamarin.Forms;

namespace FFImageLoading.Forms
{
    public class CachedImage : View
    {
        public static readonly BindableProperty SourceProperty = BindableProperty.Create(nameof(Source), typeof(ImageSource), typeof(CachedImage), null,
            propertyChanged: (b, o, n) => ((CachedImage)b).OnSourceChanged());

        /// <summary>
        /// Aspect, the downsampling settings, both placeholders, RetryCount, CacheDuration and
        /// CacheType are only stored here and nothing in this stub reads them, whereas
        /// FFImageLoading uses them to size, show, retry and cache the image.
        /// </summary>
        public static readonly BindableProperty AspectProperty = BindableProperty.Create(nameof(Aspect), typeof(Aspect), typeof(CachedImage), Aspect.AspectFit);

        public static readonly BindableProperty DownsampleToViewSizeProperty = BindableProperty.Create(nameof(DownsampleToViewSize), typeof(bool), typeof(CachedImage), false);

        public static readonly BindableProperty DownsampleHeightProperty = BindableProperty.Create(nameof(DownsampleHeight), typeof(double), typeof(CachedImage), 0d);

        public static readonly BindableProperty LoadingPlaceholderProperty = BindableProperty.Create(nameof(LoadingPlaceholder), typeof(ImageSource), typeof(CachedImage), null);

        public static readonly BindableProperty ErrorPlaceholderProperty = BindableProperty.Create(nameof(ErrorPlaceholder), typeof(ImageSource), typeof(CachedImage), null);

        public static readonly BindableProperty RetryCountProperty = BindableProperty.Create(nameof(RetryCount), typeof(int), typeof(CachedImage), 3);

        public static readonly BindableProperty CacheDurationProperty = BindableProperty.Create(nameof(CacheDuration), typeof(TimeSpan?), typeof(CachedImage), null);

        public static readonly BindableProperty CacheTypeProperty = BindableProperty.Create(nameof(CacheType), typeof(CacheType?), typeof(CachedImage), null);

        public static readonly BindableProperty CacheKeyFactoryProperty = BindableProperty.Create(nameof(CacheKeyFactory), typeof(ICacheKeyFactory), typeof(CachedImage), null);

        public static readonly BindableProperty TransformationsProperty = BindableProperty.Create(nameof(Transformations), typeof(List<ITransformation>), typeof(CachedImage), null,
            defaultValueCreator: b => new List<ITransformation>());

        /// <summary>Raised when a load has ended, whether the source could be read or not.</summary>
        public event EventHandler<CachedImageEvents.FinishEventArgs> Finish;

        // The source whose load has run, so the same source is not loaded twice.
        ImageSource _loadedSource;
        object _loadedContext;

        [TypeConverter(typeof(ImageSourceConverter))]
        public ImageSource Source
        {
            get => (ImageSource)GetValue(SourceProperty);
            set => SetValue(SourceProperty, value);
        }

        public Aspect Aspect
        {
            get => (Aspect)GetValue(AspectProperty);
            set => SetValue(AspectProperty, value);
        }

        public bool DownsampleToViewSize
        {
            get => (bool)GetValue(DownsampleToViewSizeProperty);
            set => SetValue(DownsampleToViewSizeProperty, value);
        }

        public double DownsampleHeight
        {
            get => (double)GetValue(DownsampleHeightProperty);
            set => SetValue(DownsampleHeightProperty, value);
        }

        [TypeConverter(typeof(ImageSourceConverter))]
        public ImageSource LoadingPlaceholder
        {
            get => (ImageSource)GetValue(LoadingPlaceholderProperty);
            set => SetValue(LoadingPlaceholderProperty, value);
        }

        [TypeConverter(typeof(ImageSourceConverter))]
        public ImageSource ErrorPlaceholder
        {
            get => (ImageSource)GetValue(ErrorPlaceholderProperty);
            set => SetValue(ErrorPlaceholderProperty, value);
        }

        public int RetryCount
        {
            get => (int)GetValue(RetryCountProperty);
            set => SetValue(RetryCountProperty, value);
        }

        [TypeConverter(typeof(CacheDurationConverter))]
        public TimeSpan? CacheDuration
        {
            get => (TimeSpan?)GetValue(CacheDurationProperty);
            set => SetValue(CacheDurationProperty, value);
        }

        [TypeConverter(typeof(CacheTypeConverter))]
        public CacheType? CacheType
        {
            get => (CacheType?)GetValue(CacheTypeProperty);
            set => SetValue(CacheTypeProperty, value);
        }

        public ICacheKeyFactory CacheKeyFactory
        {
            get => (ICacheKeyFactory)GetValue(CacheKeyFactoryProperty);
            set => SetValue(CacheKeyFactoryProperty, value);
        }

        public List<ITransformation> Transformations
        {
            get => (List<ITransformation>)GetValue(TransformationsProperty);
            set => SetValue(TransformationsProperty, value);
        }

        void OnSourceChanged() => LoadIfStale();

        protected override void OnParentSet()
        {
            base.OnParentSet();
            LoadIfStale();
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            LoadIfStale();
        }

        /// <summary>
        /// An image loads once it stands in a visual tree, as a rendered image would, and again for a new source or a new
        /// binding context (the cache key factories read it).
        /// </summary>
        void LoadIfStale()
        {
            if (Parent != null && (!ReferenceEquals(_loadedSource, Source) || !ReferenceEquals(_loadedContext, BindingContext)))
                Load();
        }

        /// <summary>
        /// Load runs synchronously and raises Finish before it returns, inside the property change
        /// or parent change that called it, whereas FFImageLoading loads on a background task and
        /// raises Finish later.
        /// </summary>
        void Load()
        {
            var source = Source;
            _loadedSource = source;
            _loadedContext = BindingContext;
            if (source == null)
                return;

            var key = CacheKeyFactory?.GetKey(source, BindingContext) ?? Describe(source);
            if (Transformations.Count > 0)
                key += ";" + string.Join(";", Transformations.Select(t => t.Key));

            var success = false;
            try
            {
                success = CanRead(source);
            }
            catch (Exception)
            {
                success = false;
            }

            Finish?.Invoke(this, new CachedImageEvents.FinishEventArgs(key, success));
        }

        static string Describe(ImageSource source)
        {
            switch (source)
            {
                case FileImageSource file: return file.File;
                case UriImageSource uri: return uri.Uri?.ToString();
                case EmbeddedResourceImageSource embedded: return embedded.Uri?.ToString();
                default: return source.GetType().Name + ":" + source.GetHashCode();
            }
        }

        /// <summary>Reads what can be read here: streams and embedded resources; files by name; no network.</summary>
        static bool CanRead(ImageSource source)
        {
            switch (source)
            {
                case StreamImageSource streamSource:
                    if (streamSource.Stream == null)
                        return false;
                    // The stream is opened only to see that it is not null and is then disposed;
                    // no image is decoded, so bytes that FFImageLoading could not decode still
                    // count as a success here.
                    using (var stream = streamSource.Stream(CancellationToken.None).GetAwaiter().GetResult())
                        return stream != null;
                case FileImageSource file:
                    return !string.IsNullOrEmpty(file.File) && File.Exists(file.File);
                // A URI source counts as loaded whenever it has a Uri, because nothing is
                // downloaded here, whereas FFImageLoading fetches the image and reports failure
                // when the request fails.
                case UriImageSource uri:
                    return uri.Uri != null;
                default:
                    return false;
            }
        }
    }

    public static class CachedImageEvents
    {
        public class FinishEventArgs : EventArgs
        {
            public FinishEventArgs(string key, bool isSuccess)
            {
                Key = key;
                IsSuccess = isSuccess;
            }

            /// <summary>The cache key the image was loaded under.</summary>
            public string Key { get; }

            public bool IsSuccess { get; }
        }
    }
}
