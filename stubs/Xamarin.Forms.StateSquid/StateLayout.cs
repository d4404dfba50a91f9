// Stand-in for Xamarin.Forms.StateSquid: the State enum, and StateLayout's attached CurrentState and StateViews,
// which show a layout's StateView for the current state in place of its own children.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Xamarin.Forms.StateSquid
{
    /// <summary>
    /// There are no Empty or Custom members, both of which StateSquid's State has, so custom state
    /// keys cannot be expressed with this stub.
    /// </summary>
    public enum State
    {
        None,
        Loading,
        Saving,
        Success,
        Error
    }

    /// <summary>What a layout shows while its current state is this view's StateKey.</summary>
    public class StateView : ContentView
    {
        public static readonly BindableProperty StateKeyProperty = BindableProperty.Create(nameof(StateKey), typeof(State), typeof(StateView), State.None);

        public State StateKey
        {
            get => (State)GetValue(StateKeyProperty);
            set => SetValue(StateKeyProperty, value);
        }
    }

    public static class StateLayout
    {
        public static readonly BindableProperty CurrentStateProperty = BindableProperty.CreateAttached("CurrentState", typeof(State), typeof(StateLayout), State.None,
            propertyChanged: (b, o, n) => Show(b as Layout<View>, (State)n));

        public static readonly BindableProperty StateViewsProperty = BindableProperty.CreateAttached("StateViews", typeof(IList<StateView>), typeof(StateLayout), null,
            defaultValueCreator: b => new ObservableCollection<StateView>());

        // The layout's own children while a state view stands in their place.
        static readonly BindableProperty OwnChildrenProperty = BindableProperty.CreateAttached("OwnChildren", typeof(List<View>), typeof(StateLayout), null);

        public static State GetCurrentState(BindableObject b) => (State)b.GetValue(CurrentStateProperty);

        public static void SetCurrentState(BindableObject b, State value) => b.SetValue(CurrentStateProperty, value);

        public static IList<StateView> GetStateViews(BindableObject b) => (IList<StateView>)b.GetValue(StateViewsProperty);

        public static void SetStateViews(BindableObject b, IList<StateView> value) => b.SetValue(StateViewsProperty, value);

        static void Show(Layout<View> layout, State state)
        {
            if (layout == null)
                return;

            var own = (List<View>)layout.GetValue(OwnChildrenProperty);
            var stateView = state == State.None ? null : GetStateViews(layout).FirstOrDefault(v => v.StateKey == state);

            if (stateView == null)
            {
                if (own == null)
                    return;
                layout.Children.Clear();
                foreach (var child in own)
                    layout.Children.Add(child);
                layout.ClearValue(OwnChildrenProperty);
                return;
            }

            if (own == null)
                layout.SetValue(OwnChildrenProperty, layout.Children.ToList());
            layout.Children.Clear();
            layout.Children.Add(stateView);
        }
    }
}
