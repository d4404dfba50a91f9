// Stand-in for the behaviors of Xamarin.Forms.GoogleMaps.Bindings: they bind a view model's pins, circles,
// polylines and region to a Map, and turn pin clicks into a command.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Windows.Input;

namespace Xamarin.Forms.GoogleMaps.Bindings
{
    /// <summary>Behaviors take no BindingContext of their own: each follows the map it is attached to.</summary>
    public abstract class MapBehavior : Behavior<Map>
    {
        /// <summary>The map attached to, or null; set once the behavior has taken the map's BindingContext.</summary>
        protected Map AssociatedMap { get; private set; }

        protected override void OnAttachedTo(Map map)
        {
            base.OnAttachedTo(map);
            BindingContext = map.BindingContext;
            map.BindingContextChanged += OnMapBindingContextChanged;
            AssociatedMap = map;
        }

        protected override void OnDetachingFrom(Map map)
        {
            map.BindingContextChanged -= OnMapBindingContextChanged;
            AssociatedMap = null;
            base.OnDetachingFrom(map);
        }

        void OnMapBindingContextChanged(object sender, System.EventArgs e) => BindingContext = ((Map)sender).BindingContext;
    }

    /// <summary>Keeps one of the map's lists equal to the bound collection, following the collection's changes.</summary>
    public abstract class BindingCollectionBehavior<T> : MapBehavior
    {
        public static readonly BindableProperty ValueProperty = BindableProperty.Create(nameof(Value), typeof(ObservableCollection<T>), typeof(BindingCollectionBehavior<T>), null,
            propertyChanged: (b, o, n) => ((BindingCollectionBehavior<T>)b).OnValueChanged((ObservableCollection<T>)o, (ObservableCollection<T>)n));

        readonly System.Func<Map, IList<T>> _target;

        protected BindingCollectionBehavior(System.Func<Map, IList<T>> target) => _target = target;

        public ObservableCollection<T> Value
        {
            get => (ObservableCollection<T>)GetValue(ValueProperty);
            set => SetValue(ValueProperty, value);
        }

        protected override void OnAttachedTo(Map map)
        {
            base.OnAttachedTo(map);
            Sync();
        }

        void OnValueChanged(ObservableCollection<T> oldValue, ObservableCollection<T> newValue)
        {
            if (oldValue != null)
                oldValue.CollectionChanged -= OnCollectionChanged;
            if (newValue != null)
                newValue.CollectionChanged += OnCollectionChanged;
            Sync();
        }

        void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e) => Sync();

        void Sync()
        {
            if (AssociatedMap == null)
                return;
            var target = _target(AssociatedMap);
            target.Clear();
            if (Value == null)
                return;
            foreach (var item in Value)
                target.Add(item);
        }
    }

    public class BindingPinsBehavior : BindingCollectionBehavior<Pin>
    {
        public BindingPinsBehavior() : base(map => map.Pins) { }
    }

    public class BindingCirclesBehavior : BindingCollectionBehavior<Circle>
    {
        public BindingCirclesBehavior() : base(map => map.Circles) { }
    }

    public class BindingPolylinesBehavior : BindingCollectionBehavior<Polyline>
    {
        public BindingPolylinesBehavior() : base(map => map.Polylines) { }
    }

    /// <summary>Moves the map to the bound region whenever it changes.</summary>
    public class UpdateRegionBehavior : MapBehavior
    {
        public static readonly BindableProperty RegionProperty = BindableProperty.Create(nameof(Region), typeof(MapSpan), typeof(UpdateRegionBehavior), null,
            propertyChanged: (b, o, n) => ((UpdateRegionBehavior)b).MoveToRegion());

        public static readonly BindableProperty AnimatedProperty = BindableProperty.Create(nameof(Animated), typeof(bool), typeof(UpdateRegionBehavior), false);

        public MapSpan Region
        {
            get => (MapSpan)GetValue(RegionProperty);
            set => SetValue(RegionProperty, value);
        }

        public bool Animated
        {
            get => (bool)GetValue(AnimatedProperty);
            set => SetValue(AnimatedProperty, value);
        }

        protected override void OnAttachedTo(Map map)
        {
            base.OnAttachedTo(map);
            MoveToRegion();
        }

        void MoveToRegion()
        {
            if (AssociatedMap != null && Region != null)
                AssociatedMap.MoveToRegion(Region, Animated);
        }
    }

    /// <summary>Runs the bound command when the map raises its event; the event args are the command parameter.</summary>
    public abstract class EventToCommandBehaviorBase : MapBehavior
    {
        public static readonly BindableProperty CommandProperty = BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(EventToCommandBehaviorBase), null);

        public ICommand Command
        {
            get => (ICommand)GetValue(CommandProperty);
            set => SetValue(CommandProperty, value);
        }

        protected void ExecuteCommand(object parameter)
        {
            if (Command != null && Command.CanExecute(parameter))
                Command.Execute(parameter);
        }
    }

    public class PinClickedToCommandBehavior : EventToCommandBehaviorBase
    {
        protected override void OnAttachedTo(Map map)
        {
            base.OnAttachedTo(map);
            map.PinClicked += OnPinClicked;
        }

        protected override void OnDetachingFrom(Map map)
        {
            map.PinClicked -= OnPinClicked;
            base.OnDetachingFrom(map);
        }

        void OnPinClicked(object sender, PinClickedEventArgs e) => ExecuteCommand(e);
    }

    /// <summary>Created by a view model as a request object; nothing reads it.</summary>
    public class MoveToRegionRequest
    {
    }
}
