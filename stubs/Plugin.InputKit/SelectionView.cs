// Stand-in for Plugin.InputKit (not served by any registry): a grid of selectable buttons, one per
// item of ItemsSource, laid out in ColumnNumber columns. Tapping a button selects its item and
// writes SelectedIndex back to its binding.
using System.Collections;
using Xamarin.Forms;

namespace Plugin.InputKit.Shared.Configuration
{
    /// <summary>
    /// Look of the buttons of every SelectionView built after it is set.
    /// </summary>
    public class GlobalSetting
    {
        public Color BorderColor { get; set; } = Color.Default;

        public Color TextColor { get; set; } = Color.Default;

        /// <summary>
        /// Null keeps the platform's font.
        /// </summary>
        public string FontFamily { get; set; }

        /// <summary>
        /// Zero or less keeps the platform's size.
        /// </summary>
        public double FontSize { get; set; } = -1;
    }
}

namespace Plugin.InputKit.Shared.Controls
{
    using Plugin.InputKit.Shared.Configuration;

    /// <summary>
    /// Shows the items as buttons in a grid and keeps one of them selected.
    /// </summary>
    public class SelectionView : Grid
    {
        public static readonly BindableProperty ItemsSourceProperty =
            BindableProperty.Create(nameof(ItemsSource), typeof(IList), typeof(SelectionView), null,
                propertyChanged: (bindable, oldValue, newValue) => ((SelectionView)bindable).Build());

        public static readonly BindableProperty SelectedIndexProperty =
            BindableProperty.Create(nameof(SelectedIndex), typeof(int), typeof(SelectionView), -1, BindingMode.TwoWay,
                propertyChanged: (bindable, oldValue, newValue) => ((SelectionView)bindable).ShowSelection());

        public static readonly BindableProperty ColorProperty =
            BindableProperty.Create(nameof(Color), typeof(Color), typeof(SelectionView), Color.Accent,
                propertyChanged: (bindable, oldValue, newValue) => ((SelectionView)bindable).ShowSelection());

        private int columnNumber = 2;

        /// <summary>
        /// The look of the buttons, shared by all selection views.
        /// </summary>
        public static GlobalSetting GlobalSetting { get; } = new GlobalSetting();

        /// <summary>
        /// The items; each is shown by its ToString().
        /// </summary>
        public IList ItemsSource
        {
            get => (IList)this.GetValue(ItemsSourceProperty);
            set => this.SetValue(ItemsSourceProperty, value);
        }

        /// <summary>
        /// Index of the selected item, -1 for none.
        /// </summary>
        public int SelectedIndex
        {
            get => (int)this.GetValue(SelectedIndexProperty);
            set => this.SetValue(SelectedIndexProperty, value);
        }

        /// <summary>
        /// Background of the selected button.
        /// </summary>
        public Color Color
        {
            get => (Color)this.GetValue(ColorProperty);
            set => this.SetValue(ColorProperty, value);
        }

        /// <summary>
        /// Number of buttons in a row.
        /// </summary>
        public int ColumnNumber
        {
            get => this.columnNumber;
            set
            {
                this.columnNumber = value < 1 ? 1 : value;
                this.Build();
            }
        }

        private void Build()
        {
            this.Children.Clear();
            var items = this.ItemsSource;
            if (items == null)
            {
                return;
            }

            for (var i = 0; i < items.Count; i++)
            {
                var index = i;
                var button = new Button
                {
                    Text = items[i]?.ToString(),
                    BorderColor = GlobalSetting.BorderColor,
                };
                if (GlobalSetting.FontFamily != null)
                {
                    button.FontFamily = GlobalSetting.FontFamily;
                }

                if (GlobalSetting.FontSize > 0)
                {
                    button.FontSize = GlobalSetting.FontSize;
                }

                button.Clicked += (sender, e) => this.SelectedIndex = index;
                this.Children.Add(button, i % this.columnNumber, i / this.columnNumber);
            }

            this.ShowSelection();
        }

        private void ShowSelection()
        {
            for (var i = 0; i < this.Children.Count; i++)
            {
                if (this.Children[i] is Button button)
                {
                    var selected = i == this.SelectedIndex;
                    button.BackgroundColor = selected ? this.Color : Color.Transparent;
                    button.TextColor = selected ? Color.White : GlobalSetting.TextColor;
                }
            }
        }
    }
}
