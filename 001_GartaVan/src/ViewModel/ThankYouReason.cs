/*
 * Lists reasons numbered 1 to 7. Because none is 0, default(ThankYouReason) is a value with no
 * member name.
 */
namespace GartaVan.ViewModel {
    public enum ThankYouReason {
        OnTrip = 1,
        UserCancelled = 2,
        ServerCancelled = 3,
        OtherProblem = 4,
        OrderHandled = 5,
        EnteringToCar = 6,
        ExitingFromCar = 7
    }
}
