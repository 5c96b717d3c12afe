/*
 * Tells whether a balance is held as Money or as Trip.
 */
using GartaVan.Model;
using GartaVan.Annotations;

namespace GartaVan.DTO
{
    public enum BalanceType
    {
        Money,
        Trip
    }
}
