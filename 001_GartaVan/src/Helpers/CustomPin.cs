using Xamarin.Forms.Maps;
using GartaVan.Model;

namespace GartaVan.Helpers
{
    /// <summary>
    /// A pin of ExtMap: where it is, what it marks, and the address it stands for.
    /// </summary>
    public class CustomPin
    {
        public CustomPinType CustomPinType { get; set; }

        public Position Position { get; set; }

        public Address Address { get; set; }

        public string Label { get; set; }
    }
}
