/*
 * Reusable content view whose XAML-compiled layout is built when an instance is constructed.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GartaVan.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ChooseCarTemplate : ContentView
    {
        public ChooseCarTemplate()
        {
            InitializeComponent();
        }
	}
}
