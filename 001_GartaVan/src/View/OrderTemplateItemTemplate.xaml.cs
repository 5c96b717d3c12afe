/*
 * Code-behind for a XAML content view, whose constructor only loads its markup.
 */
using Xamarin.Forms;

namespace GartaVan.View
{
    public partial class OrderTemplateItemTemplate : ContentView
    {
        public OrderTemplateItemTemplate()
        {
            InitializeComponent();
        }
    }
}
