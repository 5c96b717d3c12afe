/*
 * Lists three pages numbered 0 to 2. An unset MasterPage field reads as UserMenu, which is 0.
 */
namespace GartaVan.ViewModel {
    public enum MasterPage {
        UserMenu = 0,
        OrderHistory = 1,
        Order = 2
    }
}
