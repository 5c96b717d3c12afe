/*
 * Page whose compiled XAML layout is loaded by its parameterless constructor.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GartaVan.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Receipt : ContentPage
    {
        public Receipt()
        {
            InitializeComponent();
        }
    }
}
