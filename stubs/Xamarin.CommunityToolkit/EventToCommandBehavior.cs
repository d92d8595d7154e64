// Stand-in for the Xamarin.CommunityToolkit package, which NuGet does not serve here:
// EventToCommandBehavior, which runs a command when an event of the element it is attached to
// fires, and the mapping of the toolkit's XAML namespace to it.
using System;
using System.Reflection;
using System.Windows.Input;
using Xamarin.Forms;

[assembly: XmlnsDefinition("http://xamarin.com/schemas/2020/toolkit", "Xamarin.CommunityToolkit.Behaviors")]

namespace Xamarin.CommunityToolkit.Behaviors
{
    /// <summary>
    /// Executes <see cref="Command"/> whenever the event named by <see cref="EventName"/> fires on
    /// the element the behavior is attached to. The behavior takes the element's binding context,
    /// so the command can be bound to the element's view model.
    /// </summary>
    public class EventToCommandBehavior : Behavior<VisualElement>
    {
        /// <summary>
        /// The backing BindableProperty for the EventName property.
        /// </summary>
        public static readonly BindableProperty EventNameProperty =
            BindableProperty.Create(nameof(EventName), typeof(string), typeof(EventToCommandBehavior), null,
                propertyChanged: (bindable, oldValue, newValue) => ((EventToCommandBehavior)bindable).Subscribe());

        /// <summary>
        /// The backing BindableProperty for the Command property.
        /// </summary>
        public static readonly BindableProperty CommandProperty =
            BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(EventToCommandBehavior));

        private static readonly MethodInfo _onEventRaisedMethod =
            typeof(EventToCommandBehavior).GetTypeInfo().GetDeclaredMethod(nameof(OnEventRaised));

        private VisualElement _element;
        private EventInfo _eventInfo;
        private Delegate _handler;

        /// <summary>
        /// Name of the attached element's event that triggers the command.
        /// </summary>
        public string EventName
        {
            get => (string)GetValue(EventNameProperty);
            set => SetValue(EventNameProperty, value);
        }

        /// <summary>
        /// Command executed, if it can execute, each time the event fires.
        /// </summary>
        public ICommand Command
        {
            get => (ICommand)GetValue(CommandProperty);
            set => SetValue(CommandProperty, value);
        }

        protected override void OnAttachedTo(VisualElement bindable)
        {
            base.OnAttachedTo(bindable);
            _element = bindable;
            BindingContext = bindable.BindingContext;
            bindable.BindingContextChanged += OnElementBindingContextChanged;
            Subscribe();
        }

        protected override void OnDetachingFrom(VisualElement bindable)
        {
            Unsubscribe();
            bindable.BindingContextChanged -= OnElementBindingContextChanged;
            _element = null;
            BindingContext = null;
            base.OnDetachingFrom(bindable);
        }

        private void OnElementBindingContextChanged(object sender, EventArgs e)
        {
            BindingContext = _element.BindingContext;
        }

        private void Subscribe()
        {
            Unsubscribe();
            if (_element == null || string.IsNullOrEmpty(EventName))
                return;

            _eventInfo = _element.GetType().GetRuntimeEvent(EventName);
            _handler = _onEventRaisedMethod.CreateDelegate(_eventInfo.EventHandlerType, this);
            _eventInfo.AddEventHandler(_element, _handler);
        }

        private void Unsubscribe()
        {
            if (_eventInfo != null)
            {
                _eventInfo.RemoveEventHandler(_element, _handler);
                _eventInfo = null;
                _handler = null;
            }
        }

        private void OnEventRaised(object sender, EventArgs eventArgs)
        {
            var command = Command;
            if (command != null && command.CanExecute(null))
            {
                command.Execute(null);
            }
        }
    }
}
