// Stand-in for the behaviors of Xamarin.Forms.GoogleMaps.Bindings: they bind a view model's pins, circles,
// polylines and region to a Map, and turn pin clicks into a command.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Windows.Input;

namespace Xamarin.Forms.GoogleMaps.Bindings
{
    /// <summary>Behaviors take no BindingContext of their own: each follows the map it is attached to.</summary>
    internal static class MapBehaviorContext
    {
        public static void Attach(Behavior behavior, Map map)
        {
            behavior.BindingContext = map.BindingContext;
            map.BindingContextChanged += (sender, e) => behavior.BindingContext = ((Map)sender).BindingContext;
        }
    }

    /// <summary>Keeps a list of the map equal to a bound collection, following the collection's changes.</summary>
    internal sealed class CollectionSync<T>
    {
        readonly System.Func<Map, IList<T>> _target;
        Map _map;
        ObservableCollection<T> _source;

        public CollectionSync(System.Func<Map, IList<T>> target)
        {
            _target = target;
        }

        public void Attach(Map map)
        {
            _map = map;
            Sync();
        }

        public void Detach()
        {
            SetSource(null);
            _map = null;
        }

        public void SetSource(ObservableCollection<T> source)
        {
            if (_source != null)
                _source.CollectionChanged -= OnCollectionChanged;
            _source = source;
            if (_source != null)
                _source.CollectionChanged += OnCollectionChanged;
            Sync();
        }

        void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e) => Sync();

        void Sync()
        {
            if (_map == null)
                return;
            var target = _target(_map);
            target.Clear();
            if (_source == null)
                return;
            foreach (var item in _source)
                target.Add(item);
        }
    }

    public class BindingPinsBehavior : Behavior<Map>
    {
        public static readonly BindableProperty ValueProperty = BindableProperty.Create(nameof(Value), typeof(ObservableCollection<Pin>), typeof(BindingPinsBehavior), null,
            propertyChanged: (b, o, n) => ((BindingPinsBehavior)b)._sync.SetSource((ObservableCollection<Pin>)n));

        readonly CollectionSync<Pin> _sync = new CollectionSync<Pin>(map => map.Pins);

        public ObservableCollection<Pin> Value
        {
            get => (ObservableCollection<Pin>)GetValue(ValueProperty);
            set => SetValue(ValueProperty, value);
        }

        protected override void OnAttachedTo(Map map)
        {
            base.OnAttachedTo(map);
            MapBehaviorContext.Attach(this, map);
            _sync.Attach(map);
            _sync.SetSource(Value);
        }

        protected override void OnDetachingFrom(Map map)
        {
            _sync.Detach();
            base.OnDetachingFrom(map);
        }
    }

    public class BindingCirclesBehavior : Behavior<Map>
    {
        public static readonly BindableProperty ValueProperty = BindableProperty.Create(nameof(Value), typeof(ObservableCollection<Circle>), typeof(BindingCirclesBehavior), null,
            propertyChanged: (b, o, n) => ((BindingCirclesBehavior)b)._sync.SetSource((ObservableCollection<Circle>)n));

        readonly CollectionSync<Circle> _sync = new CollectionSync<Circle>(map => map.Circles);

        public ObservableCollection<Circle> Value
        {
            get => (ObservableCollection<Circle>)GetValue(ValueProperty);
            set => SetValue(ValueProperty, value);
        }

        protected override void OnAttachedTo(Map map)
        {
            base.OnAttachedTo(map);
            MapBehaviorContext.Attach(this, map);
            _sync.Attach(map);
            _sync.SetSource(Value);
        }

        protected override void OnDetachingFrom(Map map)
        {
            _sync.Detach();
            base.OnDetachingFrom(map);
        }
    }

    public class BindingPolylinesBehavior : Behavior<Map>
    {
        public static readonly BindableProperty ValueProperty = BindableProperty.Create(nameof(Value), typeof(ObservableCollection<Polyline>), typeof(BindingPolylinesBehavior), null,
            propertyChanged: (b, o, n) => ((BindingPolylinesBehavior)b)._sync.SetSource((ObservableCollection<Polyline>)n));

        readonly CollectionSync<Polyline> _sync = new CollectionSync<Polyline>(map => map.Polylines);

        public ObservableCollection<Polyline> Value
        {
            get => (ObservableCollection<Polyline>)GetValue(ValueProperty);
            set => SetValue(ValueProperty, value);
        }

        protected override void OnAttachedTo(Map map)
        {
            base.OnAttachedTo(map);
            MapBehaviorContext.Attach(this, map);
            _sync.Attach(map);
            _sync.SetSource(Value);
        }

        protected override void OnDetachingFrom(Map map)
        {
            _sync.Detach();
            base.OnDetachingFrom(map);
        }
    }

    /// <summary>Moves the map to the bound region whenever it changes.</summary>
    public class UpdateRegionBehavior : Behavior<Map>
    {
        public static readonly BindableProperty RegionProperty = BindableProperty.Create(nameof(Region), typeof(MapSpan), typeof(UpdateRegionBehavior), null,
            propertyChanged: (b, o, n) => ((UpdateRegionBehavior)b).MoveToRegion());

        public static readonly BindableProperty AnimatedProperty = BindableProperty.Create(nameof(Animated), typeof(bool), typeof(UpdateRegionBehavior), false);

        Map _map;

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
            _map = map;
            MapBehaviorContext.Attach(this, map);
            MoveToRegion();
        }

        protected override void OnDetachingFrom(Map map)
        {
            _map = null;
            base.OnDetachingFrom(map);
        }

        void MoveToRegion()
        {
            if (_map != null && Region != null)
                _map.MoveToRegion(Region, Animated);
        }
    }

    /// <summary>Runs the bound command when the map raises its event; the event args are the command parameter.</summary>
    public abstract class EventToCommandBehaviorBase : Behavior<Map>
    {
        public static readonly BindableProperty CommandProperty = BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(EventToCommandBehaviorBase), null);

        public ICommand Command
        {
            get => (ICommand)GetValue(CommandProperty);
            set => SetValue(CommandProperty, value);
        }

        protected override void OnAttachedTo(Map map)
        {
            base.OnAttachedTo(map);
            MapBehaviorContext.Attach(this, map);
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
