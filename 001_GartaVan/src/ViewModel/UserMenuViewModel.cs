/*
 * Backs the user menu. It exposes the user loaded once at construction, a profile picture, the
 * menu items and navigation per item. The picture command and NavigateTo share IsBusy, so only one
 * of them runs at a time. A picked photo's path is saved in Settings.ImagePath, which the
 * constructor reads to restore the picture and CameraLabelColor reads to choose its color.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Autofac;
using Microsoft.AppCenter.Analytics;
using Plugin.Media;
using Plugin.Media.Abstractions;
using GartaVan.Helpers;
using GartaVan.Model;
using GartaVan.Services;
using GartaVan.View;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Settings = GartaVan.Helpers.Settings;

namespace GartaVan.ViewModel
{
    public class UserMenuViewModel : BaseViewModel
    {
        private readonly IComponentContext context;
        private readonly IUserService userService;
        private User user;
        private ImageSource imageSource;
        private ICommand getPictureCommand;
        public UserMenuViewModel(IUserService userService, IComponentContext context)
        {
            this.userService = userService;
            this.context = context;
            User = userService.GetUser();
            Title = App.AppTitle;

            // Every early return resets IsBusy, so an unsupported device or a cancelled pick
            // leaves the command usable again.
            GetPictureCommand = new Command(async () =>
            {
                if (IsBusy)
                    return;

                IsBusy = true;
                await CrossMedia.Current.Initialize();
                if (!CrossMedia.Current.IsPickPhotoSupported)
                {
                    IsBusy = false;
                    return;
                }

                var file = await CrossMedia.Current.PickPhotoAsync();

                if (file == null)
                {
                    IsBusy = false;
                    return;
                }

                // Saved before ImageSource is set, so CameraLabelColor already reads Transparent
                // when its change is raised.
                Settings.ImagePath = file.Path;

                // The lambda runs when the image needs data. It opens the stream, disposes the
                // picked file and, if that fails, reports the error and returns null.
                ImageSource = ImageSource.FromStream(() =>
                {
                    try
                    {
                        var stream = file.GetStream();
                        file.Dispose();
                        return stream;
                    }
                    catch (Exception ex)
                    {
                        Analytics.TrackEvent("Exception", new Dictionary<string, string>
                        {
                            {"Source", ex.GetBaseException().Source },
                            {"Message", ex.GetBaseException().Message },
                            {"StackTrace", ex.GetBaseException().StackTrace } });
                        return null;
                    }
                });
                IsBusy = false;
            });

            // Update image if not empty
            if (!string.IsNullOrEmpty(Settings.ImagePath))
            {
                // Sets the backing field, bypassing the setter, so no change notification is
                // raised during construction.
                this.imageSource = ImageSource.FromFile(Settings.ImagePath);
            }
        }

        public User User
        {
            get => user;
            set
            {
                if (Equals(user, value)) return;
                user = value;
                OnPropertyChanged(nameof(User));
            }
        }

        public ImageSource ImageSource
        {
            get => imageSource;
            set
            {
                if (Equals(imageSource, value)) return;
                imageSource = value;
                OnPropertyChanged(nameof(ImageSource));
                // CameraLabelColor depends on Settings.ImagePath, not on this property, so its
                // change is raised here explicitly.
                OnPropertyChanged(nameof(CameraLabelColor));
                
            }
        }

        public Color CameraLabelColor => !string.IsNullOrEmpty(Settings.ImagePath) ? Color.Transparent : Color.White;

        public ICommand GetPictureCommand
        {
            get => getPictureCommand;
            set
            {
                if (Equals(getPictureCommand, value)) return;
                getPictureCommand = value;
                OnPropertyChanged(nameof(GetPictureCommand));
            }
        }

        /// <summary>
        /// Builds a new list on every read.
        /// </summary>
        public IList<UserMenuItem> UserMenuItemList => UserMenuHelper.GetUserMenuItems().ToList();

        public IComponentContext Context => context;

        /// <summary>
        /// The item's Icon string picks the page. An unmatched Icon leaves the page null, so
        /// nothing is pushed and IsBusy is simply reset.
        /// </summary>
        public async Task NavigateTo(UserMenuItem menuitem)
        {
            if (IsBusy)
                return;

            IsBusy = true;

            ContentPage page = null;

            switch (menuitem.Icon)
            {
                case "q":
                    // Taxi card details are awaited before the page is resolved, so its view model
                    // is ready when shown.
                    await App.Context.Resolve<PaymentSettingsViewModel>().SetTaxiCardDetailsAsync();
                    page = Context.Resolve<PaymentSettings>();
                    (page as PaymentSettings).ViewModel.MasterPage = MasterPage.UserMenu;
                    (page as PaymentSettings).ViewModel.AllowDefaultSelect = true;
                    break;

                case "c":
                    // Favorites are refreshed before HasFavorites is copied into
                    // HasAddressBookItems, so the copy reflects current data.
                    page = Context.Resolve<AddressBook>();
                    (page as AddressBook).ViewModel.RefreshFavoritesCollection();
                    (page as AddressBook).ViewModel.RefreshTemplatesCollection();
                    (page as AddressBook).ViewModel.HasAddressBookItems = (page as AddressBook).ViewModel.HasFavorites;
                    (page as AddressBook).ViewModel.ShowRecentsTab = false;
                    break;

                case "r":
                    page = Context.Resolve<OrderHistory>();
                    (page as OrderHistory).Viewmodel.RefreshOrders();
                    break;

                case "t":
                    page = Context.Resolve<LeaveFeedback>();
                    break;

                case "n":
                    page = Context.Resolve<Share>();
                    break;

                case "s":
                    page = Context.Resolve<Notifications>();
                    (page as Notifications).ViewModel.RefreshNotifications();
                    break;

                case "i":
                    page = Context.Resolve<UserConfiguration>();
                    break;

                case "b":
                    page = Context.Resolve<About>();
                    break;
                case "p":
                    // The stack is popped to the root first, so the order page lands directly on
                    // top of it.
                    await Navigation.PopToRootAsync();
                    page = App.Context.Resolve<ConfirmNewOrder>();
                    break;
            }
            if (page != null)
                await Navigation.PushAsync(page);

            IsBusy = false;
        }
    }
}
