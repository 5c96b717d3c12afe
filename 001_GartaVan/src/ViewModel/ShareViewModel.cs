/*
 * Exposes a single command, created once in the constructor, that opens the platform share sheet
 * through Plugin.Share with a localized text and title. Construction also sets the page title to
 * the app title.
 */
using Plugin.Share;
using Plugin.Share.Abstractions;
using System.Windows.Input;
using GartaVan.DTO;
using GartaVan.Services;
using Xamarin.Forms;

namespace GartaVan.ViewModel
{
    public class ShareViewModel : BaseViewModel
    {
        public ShareViewModel()
        {
            this.ShareCommand = new Command(async () => {
                await CrossShare.Current.Share(new ShareMessage
                {
                    Text = L10n.Localize("ShareText"),
                    Title = L10n.Localize("ShareTitle")
                });
            });

            Title = App.AppTitle;
        }

        private ICommand _shareCommand;
        public ICommand ShareCommand { get => _shareCommand; set { if (Equals(_shareCommand, value)) { return; } _shareCommand = value; OnPropertyChanged(nameof(ShareCommand)); } }
    }
}
