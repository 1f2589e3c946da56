/*
 * Settings cell with a slider and a label showing the slider's value, rounded to a whole number,
 * in a format string. The slider's ValueChanged is re-raised through the cell's own event. The
 * cell subscribes to that event itself to refresh the label. Setters for value, range, label text
 * and enabled state post their work to the main thread, so a read right after a set can still
 * return the old value.
 */
using System;
using Xamarin.Forms;

namespace GalreBex
{
    public class SliderCell : SettingCell
    {
        public event EventHandler<ValueChangedEventArgs> ValueChanged
        {
            add
            {
                // The slider's one handler re-raises with this cell as sender, so the handler
                // never sees the Slider itself.
                valueChanged += value;
            }
            remove
            {
                valueChanged -= value;
            }
        }
        /// <summary>
        /// Backing delegate for ValueChanged; it is null while nothing is subscribed, hence the
        /// ?.Invoke in the slider handler.
        /// </summary>
        private EventHandler<ValueChangedEventArgs> valueChanged;

        protected Label CurrentLabel;
        protected StackLayout ValueTextLayout;
        protected Slider Control;

        public string CurrentValueString
        {
            get 
            {
                return CurrentLabel.Text;
            }
            private set
            {
                Device.BeginInvokeOnMainThread(() => { CurrentLabel.Text = value; });
            }
        }
        public double CurrentValue
        {
            get 
            {
                return Control.Value;
            }
            set
            {
                Device.BeginInvokeOnMainThread(() => { Control.Value = value; });
            }
        }
        public double Maximum
        {
            get
            {
                return Control.Maximum;
            }
            set
            {
                Device.BeginInvokeOnMainThread(() => { Control.Maximum = value; });
            }
        }
        public double Minimum
        {
            get
            {
                return Control.Minimum;
            }
            set
            {
                Device.BeginInvokeOnMainThread(() => { Control.Minimum = value; });
            }
        }

        private string _CurrentValueFormat = "-> {0} <-";
        public string CurrentValueFormat
        {
            get
            {
                return _CurrentValueFormat;
            }
            set
            {
                // Assigning the same format does nothing; a new one re-renders the label from the
                // current value.
                if (_CurrentValueFormat != value)
                {
                    _CurrentValueFormat = value;
                    OnValueChanged();
                }
            }
        }

        public SliderCell() : base()
        {
            Control = new Slider();
            Control.ValueChanged += (sender, e) => valueChanged?.Invoke(this, e);
            Control.HorizontalOptions = LayoutOptions.FillAndExpand;
            Control.BackgroundColor = Color.Transparent;
            Control.MinimumTrackColor = Color.Accent;
            Control.MaximumTrackColor = Color.Gray;
            Control.Margin = new Thickness(0,5,0,0);
            Control.ScaleY = 3.0;
            Control.ScaleX = 1.075;
            
            CurrentLabel = new Label() { FontSize = 14, TextColor = DescriptionColor };
            CurrentLabel.HorizontalOptions = LayoutOptions.EndAndExpand;

            // Added in the constructor, so it runs before any handler a caller subscribes later.
            ValueChanged += OnValueChanged;

            this.TextLayout.Children.Add(Control);
            this.TextLayout.Children.Add(CurrentLabel);

            Initialize();
        }

        protected void OnValueChanged(object sender = null, ValueChangedEventArgs args = null)
        {
            // Without args, as after a format change, the slider's own value is used. Math.Round
            // rounds halves to even by default, so with the default format 2.5 shows as "-> 2 <-"
            // and 3.5 as "-> 4 <-".
            double roundValue = Math.Round(args?.NewValue ?? CurrentValue);
            CurrentValueString = String.Format(CurrentValueFormat, roundValue);
        }
        /// <summary>
        /// Base state changes first, then the slider is disabled on the main thread.
        /// </summary>
        protected override void SetDisabled()
        {
            base.SetDisabled();
            Device.BeginInvokeOnMainThread(() =>
            {
                Control.IsEnabled = false;
            });
        }
        protected override void SetEnabled()
        {
            base.SetEnabled();
            Device.BeginInvokeOnMainThread(() =>
            {
                Control.IsEnabled = true;
            });
        }
    }
}
