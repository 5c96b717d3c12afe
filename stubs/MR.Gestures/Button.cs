// Stand-in for MR.Gestures (not served by any registry): a Xamarin.Forms Button that also reports
// touch gestures through commands. The host raises the gestures with Tap and LongPress, in the order
// the library's gesture recognition raises them on a phone.
using System.Windows.Input;
using Xamarin.Forms;

namespace MR.Gestures
{
    /// <summary>
    /// A Button with commands for finger down, finger up and a long press.
    /// </summary>
    public class Button : Xamarin.Forms.Button
    {
        public static readonly BindableProperty DownCommandProperty =
            BindableProperty.Create(nameof(DownCommand), typeof(ICommand), typeof(Button), null);

        public static readonly BindableProperty UpCommandProperty =
            BindableProperty.Create(nameof(UpCommand), typeof(ICommand), typeof(Button), null);

        public static readonly BindableProperty LongPressingCommandProperty =
            BindableProperty.Create(nameof(LongPressingCommand), typeof(ICommand), typeof(Button), null);

        /// <summary>
        /// Executed when a finger touches the button.
        /// </summary>
        public ICommand DownCommand
        {
            get => (ICommand)this.GetValue(DownCommandProperty);
            set => this.SetValue(DownCommandProperty, value);
        }

        /// <summary>
        /// Executed when the finger leaves the button.
        /// </summary>
        public ICommand UpCommand
        {
            get => (ICommand)this.GetValue(UpCommandProperty);
            set => this.SetValue(UpCommandProperty, value);
        }

        /// <summary>
        /// Executed when the finger has stayed down long enough for a long press, before it is lifted.
        /// </summary>
        public ICommand LongPressingCommand
        {
            get => (ICommand)this.GetValue(LongPressingCommandProperty);
            set => this.SetValue(LongPressingCommandProperty, value);
        }

        /// <summary>
        /// A short tap: Down, Up, then the button's own Clicked and Command. Nothing when disabled.
        /// </summary>
        public void Tap()
        {
            if (!this.IsEnabled)
            {
                return;
            }

            this.SendPressed();
            Raise(this.DownCommand);
            this.SendReleased();
            Raise(this.UpCommand);
            this.SendClicked();
        }

        /// <summary>
        /// A long press: Down, LongPressing, then Up; a long press is not a click. Nothing when disabled.
        /// </summary>
        public void LongPress()
        {
            if (!this.IsEnabled)
            {
                return;
            }

            this.SendPressed();
            Raise(this.DownCommand);
            Raise(this.LongPressingCommand);
            this.SendReleased();
            Raise(this.UpCommand);
        }

        private static void Raise(ICommand command)
        {
            if (command != null && command.CanExecute(null))
            {
                command.Execute(null);
            }
        }
    }
}
