/*
 * Copies addresses field by field between the app's Address model and the Realm-persisted
 * AddressRealm, and converts AddressSource between the enum and its int value. ToRealm also
 * inserts the new object into the given Realm, while ToAddress only reads and returns a new plain
 * model.
 */
using GartaVan.Model;
using Realms;

namespace GartaVan.Realms
{
    public static class AddressRealmExtensions
    {
		public static AddressRealm ToRealm(this Address address, Realm realm)
        {
			var addrRealm = new AddressRealm
			{
				Id = address.Id,
				StreetName = address.StreetName,
				StreetNumber = address.StreetNumber,
				StreetNumberSuffix = address.StreetNumberSuffix,
				City = address.City,
				PostalCode = address.PostalCode,
				Country = address.Country,
				CommonPlaceName = address.CommonPlaceName,
				AddressDetails = address.AddressDetails,
				IsFavorite = address.IsFavorite,
				Latitude = address.Latitude,
				Longitude = address.Longitude,
				AddressString = address.AddressString,
				AddressSource = (int)address.AddressSource,
				IsExternallyValid = address.IsExternallyValid,
				ValidationText = address.ValidationText,
				GooglePlaceId = address.GooglePlaceId
			};
		   
			// Realm's Add needs an open write transaction, so ToRealm must be called inside one.
			// Each call inserts a new row, because AddressRealm has no primary key to match an
			// existing one.
			realm.Add(addrRealm);

			return addrRealm;
        }

		public static Address ToAddress(this AddressRealm addr)
        {
			// The int is cast without a check, so a stored value that is not a defined
			// AddressSource member comes through as that raw number.
			return new Address
			{
				Id = addr.Id,
				StreetName = addr.StreetName,
				StreetNumber = addr.StreetNumber,
				StreetNumberSuffix = addr.StreetNumberSuffix,
				City = addr.City,
				PostalCode = addr.PostalCode,
				Country = addr.Country,
				CommonPlaceName = addr.CommonPlaceName,
				AddressDetails = addr.AddressDetails,
				IsFavorite = addr.IsFavorite,
				Latitude = addr.Latitude,
				Longitude = addr.Longitude,
				AddressString = addr.AddressString,
				AddressSource = (AddressSource)addr.AddressSource,
				IsExternallyValid = addr.IsExternallyValid,
				ValidationText = addr.ValidationText,
				GooglePlaceId = addr.GooglePlaceId
			};           
        }      
        
    }
}
