/*
 * Connects one named event of a view to an ICommand through reflection. When the behaviour is
 * attached, it finds the event on the view's runtime type by name. It builds a delegate of that
 * event's own handler type, bound to the private OnEvent, and subscribes it. Detaching removes
 * that same stored delegate. OnEvent hands the raw event arguments to Command, but only when
 * CanExecute accepts them.
 */
using System;
using System.Reflection;
using System.Windows.Input;
using PriteTia.Views.Touchables;
using Xamarin.Forms;

namespace PriteTia.Behaviours
{
    /// <summary>
    /// Runs Command, with the event's arguments as its parameter, each time the attached view
    /// raises the event named EventName.
    /// </summary>
    public class EventToCommandBehaviour : BindableBehaviour<View>
    {
        public static readonly BindableProperty EventNameProperty =
            BindableProperty.Create(nameof(EventName), typeof(string), typeof(EventToCommandBehaviour));

        public static readonly BindableProperty CommandProperty =
            BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(EventToCommandBehaviour));

        private EventInfo _eventInfo;
        private Delegate _handler;

        public string EventName
        {
            get => (string)GetValue(EventNameProperty);
            set => SetValue(EventNameProperty, value);
        }

        public ICommand Command
        {
            get => (ICommand)GetValue(CommandProperty);
            set => SetValue(CommandProperty, value);
        }

        protected override void OnAttachedTo(View bindable)
        {
            base.OnAttachedTo(bindable);
            // EventName is read only here, at attach time, so it has to be set before the
            // behaviour is attached; changing it afterwards does not move the subscription.
            _eventInfo = bindable.GetType().GetRuntimeEvent(EventName);
            // OnEvent takes (object, EventArgs), so it can be bound to any handler type whose
            // arguments derive from EventArgs, such as EventHandler<FocusEventArgs>. The NonPublic
            // | Instance flags are needed because OnEvent is private.
            _handler = Delegate.CreateDelegate(_eventInfo.EventHandlerType, this, GetType().GetMethod(nameof(OnEvent), BindingFlags.NonPublic | BindingFlags.Instance));
            _eventInfo.AddEventHandler(bindable, _handler);
        }

        protected override void OnDetachingFrom(View bindable)
        {
            // Removal only works with the same delegate instance that was added, which is why
            // _handler is kept from attach time.
            _eventInfo.RemoveEventHandler(bindable, _handler);
            base.OnDetachingFrom(bindable);
        }

        private void OnEvent(object sender, EventArgs e)
        {
            // Comparing with true makes a null Command a no-op instead of a null dereference.
            if (Command?.CanExecute(e) == true)
                Command.Execute(e);
        }
    }
}
