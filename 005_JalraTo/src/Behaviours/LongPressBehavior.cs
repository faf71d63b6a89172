/*
 * A stopwatch is restarted on Pressed and stopped on Released, and its elapsed time picks which
 * command runs. The behavior copies the button's binding context on attach and again on every
 * change, so bindings on its three properties resolve against the same item as the button.
 */
using System;
using System.Diagnostics;
using System.Windows.Input;
using Xamarin.Forms;

namespace JalraTo.Behaviours
{
    /// <summary>
    /// Tells a short press of a button from a long one: a press held for a second or more runs
    /// CommandLong as it is let go, a shorter one runs Command. Both get CommandParameter.
    /// </summary>
    public class LongPressBehavior : Behavior<Button>
    {
        /// <summary>
        /// Threshold for a long press, which includes an exact second: 1.2 s runs CommandLong and
        /// 0.8 s runs Command.
        /// </summary>
        private static readonly TimeSpan LongPressTime = TimeSpan.FromSeconds(1);

        /// <summary>
        /// Bindable, so XAML can bind the commands to the binding context taken over from the
        /// button.
        /// </summary>
        public static readonly BindableProperty CommandProperty = BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(LongPressBehavior));
        public static readonly BindableProperty CommandLongProperty = BindableProperty.Create(nameof(CommandLong), typeof(ICommand), typeof(LongPressBehavior));
        public static readonly BindableProperty CommandParameterProperty = BindableProperty.Create(nameof(CommandParameter), typeof(object), typeof(LongPressBehavior));

        /// <summary>
        /// One stopwatch per behavior, timing the press in progress.
        /// </summary>
        private readonly Stopwatch _pressed = new Stopwatch();

        public ICommand Command
        {
            get => (ICommand)GetValue(CommandProperty);
            set => SetValue(CommandProperty, value);
        }

        public ICommand CommandLong
        {
            get => (ICommand)GetValue(CommandLongProperty);
            set => SetValue(CommandLongProperty, value);
        }

        public object CommandParameter
        {
            get => GetValue(CommandParameterProperty);
            set => SetValue(CommandParameterProperty, value);
        }

        protected override void OnAttachedTo(Button button)
        {
            base.OnAttachedTo(button);
            // The commands are bound to the button's item, so they follow its binding context.
            button.BindingContextChanged += OnButtonBindingContextChanged;
            button.Pressed += OnPressed;
            button.Released += OnReleased;
            // Taken now because BindingContextChanged only reports later changes.
            BindingContext = button.BindingContext;
        }

        protected override void OnDetachingFrom(Button button)
        {
            button.BindingContextChanged -= OnButtonBindingContextChanged;
            button.Pressed -= OnPressed;
            button.Released -= OnReleased;
            base.OnDetachingFrom(button);
        }

        private void OnButtonBindingContextChanged(object sender, EventArgs e)
        {
            BindingContext = ((Button)sender).BindingContext;
        }

        private void OnPressed(object sender, EventArgs e)
        {
            // Restart zeroes the time left by the previous press and starts counting again.
            _pressed.Restart();
        }

        private void OnReleased(object sender, EventArgs e)
        {
            _pressed.Stop();
            // The time is read after Stop, so it covers exactly press to release.
            var command = _pressed.Elapsed >= LongPressTime ? CommandLong : Command;
            // When the chosen command is null or can't run, nothing happens, and the other command
            // is not tried instead.
            if (command != null && command.CanExecute(CommandParameter))
            {
                command.Execute(CommandParameter);
            }
        }
    }
}
