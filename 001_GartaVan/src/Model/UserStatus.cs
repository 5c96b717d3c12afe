using GartaVan.Annotations;
using GartaVan.PlacesApi;

namespace GartaVan.Model
{
    /// <summary>
    /// Deleted is 4, so the numbering skips 3, the same as PaymentInstrumentStatus.
    /// </summary>
    public enum UserStatus
    {
        Active,
        Blocked,
        Disabled,
        Deleted = 4
    }
}
