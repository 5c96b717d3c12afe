namespace GartaVan.View.Behaviors
{
    /// <summary>
    /// Valid when the text has at least MinLength characters.
    /// </summary>
    public class MinLengthValidator : ValidatorBehavior
    {
        public int MinLength { get; set; }

        protected override bool Validate(string text)
        {
            return text != null && text.Length >= MinLength;
        }
    }
}
