using PropertyChanged;
using System;
using System.Text.RegularExpressions;

namespace GartaVan.Model
{
    /// <summary>
    /// Fody weaves INotifyPropertyChanged into this class at build time, so every property setter
    /// raises PropertyChanged for the screens bound to it. The early returns in the setters keep an
    /// unchanged value from counting as a change.
    /// </summary>
    [AddINotifyPropertyChangedInterface]
    public class Address
    {
        //One word, which can contain letters only
        private const string cityRegex = @"^(?<City>\s*[a-z-A-ZåäöÅÄÖ]+\b)([,]*\s*\w*)";

        // Street name (any number of words), whitespace, deliminated number (=> street number or suffix like c/o, A etc.)
        // Examples: Street, Street 11, Mam Street 78c
        private const string addressRegex = @"^\s*(?<StreetName>[a-z-A-ZåäöÅÄÖ\s]*[a-z-A-ZåäöÅÄÖ])\s*(?<StreetNumber>\d*)\s*(?<Suffix>[0-9a-z-A-ZåäöÅÄÖ\s]*\w\d*)?\s*\w*";

        // alternative 1: Zip, cityname
        private const string postacityRegex = @"^(\s*)(?<PostalCode>\d{5})?(\d*\s*|$)(?<City>[a-z-A-ZåäöÅÄÖ]+)([,]*\s*\w*)";

        //alternative 2:   3-digits, space, 2-digits, cityname
        private const string postacityRegexSweden = @"^(?<PostalCode>(\s*)\d{3}\s\d{2})?(\d*\s*|$)(?<City>[a-z-A-ZåäöÅÄÖ]+\b)([,]*\s*\w*)";

        /// <summary>
        /// This is the address ID, which is calculated from the hash code of the string version of the address
        /// </summary>
        public string Id
        {
            // Derived on every read from FullAddress, so it changes whenever the place name,
            // street, number, suffix, city or country changes. An FNV hash of its characters, as
            // string.GetHashCode can differ between processes and the id must match a stored one.
            get
            {
                unchecked
                {
                    var hashInteger = (int)2166136261;
                    foreach (var character in FullAddress)
                        hashInteger = (hashInteger * 16777619) ^ character;
                    return hashInteger.ToString();
                }
            }
            set 
            {
                if (string.Equals(Id, value, StringComparison.Ordinal))
                    return;
            }
        }

        /// <summary>
        /// Street name of the address
        /// </summary>
        private string streetName;
        public string StreetName {
            get
            {
                return streetName;
            }
            set
            {
                if (string.Equals(streetName, value, StringComparison.Ordinal))
                    return;
                streetName = value;
            }
        }

        /// <summary>
        /// Street number of the address
        /// </summary>
        private string streetNumber;
        public string StreetNumber {
            get
            {
                return streetNumber;
            }
            set
            {
                if (string.Equals(streetNumber, value, StringComparison.Ordinal))
                    return;
                streetNumber = value;
            }
        }

        /// <summary>
        /// Street number suffix of the address, e.g. c/o or A 
        /// </summary>
        private string streetNumberSuffix;
        public string StreetNumberSuffix {
            get
            {
                return streetNumberSuffix;
            }
            set
            {
                if (string.Equals(streetNumberSuffix, value, StringComparison.Ordinal))
                    return;
                streetNumberSuffix = value;
            }
        }

        /// <summary>
        /// City of the address
        /// </summary>
        private string city;
        public string City
        {
            get
            {
                return city;
            }
            set
            {
                if (string.Equals(city, value, StringComparison.Ordinal))
                    return;
                city = value;
            }
        }

        /// <summary>
        /// ZIP/postal code of the address
        /// </summary>
        private string postalCode;
        public string PostalCode {
            get
            {
                return postalCode;
            }
            set
            {
                if (string.Equals(postalCode, value, StringComparison.Ordinal))
                    return;
                postalCode = value;
            }
        }

        /// <summary>
        /// Country name of the address
        /// </summary>
        private string country;
        public string Country
        {
            get
            {
                return country;
            }
            set
            {
                if (string.Equals(country, value, StringComparison.Ordinal))
                    return;
                country = value;
            }
        }

        /// <summary>
        /// Latitude canonical coordinate of the address
        /// </summary>
        private double latitude;
        public double Latitude {
            get
            {
                return latitude;
            }
            set
            {
                if (latitude == value)
                    return;
                latitude = value;
            }
        }

        /// <summary>
        /// Longitude canonical coordinate of the address
        /// </summary>
        private double longitude;
        public double Longitude {
            get
            {
                return longitude;
            }
            set
            {
                if (longitude == value)
                    return;
                longitude = value;
            }
        }

        /// <summary>
        /// Common place name or landmark of the address
        /// </summary>
        private string commonPlaceName;
        public string CommonPlaceName {
            get
            {
                return commonPlaceName;
            }
            set
            {
                if (string.Equals(commonPlaceName, value, StringComparison.Ordinal))
                    return;
                commonPlaceName = value;
            }
        }

        /// <summary>
        /// Extra information besides the address, eg a passenger name or such helpful information
        /// </summary>
        private string addressDetails;
        public string AddressDetails {
            get
            {
                return addressDetails;
            }
            set
            {
                if (string.Equals(addressDetails, value, StringComparison.Ordinal))
                    return;
                addressDetails = value;
            }
        }

        /// <summary>
        /// Street address string (exlucing city etc.)
        /// </summary>
        private string addressString;
        public string AddressString
        {
            get
            {
                return addressString;
            }
            set
            {
                if (string.Equals(addressString, value, StringComparison.Ordinal))
                    return;
                addressString = value;
            }
        }

        /// <summary>
        /// The source indicates where does the address comes from: current position, 
        /// user selected from map, from overlayer, from favorites
        /// </summary>
        private AddressSource addressSource;
        public AddressSource AddressSource
        {
            get
            {
                return addressSource;
            }
            set
            {
                if (addressSource == value)
                    return;
                addressSource = value;
            }
        }

        private bool isFavorite;
        public bool IsFavorite
        {
            get
            {
                return isFavorite;
            }
            set
            {
                if (isFavorite == value)
                    return;
                isFavorite = value;
            }
        }

        /// <summary>
        /// The image file name follows IsFavorite.
        /// </summary>
        public string FavoriteIcon {
            get
            {
                if (!IsFavorite)
                    return "star_outline.png";
                else
                    return "star_selected.png";
            }
        }

        /// <summary>
        /// Returns the common place name, street name including number and suffix, city, country 
        /// all separateded by comma
        /// </summary>
        public string FullAddress
        {
            get
            {
                // Empty parts are dropped together with their comma. Example: place Airport,
                // street Main, number 5, no suffix, city Town and country Finland give "Airport,
                // Main 5, Town, Finland". Without the place the result is "Main 5, Town, Finland".
                return IsNullOrEmptyField(CommonPlaceName, true) +
                              IsNullOrEmptyField(StreetName + AddSpaceBefore(StreetNumber) + AddSpaceBefore(StreetNumberSuffix), true) +
                              IsNullOrEmptyField((string.IsNullOrEmpty(Country) ? City : City + ", " + Country), false);
            }
        }

        /// <summary>
        /// Returns the street name including number and suffix
        /// </summary>
        public string ShortAddress
        {
            get
            {
                // Street, number and suffix only, with no trailing comma. IsValid matches this
                // text against the street pattern.
                return IsNullOrEmptyField(StreetName + AddSpaceBefore(StreetNumber) + AddSpaceBefore(StreetNumberSuffix), false);
            }
        }

        /// <summary>
        /// Returns the first part of the address
        /// </summary>
        public string CommonAddress
        {
            get
            {
                // Leaves out the country. The city is added after a space rather than through the
                // separator helper.
                return IsNullOrEmptyField(CommonPlaceName, true) +
                              IsNullOrEmptyField(StreetName + AddSpaceBefore(StreetNumber) + AddSpaceBefore(StreetNumberSuffix), true) +
                              AddSpaceBefore(City);
            }
        }

        private bool isExternallyValid;
        /// <summary>
        /// the flag indicating if the address was confirmed by the external source, like Here Maps
        /// this flag indicates that the exact coordinates of the address were obtained
        /// </summary>
        /// <value><c>true</c> if is externally valid; otherwise, <c>false</c>.</value>
        public bool IsExternallyValid {
            get
            {
                return isExternallyValid;
            }
            set
            {
                if (isExternallyValid == value)
                    return;
                isExternallyValid = value;
            }
        }

        /// <summary>
        /// the externally obtained address confirmation data
        /// </summary>
        private string validationText;
        public string ValidationText {
            get
            {
                return validationText;
            }
            set
            {
                if (string.Equals(validationText, value, StringComparison.Ordinal))
                    return;
                validationText = value;
            }
        }

        private string googlePlaceId;
        /// <summary>
        /// Google Places id maintains the addresses in its databases, this id is to stay in sync with Google Place name changes
        /// </summary>
        public string GooglePlaceId
        {
            get
            {
                return googlePlaceId;
            }
            set
            {
                if (string.Equals(googlePlaceId, value, StringComparison.Ordinal))
                    return;
                googlePlaceId = value;
            }
        }

        /// <summary>
        /// Returns an empty string for null or empty input, so a missing part adds neither text nor
        /// separator.
        /// </summary>
        private string IsNullOrEmptyField(string field, bool addSeparatorIfValueNotEmpty)
        {
            return string.IsNullOrEmpty(field) ? "" : field + (addSeparatorIfValueNotEmpty ? ", " : "");
        }

        /// <summary>
        /// Prefixes a space only when there is a value, so "Main" followed by an empty number stays
        /// "Main".
        /// </summary>
        private string AddSpaceBefore(string field)
        {
            return string.IsNullOrEmpty(field) ? "" : " " + field;
        }


        public Address()
        {
        }

        /// <summary>
        /// Postal code, country and coordinates stay at their defaults.
        /// </summary>
        public Address(string streetName, string streetNbr, string city)
        {
            StreetName = streetName;
            StreetNumber = streetNbr;
            City = city;
        }

        /// <summary>
        /// Builds an Address from separate place, street and city strings. An empty street string
        /// returns a blank Address without reading the other arguments. Otherwise country,
        /// citystring and placestring must not be null, since Trim, Replace and ToLower are called
        /// on them.
        /// </summary>
        public static Address Parse(string placestring, string addressstring, string citystring, string country)
        {
            if (string.IsNullOrEmpty(addressstring))
                return new Address();

            Address address;

            Regex streetPattern = new Regex(addressRegex);
            // When the street pattern fails, the raw text is kept in AddressString and the street
            // fields stay null.
            if (streetPattern.IsMatch(addressstring))
            {
                var match = streetPattern.Match(addressstring);
                address = new Address
                {
                    StreetName = match.Groups["StreetName"].Value,
                    StreetNumber = match.Groups["StreetNumber"].Value,
                    StreetNumberSuffix = match.Groups["Suffix"].Value,
                };
            }
            else
            {
                address = new Address { AddressString = addressstring };
            }

            Regex postalCityPattern = null;
            var ctry = country.Trim();

            // Only the exact Swedish names select the three-plus-two digit pattern. The Finnish
            // names and every other country use the five digit pattern. Matching is
            // case-sensitive, so "sweden" goes to the default.
            switch (ctry)
            {
                case "Finland":
                case "Suomi":
                    postalCityPattern = new Regex(postacityRegex);
                    break;
                case "Sweden":
                case "Sverige":
                case "Ruotsi":
                    postalCityPattern = new Regex(postacityRegexSweden);
                    break;
                default:
                    postalCityPattern = new Regex(postacityRegex);
                    break;
            }

            // Keeps digits, letters including å, ä and ö, spaces and hyphens, and drops commas and
            // other punctuation before the postal pattern runs. Example: "00100 Helsinki," becomes
            // "00100 Helsinki", giving postal code 00100 and city Helsinki. The Swedish pattern
            // reads "111 22 Stockholm" as 111 22 and Stockholm.
            var droppedCharacters = new Regex(@"[^0-9a-z-A-ZåäöÅÄÖ -]");
            citystring = droppedCharacters.Replace(citystring, "");

            // If the city text does not match, postal code, city and country stay unset.
            if (postalCityPattern.IsMatch(citystring))
            {
                var match = postalCityPattern.Match(citystring);
                address.PostalCode = match.Groups["PostalCode"].Value;
                address.City = match.Groups["City"].Value;
                address.Country = country;
            }
            // The place name is dropped when the street text already contains it, ignoring case,
            // so FullAddress does not repeat it. An empty place string is always contained, so it
            // also yields an empty name.
            address.CommonPlaceName = addressstring.ToLower().Contains(placestring.ToLower()) ? "" : placestring;
            return address;
        }

        /// <summary>
        /// Splits on commas without trimming, so every part after the first keeps its leading
        /// space. Only three or four parts fill any field. Any other count leaves the street empty,
        /// and Parse then returns a blank Address. A null input throws on Split.
        /// </summary>
        public static Address ParseFullAddress(string address)
        {
            var parts = address.Split(',');
            var partsCount = parts.Length;
            string streetName = "";
            string streetNumber = "";
            string city = "";
            string commonPlaceName = "";
            if (partsCount == 4)
            {
                commonPlaceName = parts[0];
                streetName = parts[1];
                streetNumber = parts[2];
                city = parts[3];
            }
            else if (partsCount == 3)
            {
                streetName = parts[0];
                streetNumber = parts[1];
                city = parts[2];
            }
            // Parse takes the place, the street with its number, the city and the country.
            return Parse(commonPlaceName, streetName + streetNumber, city, "");
        }

        public bool IsValid
        {
            get
            {
                // A named place with no street is valid on the name alone.
                if (
                    !string.IsNullOrWhiteSpace(CommonPlaceName) &&
                    string.IsNullOrEmpty(StreetName))
                    return true;
                
                // Any source other than the enum's default value only needs a street longer than
                // two characters and a city longer than one.
                if (AddressSource != default(AddressSource))
                    return !string.IsNullOrEmpty(StreetName) &&
                    !string.IsNullOrEmpty(City) &&
                    StreetName.Length > 2 &&
                    City.Length > 1;

                // The default source must also match the street pattern, and its city must start
                // with a single word of letters.
                return
                    !string.IsNullOrEmpty(StreetName) &&
                    !string.IsNullOrEmpty(City) &&
                    StreetName.Length > 2 &&
                    Regex.IsMatch(ShortAddress, addressRegex) &&
                    Regex.IsMatch(City, cityRegex);
            }
        }

        /// <summary>
        /// Two addresses are equal when their FullAddress text matches and both coordinates differ
        /// by less than 0.0001. The same text at a noticeably different point is not equal.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null)
                return false;

            Address a = obj as Address;
            if (a == null)
                return false;

            return FullAddress == a.FullAddress && 
                Math.Abs(Latitude - a.Latitude) < 0.0001 &&
                Math.Abs(Longitude - a.Longitude) < 0.0001;
        }

        /// <summary>
        /// Unlike the object overload, this compares the FullAddress text only and ignores
        /// coordinates.
        /// </summary>
        public bool Equals(Address a)
        {
            if ((object)a == null)
                return false;

            return FullAddress == a.FullAddress;
        }

        /// <summary>
        /// Folds each non-empty field of FullAddress in with the FNV constants; the postal code,
        /// which Equals does not compare, is left out. Unchecked lets the multiply wrap
        /// instead of throwing, even in a checked build. Null and empty fields are both skipped, so
        /// they hash alike.
        /// </summary>
        public override int GetHashCode()
        {
            unchecked
            {
                var hashInteger = (int)2166136261;
                if (!string.IsNullOrEmpty(StreetName))
                    hashInteger = (hashInteger * 16777619) ^ StreetName.GetHashCode();
                if (!string.IsNullOrEmpty(StreetNumber))
                    hashInteger = (hashInteger * 16777619) ^ StreetNumber.GetHashCode();
                if (!string.IsNullOrEmpty(City))
                    hashInteger = (hashInteger * 16777619) ^ City.GetHashCode();
                if (!string.IsNullOrEmpty(StreetNumberSuffix))
                    hashInteger = (hashInteger * 16777619) ^ StreetNumberSuffix.GetHashCode();
                if (!string.IsNullOrEmpty(Country))
                    hashInteger = (hashInteger * 16777619) ^ Country.GetHashCode();
                if (!string.IsNullOrEmpty(CommonPlaceName))
                    hashInteger = (hashInteger * 16777619) ^ CommonPlaceName.GetHashCode();
                return hashInteger;
            }
        }
    }
}
