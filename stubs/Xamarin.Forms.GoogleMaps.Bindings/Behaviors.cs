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

    /// <summary>Keeps one of the map's lists equal to the bound collection.</summary>
    public abstract class BindingCollectionBehavior<T> : Behavior<Map>
    {
        public static readonly BindableProperty ValueProperty = BindableProperty.Create(nameof(Value), typeof(ObservableCollection<T>), typeof(BindingCollectionBehavior<T>), null,
            propertyChanged: (b, o, n) => ((BindingCollectionBehavior<T>)b)._sync.SetSource((ObservableCollection<T>)n));

        readonly CollectionSync<T> _sync;

        protected BindingCollectionBehavior(System.Func<Map, IList<T>> target) => _sync = new CollectionSync<T>(target);

        public ObservableCollection<T> Value
        {
            get => (ObservableCollection<T>)GetValue(ValueProperty);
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
