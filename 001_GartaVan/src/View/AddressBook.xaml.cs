/*
 * Shows an address book page whose single list switches between favorites, recents and templates.
 * The view model is the binding context, so the page title and each collection come from its
 * properties. Each tab click rebinds the list's items source and copies the matching Has flag into
 * HasAddressBookItems. Selected items and delete requests are handed to the view model, and
 * leaving the page sets ShowRecentsTab.
 */
using GartaVan.Realms;
using GartaVan.ViewModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GartaVan.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AddressBook : ContentPage
    {
        public AddressBook(MapViewModel viewModel)
        {
            NavigationPage.SetBackButtonTitle(this, "");
            InitializeComponent();
            ViewModel = viewModel;
            BindingContext = ViewModel;
            this.SetBinding(Page.TitleProperty, "Title");
            // Favorites are shown first, so the flag below is copied from HasFavorites to match.
            addressBookList.SetBinding(ItemsView<Cell>.ItemsSourceProperty, "FavoritesCollection");

            ViewModel.HasAddressBookItems = ViewModel.HasFavorites;
            // Only this app build gets a black empty-list label.
            if (BuildConfig.AppName == "Quamevex Jalretec")
            {
                noAddressLabel.TextColor = Color.Black;
            }

            // Each tab handler turns its own indicator box white at height 6 and collapses the
            // other two to height 0, so only one tab looks active.
            favoritesButton.Clicked += (sender, args) =>
            {
                addressBookList.SetBinding(ItemsView<Cell>.ItemsSourceProperty, "FavoritesCollection");
                ViewModel.HasAddressBookItems = ViewModel.HasFavorites;
                favoritesBox.BackgroundColor = Color.White;
                favoritesBox.HeightRequest = 6;
                recentsBox.BackgroundColor = Color.Transparent;
                recentsBox.HeightRequest = 0;
                templatesBox.BackgroundColor = Color.Transparent;
                templatesBox.HeightRequest = 0;
            };

            recentsButton.Clicked += (sender, args) =>
            {
                addressBookList.SetBinding(ItemsView<Cell>.ItemsSourceProperty, "RecentsCollection");
                ViewModel.HasAddressBookItems = ViewModel.HasRecents;
                favoritesBox.BackgroundColor = Color.Transparent;
                favoritesBox.HeightRequest = 0;
                recentsBox.BackgroundColor = Color.White;
                recentsBox.HeightRequest = 6;
                templatesBox.BackgroundColor = Color.Transparent;
                templatesBox.HeightRequest = 0;
            };

            templatesButton.Clicked += (sender, args) =>
            {
                addressBookList.SetBinding(ItemsView<Cell>.ItemsSourceProperty, "TemplatesCollection");
                ViewModel.HasAddressBookItems = ViewModel.HasTemplates;
                favoritesBox.BackgroundColor = Color.Transparent;
                favoritesBox.HeightRequest = 0;
                recentsBox.BackgroundColor = Color.Transparent;
                recentsBox.HeightRequest = 0;
                templatesBox.BackgroundColor = Color.White;
                templatesBox.HeightRequest = 6;
            };

            addressBookList.ItemSelected += (sender, args) =>
            {
                if (args.SelectedItem != null)
                {
                    viewModel.ItemSelected = args.SelectedItem;
                    // Clearing the selection lets the same item be picked again. The null check
                    // skips the second ItemSelected event that this reset raises.
                    addressBookList.SelectedItem = null;
                }
            };
        }

        public MapViewModel ViewModel { get; }

        public void OnDeleteAddress(object sender, System.EventArgs e)
        {
            MenuItem menuItem = (MenuItem)sender;
            // The `as` cast passes null on when the parameter is not an Address.
            ViewModel.DeleteAddress(menuItem.CommandParameter as Model.Address);
        }

        public void OnDeleteTemplate(object sender, System.EventArgs e)
        {
            MenuItem menuItem = (MenuItem)sender;
            ViewModel.DeleteTemplate(menuItem.CommandParameter as OrderTemplateRealm);
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // This runs on every departure from the page, whichever tab was active.
            ViewModel.ShowRecentsTab = true;
        }
    }
}
