/*
 * Only sets the page title to the app title; holds no other state.
 */
namespace GartaVan.ViewModel
{
    public class SystemNotOnlineViewModel : BaseViewModel
    {
        public SystemNotOnlineViewModel()
        {
            Title = App.AppTitle;
        }
    }
}
