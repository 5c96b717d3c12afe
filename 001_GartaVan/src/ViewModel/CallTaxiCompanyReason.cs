/*
 * Lists reasons with explicit values 0 to 2. NotSupportedArea is 0, so
 * default(CallTaxiCompanyReason) equals it.
 */
namespace GartaVan.ViewModel {
    public enum CallTaxiCompanyReason {
        NotSupportedArea = 0,
        ConnectionProblems = 1,
        orderCancelDidntSucceed = 2
    }
}
