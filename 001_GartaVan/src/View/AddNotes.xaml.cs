/*
 * Sets up a notes page whose bindings resolve against the passed order view model, with label and
 * editor styling chosen by the configured app name.
 */
using Autofac;
using GartaVan.ViewModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GartaVan.View
{
    public partial class AddNotes : ContentPage
    {
        private readonly OrderViewModel viewModel;

        public AddNotes(OrderViewModel viewModel)
        {
            // This sets the back button text shown when another page is pushed on top of this one.
            NavigationPage.SetBackButtonTitle(this, "Takaisin");
            InitializeComponent();
            this.viewModel = viewModel;
            BindingContext = viewModel;

            // The binding uses the view model's "Title" property by string name, so renaming that
            // property breaks the binding without a compile error.
            this.SetBinding(TitleProperty, "Title");
            if (BuildConfig.AppName == "Lahden Jalretec")
            {
                titleLabel.FontSize = 20;
            }

            this.notesEditor.TextColor = Color.Black;
            if (BuildConfig.AppName == "Garlania")
            {
                this.notesEditor.TextColor = Color.Black;
            }
        }
    }
}
