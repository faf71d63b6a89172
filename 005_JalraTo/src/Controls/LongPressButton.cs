using System;
using System.Windows.Input;
using Xamarin.Forms;

namespace JalraTo.Controls
{
    /// <summary>
    /// A button that tells a tap from a long press, as a phone does: held down for LongPressTime
    /// it runs LongPressCommand, and the click that ends that press runs nothing; a shorter press
    /// runs Command. Both commands take CommandParameter.
    /// </summary>
    public class LongPressButton : Button
    {
        private static readonly TimeSpan LongPressTime = TimeSpan.FromMilliseconds(500);

        public static readonly BindableProperty LongPressCommandProperty = BindableProperty.Create(nameof(LongPressCommand), typeof(ICommand), typeof(LongPressButton));

        /// <summary>
        /// Stands in for Button's Command, which Button would run on every click, the one that
        /// ends a long press too.
        /// </summary>
        public static new readonly BindableProperty CommandProperty = BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(LongPressButton));

        private int _press;
        private bool _longPressed;

        public ICommand LongPressCommand
        {
            get => (ICommand)GetValue(LongPressCommandProperty);
            set => SetValue(LongPressCommandProperty, value);
        }

        public new ICommand Command
        {
            get => (ICommand)GetValue(CommandProperty);
            set => SetValue(CommandProperty, value);
        }

        public LongPressButton()
        {
            Pressed += OnPressed;
            Released += (sender, e) => _press++;
            Clicked += OnClicked;
        }

        private void OnPressed(object sender, EventArgs e)
        {
            var press = ++_press;
            _longPressed = false;
            Device.StartTimer(LongPressTime, () =>
            {
                // Still the same press, not yet let go.
                if (press == _press)
                {
                    _longPressed = true;
                    Run(LongPressCommand);
                }
                return false;
            });
        }

        private void OnClicked(object sender, EventArgs e)
        {
            if (_longPressed)
            {
                _longPressed = false;
                return;
            }
            Run(Command);
        }

        private void Run(ICommand command)
        {
            if (command != null && command.CanExecute(CommandParameter))
            {
                command.Execute(CommandParameter);
            }
        }
    }
}
