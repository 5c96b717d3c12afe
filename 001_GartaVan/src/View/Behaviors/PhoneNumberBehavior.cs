using System.Text.RegularExpressions;

namespace GartaVan.View.Behaviors
{
    /// <summary>
    /// Valid for an international number: a plus, the country code and the number, e.g.
    /// +358401234567.
    /// </summary>
    public class PhoneNumberBehavior : ValidatorBehavior
    {
        protected override bool Validate(string text)
        {
            return text != null && Regex.IsMatch(text, @"^\+\d{1,3}[- ]?\d{8,14}$");
        }
    }
}
