/*
 * Stores an address in a Realm database as strings, doubles, bools and an int, and builds display
 * strings from those fields when they are read. The three computed properties share two private
 * helpers. One returns an empty string for a null or empty part and otherwise adds an optional ",
 * " after it. The other puts a space before a non-empty part. Realm does not persist getter-only
 * properties, so these strings are rebuilt on every read.
 */
using Realms;

namespace GartaVan.Realms
{
    public class AddressRealm : RealmObject
    {
        /// <summary>
        /// Id has no [PrimaryKey] attribute, so the Realm accepts two addresses with the same Id.
        /// </summary>
        public string Id { get; set; }
        public string StreetName { get; set; }
        public string StreetNumber { get; set; }
        public string StreetNumberSuffix { get; set; }
        public string City { get; set; }
        public string PostalCode { get; set; }
        public string Country { get; set; }
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public string CommonPlaceName { get; set; }
        public string AddressDetails { get; set; }
        public bool IsFavorite { get; set; }
        public string AddressString { get; set; }
        /// <summary>
        /// Holds the AddressSource enum as its int value; the extension methods cast it in both
        /// directions.
        /// </summary>
        public int AddressSource { get; set; }
        public bool IsExternallyValid { get; set; }
        public string ValidationText { get; set; }
        public string GooglePlaceId { get; set; }

        public string FullAddress
        {
            get
            {
                // Builds "place, street number suffix, city, country"; empty parts are dropped
                // with their separator. Example: empty place, "Main" "5" "b", "Oslo", "Norway"
                // gives "Main 5 b, Oslo, Norway".
                return IsNullOrEmptyField(CommonPlaceName, true)                                
                                 + IsNullOrEmptyField(StreetName + AddSpaceBefore(StreetNumber) + AddSpaceBefore(StreetNumberSuffix), true)
                                 + IsNullOrEmptyField(string.IsNullOrEmpty(Country) ? City : City + ", " + Country, false);
            }
        }
        
        public string ShortAddress
        {
            get
            {
                // Returns the street name, number and suffix with no trailing separator. If the
                // street name is empty but a number exists, the result starts with a space, for
                // example " 5".
                return IsNullOrEmptyField(StreetName + AddSpaceBefore(StreetNumber) + AddSpaceBefore(StreetNumberSuffix), false);
            }
        }

        public string CommonAddress
        {
            get
            {
                // The city follows a space, not ", ", and Country is left out. If City is empty,
                // the string ends with the ", " of the last non-empty part.
                return IsNullOrEmptyField(CommonPlaceName, true)
                                 + IsNullOrEmptyField(StreetName + AddSpaceBefore(StreetNumber) + AddSpaceBefore(StreetNumberSuffix), true)
                                 + AddSpaceBefore(City);
            }
        }

        private string IsNullOrEmptyField(string field, bool addSeparatorIfValueNotEmpty)
        {
            return string.IsNullOrEmpty(field) ? "" : field + (addSeparatorIfValueNotEmpty ? ", " : "");
        }

        private string AddSpaceBefore(string field)
        {
            return string.IsNullOrEmpty(field) ? "" : " " + field;
        }
    }
}
