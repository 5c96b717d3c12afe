using Xamarin.Forms;

namespace GartaVan.View.Behaviors
{
    /// <summary>
    /// Base of the entry validators: checks the text on every change, shows it red while it is
    /// not valid, and reports the result in IsValid. A behavior does not inherit the entry's
    /// BindingContext, so an IsValid binding in XAML has no source: the view models' validity
    /// properties are get-only and compute their own rules.
    /// </summary>
    public abstract class ValidatorBehavior : Behavior<Entry>
    {
        public static readonly BindableProperty IsValidProperty =
            BindableProperty.Create(nameof(IsValid), typeof(bool), typeof(ValidatorBehavior), false, BindingMode.TwoWay);

        public bool IsValid
        {
            get => (bool)GetValue(IsValidProperty);
            set => SetValue(IsValidProperty, value);
        }

        protected abstract bool Validate(string text);

        protected override void OnAttachedTo(Entry entry)
        {
            base.OnAttachedTo(entry);
            entry.TextChanged += OnEntryTextChanged;
        }

        protected override void OnDetachingFrom(Entry entry)
        {
            entry.TextChanged -= OnEntryTextChanged;
            base.OnDetachingFrom(entry);
        }

        protected virtual void OnEntryTextChanged(object sender, TextChangedEventArgs e)
        {
            IsValid = Validate(e.NewTextValue);
            ((Entry)sender).TextColor = IsValid ? Color.Default : Color.Red;
        }
    }
}
