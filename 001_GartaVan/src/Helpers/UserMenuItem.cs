/*
 * Menu entry holding a title, an icon string and an image name.
 */
namespace GartaVan.Helpers
{
    public class UserMenuItem

    {
        public string Title { get; set; }
        public string Icon {get;set;}
        public string Image {get; set; }
    }
}
