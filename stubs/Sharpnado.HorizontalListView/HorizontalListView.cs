// Stand-in for Sharpnado.HorizontalListView.RenderedViews.HorizontalListView and DraggableViewCell: a list that
// makes one view per item of its ItemsSource from its ItemTemplate, laid out in a row or in a column.
using System.Collections;
using System.Collections.Specialized;
using System.Windows.Input;
using Xamarin.Forms;

namespace Sharpnado.HorizontalListView.RenderedViews
{
    public enum HorizontalListViewLayout
    {
        Linear,
        Vertical
    }

    /// <summary>The cell an item template makes; its View is what the list shows.</summary>
    public class DraggableViewCell : ViewCell
    {
    }

    public class HorizontalListView : ContentView
    {
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(HorizontalListView), null,
            propertyChanged: (b, o, n) => ((HorizontalListView)b).OnItemsSourceChanged((IEnumerable)o, (IEnumerable)n));

        public static readonly BindableProperty ItemTemplateProperty = BindableProperty.Create(nameof(ItemTemplate), typeof(DataTemplate), typeof(HorizontalListView), null,
            propertyChanged: (b, o, n) => ((HorizontalListView)b).Build());

        public static readonly BindableProperty ItemWidthProperty = BindableProperty.Create(nameof(ItemWidth), typeof(int), typeof(HorizontalListView), 100,
            propertyChanged: (b, o, n) => ((HorizontalListView)b).Build());

        public static readonly BindableProperty ItemHeightProperty = BindableProperty.Create(nameof(ItemHeight), typeof(int), typeof(HorizontalListView), 100,
            propertyChanged: (b, o, n) => ((HorizontalListView)b).Build());

        public static readonly BindableProperty CollectionPaddingProperty = BindableProperty.Create(nameof(CollectionPadding), typeof(Thickness), typeof(HorizontalListView), default(Thickness),
            propertyChanged: (b, o, n) => ((HorizontalListView)b)._items.Padding = (Thickness)n);

        public static readonly BindableProperty ListLayoutProperty = BindableProperty.Create(nameof(ListLayout), typeof(HorizontalListViewLayout), typeof(HorizontalListView), HorizontalListViewLayout.Linear,
            propertyChanged: (b, o, n) => ((HorizontalListView)b).Build());

        /// <summary>
        /// This stub never changes CurrentIndex, so a binding sees only what was set from outside;
        /// the Sharpnado list updates it as the user scrolls.
        /// </summary>
        public static readonly BindableProperty CurrentIndexProperty = BindableProperty.Create(nameof(CurrentIndex), typeof(int), typeof(HorizontalListView), -1, BindingMode.TwoWay);

        /// <summary>
        /// EnableDragAndDrop and the two drag commands are only stored here and never acted on; in
        /// the Sharpnado list, when drag and drop is on, a long press lets the user drag an item to
        /// reorder it, and the list runs these commands when dragging starts and ends.
        /// </summary>
        public static readonly BindableProperty EnableDragAndDropProperty = BindableProperty.Create(nameof(EnableDragAndDrop), typeof(bool), typeof(HorizontalListView), false);

        public static readonly BindableProperty DragAndDropStartedCommandProperty = BindableProperty.Create(nameof(DragAndDropStartedCommand), typeof(ICommand), typeof(HorizontalListView), null);

        public static readonly BindableProperty DragAndDropEndedCommandProperty = BindableProperty.Create(nameof(DragAndDropEndedCommand), typeof(ICommand), typeof(HorizontalListView), null);

        readonly StackLayout _items = new StackLayout { Spacing = 0 };

        public HorizontalListView()
        {
            Content = new ScrollView { Content = _items };
            Build();
        }

        public IEnumerable ItemsSource
        {
            get => (IEnumerable)GetValue(ItemsSourceProperty);
            set => SetValue(ItemsSourceProperty, value);
        }

        public DataTemplate ItemTemplate
        {
            get => (DataTemplate)GetValue(ItemTemplateProperty);
            set => SetValue(ItemTemplateProperty, value);
        }

        public int ItemWidth
        {
            get => (int)GetValue(ItemWidthProperty);
            set => SetValue(ItemWidthProperty, value);
        }

        public int ItemHeight
        {
            get => (int)GetValue(ItemHeightProperty);
            set => SetValue(ItemHeightProperty, value);
        }

        public Thickness CollectionPadding
        {
            get => (Thickness)GetValue(CollectionPaddingProperty);
            set => SetValue(CollectionPaddingProperty, value);
        }

        public HorizontalListViewLayout ListLayout
        {
            get => (HorizontalListViewLayout)GetValue(ListLayoutProperty);
            set => SetValue(ListLayoutProperty, value);
        }

        public int CurrentIndex
        {
            get => (int)GetValue(CurrentIndexProperty);
            set => SetValue(CurrentIndexProperty, value);
        }

        public bool EnableDragAndDrop
        {
            get => (bool)GetValue(EnableDragAndDropProperty);
            set => SetValue(EnableDragAndDropProperty, value);
        }

        public ICommand DragAndDropStartedCommand
        {
            get => (ICommand)GetValue(DragAndDropStartedCommandProperty);
            set => SetValue(DragAndDropStartedCommandProperty, value);
        }

        public ICommand DragAndDropEndedCommand
        {
            get => (ICommand)GetValue(DragAndDropEndedCommandProperty);
            set => SetValue(DragAndDropEndedCommandProperty, value);
        }

        void OnItemsSourceChanged(IEnumerable oldSource, IEnumerable newSource)
        {
            if (oldSource is INotifyCollectionChanged oldObservable)
                oldObservable.CollectionChanged -= OnCollectionChanged;
            if (newSource is INotifyCollectionChanged newObservable)
                newObservable.CollectionChanged += OnCollectionChanged;
            Build();
        }

        void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e) => Build();

        /// <summary>
        /// Here each change of ItemsSource, template, item size or layout, and each collection
        /// change notice, clears and rebuilds all item views; the Sharpnado list hands its items to
        /// a native list that recycles cells.
        /// </summary>
        void Build()
        {
            var vertical = ListLayout == HorizontalListViewLayout.Vertical;
            _items.Orientation = vertical ? StackOrientation.Vertical : StackOrientation.Horizontal;
            ((ScrollView)Content).Orientation = vertical ? ScrollOrientation.Vertical : ScrollOrientation.Horizontal;
            _items.Children.Clear();

            if (ItemsSource == null || ItemTemplate == null)
                return;

            foreach (var item in ItemsSource)
            {
                var template = ItemTemplate is DataTemplateSelector selector ? selector.SelectTemplate(item, this) : ItemTemplate;
                var content = template.CreateContent();
                View view;
                if (content is ViewCell cell)
                {
                    cell.BindingContext = item;
                    view = cell.View;
                }
                else
                {
                    view = (View)content;
                }
                if (view == null)
                    continue;

                view.BindingContext = item;
                view.HeightRequest = ItemHeight;
                if (!vertical)
                    view.WidthRequest = ItemWidth;
                _items.Children.Add(view);
            }
        }
    }
}
