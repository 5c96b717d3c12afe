/*
 * Only sets the page title to the app title; holds no other state.
 */
namespace GartaVan.ViewModel
{
    public class UserDisabledViewModel : BaseViewModel
    {
        public UserDisabledViewModel()
        {
            Title = App.AppTitle;
        }
    }
}
