/*
 * Holds no state of its own; construction only clears IsBusy.
 */
namespace GartaVan.ViewModel
{
    public class StartingViewModel : BaseViewModel
    {
        public StartingViewModel()
        {
            IsBusy = false;
        }
    }
}
