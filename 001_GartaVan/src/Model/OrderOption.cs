/*
 * Describes one order option by Key, with Title, Description, Substring, Subvalue and Icon
 * strings.
 */
namespace GartaVan.Model
{
    public class OrderOption
    {
        public string Key { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
        public string Substring { get; set; }
        public string Subvalue { get; set; }
        public string Icon { get; set; }
    }
}
