/*
 * Runs a bottom sheet as a three-state machine. ShowCollapsedPanel, ShowExpandedPanel and
 * HidePanel all lead into SetState, which sets the visibility of the panel and the body. Only on a
 * real change does SetState run the bound command and raise the event. Setting TitleView or
 * BodyView adds that view as a child. Sizing takes two steps in order: SetPanelRatio picks the
 * ratio from the parent's current shape, then UpdateLayoutOrientation applies it using the width
 * and navigation bar height the caller passes.
 */
using System;
using System.Windows.Input;
using PriteTia.Interaction;
using PriteTia.Interfaces;
using Xamarin.Forms;

namespace PriteTia.CustomControls
{
    /// <summary>
    /// The bottom sheet over a map: hidden, collapsed (TitleView only) or expanded (TitleView
    /// over BodyView, which then takes the panel ratio of the height left under the navigation
    /// bar). A tap on the title toggles collapsed and expanded. Each change runs the matching
    /// state command and raises WhenSlidingPanelStateChanged.
    /// </summary>
    public class SlidingUpPanel : StackLayout, ISlidingPanel
    {
        public static readonly BindableProperty HiddenCommandProperty =
            BindableProperty.Create(nameof(HiddenCommand), typeof(ICommand), typeof(SlidingUpPanel));

        public static readonly BindableProperty CollapsedCommandProperty =
            BindableProperty.Create(nameof(CollapsedCommand), typeof(ICommand), typeof(SlidingUpPanel));

        public static readonly BindableProperty ExpandedCommandProperty =
            BindableProperty.Create(nameof(ExpandedCommand), typeof(ICommand), typeof(SlidingUpPanel));

        private View _titleView;
        private View _bodyView;
        /// <summary>
        /// The share of the height under the navigation bar that the title and body take together;
        /// SetPanelRatio switches it between 0.7 and 1.
        /// </summary>
        private double _panelRatio = 0.7;

        public SlidingUpPanel()
        {
            Spacing = 0;
            VerticalOptions = LayoutOptions.End;
            // The panel starts hidden before any state has been set.
            IsVisible = false;
        }

        public event EventHandler<StateChangedEventArgs> WhenSlidingPanelStateChanged;

        public SlidingPanelState CurrentState { get; private set; }

        public ICommand HiddenCommand
        {
            get => (ICommand)GetValue(HiddenCommandProperty);
            set => SetValue(HiddenCommandProperty, value);
        }

        public ICommand CollapsedCommand
        {
            get => (ICommand)GetValue(CollapsedCommandProperty);
            set => SetValue(CollapsedCommandProperty, value);
        }

        public ICommand ExpandedCommand
        {
            get => (ICommand)GetValue(ExpandedCommandProperty);
            set => SetValue(ExpandedCommandProperty, value);
        }

        public View TitleView
        {
            get => _titleView;
            set
            {
                _titleView = value;
                var tap = new TapGestureRecognizer();
                tap.Tapped += (sender, e) =>
                {
                    // Only an expanded panel collapses on a tap; a collapsed or hidden panel
                    // expands.
                    if (CurrentState == SlidingPanelState.Expanded)
                        ShowCollapsedPanel(250);
                    else
                        ShowExpandedPanel(250);
                };
                value.GestureRecognizers.Add(tap);
                // Index 0 keeps the title above the body, whichever of the two is set first.
                Children.Insert(0, value);
            }
        }

        public View BodyView
        {
            get => _bodyView;
            set
            {
                _bodyView = value;
                // The body stays hidden until SetState expands the panel.
                value.IsVisible = false;
                Children.Add(value);
            }
        }

        public double TitleViewHeightRequest
        {
            // This reads the title view, so TitleView must be set before this property is used or
            // before UpdateLayoutOrientation runs with a body.
            get => _titleView.HeightRequest;
            set => _titleView.HeightRequest = value;
        }

        public void ShowCollapsedPanel(uint length) => SetState(SlidingPanelState.Collapsed);

        public void ShowExpandedPanel(uint length) => SetState(SlidingPanelState.Expanded);

        public void HidePanel(uint length) => SetState(SlidingPanelState.Hidden);

        /// <summary>
        /// The expanded body takes most of a portrait screen and all of a landscape one.
        /// </summary>
        public void SetPanelRatio()
        {
            // Call this before UpdateLayoutOrientation so the layout uses the ratio for the new
            // orientation.
            _panelRatio = Parent is VisualElement parent && parent.Width > parent.Height ? 1d : 0.7d;
        }

        /// <summary>
        /// Sizes the body to the panel ratio of the height under the navigation bar; in landscape
        /// the panel keeps to half the width.
        /// </summary>
        public void UpdateLayoutOrientation(double width, double navigationBarHeight)
        {
            // A parent with no positive height has not been laid out yet, so nothing is sized.
            if (!(Parent is VisualElement parent) || parent.Height <= 0)
                return;

            var isLandscape = width > parent.Height;
            WidthRequest = isLandscape ? width / 2 : width;
            HorizontalOptions = isLandscape ? LayoutOptions.Start : LayoutOptions.Fill;
            // For example, a parent 800 high with a 100 navigation bar, ratio 0.7 and a 60 title
            // gives (800 - 100) * 0.7 - 60 = 430; Math.Max stops a tall title from making the
            // height negative.
            if (_bodyView != null)
                _bodyView.HeightRequest = Math.Max(0, (parent.Height - navigationBarHeight) * _panelRatio - TitleViewHeightRequest);
        }

        private void SetState(SlidingPanelState state)
        {
            // Visibility is set before the equality check, so repeating the current state still
            // reapplies it, for example to a body added after the last change.
            IsVisible = state != SlidingPanelState.Hidden;
            if (_bodyView != null)
                _bodyView.IsVisible = state == SlidingPanelState.Expanded;

            if (CurrentState == state)
                return;

            CurrentState = state;
            var command = state == SlidingPanelState.Hidden ? HiddenCommand
                : state == SlidingPanelState.Collapsed ? CollapsedCommand
                : ExpandedCommand;
            // A command that is unbound or returns false from CanExecute(null) is skipped, but the
            // event is still raised.
            if (command?.CanExecute(null) == true)
                command.Execute(null);
            WhenSlidingPanelStateChanged?.Invoke(this, new StateChangedEventArgs { State = state });
        }
    }
}
