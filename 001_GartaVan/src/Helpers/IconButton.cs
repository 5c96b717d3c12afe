/*
 * Button subclass with no added behavior; both members only defer to Button.
 */
using Xamarin.Forms;

namespace GartaVan.Helpers
{
    public class IconButton : Button
    {
        public IconButton()
        {
        }

        protected override void OnParentSet()
        {
            base.OnParentSet();
        }
    }
}
