using System.Text.RegularExpressions;

namespace GartaVan.View.Behaviors
{
    /// <summary>
    /// Valid for an address of the form name@domain.tld.
    /// </summary>
    public class EmailValidatorBehavior : ValidatorBehavior
    {
        protected override bool Validate(string text)
        {
            return text != null && Regex.IsMatch(text, @"^[^@\s]+@[^@\s]+\.[^@\s]+$");
        }
    }
}
