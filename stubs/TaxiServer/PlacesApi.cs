// Stand-in for the places web API (autocomplete, place details, reverse geocode, nearby search),
// served under {GARTAVAN_API_PATH}places/ in the JSON shape the app's GooglePlaceApi reads.
// Predictions are built from the text typed ("street [number][, city]"), a place id carries that
// text, and details split it into street, number, city and country with a position computed from
// the city and the street; a reverse geocode gives an address for any position (the one handed out
// by details when the position is one of those), so an address picked either way is complete.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;
using TaxiServer.Wire;

namespace TaxiServer
{
    /// <summary>
    /// Answers four places routes (autocomplete, details, reverse geocode and nearby search) from a
    /// fixed table of ten Finnish and Swedish cities and two street-name lists rather than from any
    /// map data. Autocomplete splits the typed text on commas and pairs the street with matching or
    /// nearby cities. Each prediction's place id packs the description and the bias point, and
    /// details unpacks them to build the address components and a position. Details records every
    /// position it hands out in state.KnownPlaces under state.Sync, so a reverse geocode or nearby
    /// search within 50 m returns that same description. Anywhere else, those two routes build an
    /// address from hashes of the grid squares the position falls in.
    /// </summary>
    internal static class PlacesApi
    {
        private class City
        {
            public string Name;
            public string SwedishName;
            public string Country;
            public double Latitude;
            public double Longitude;
            public string PostalCode;
        }

        private static readonly City[] Cities =
        {
            new City { Name = "Helsinki", SwedishName = "Helsingfors", Country = "FI", Latitude = 60.16986, Longitude = 24.93838, PostalCode = "00100" },
            new City { Name = "Espoo", SwedishName = "Esbo", Country = "FI", Latitude = 60.20547, Longitude = 24.65591, PostalCode = "02100" },
            new City { Name = "Vantaa", SwedishName = "Vanda", Country = "FI", Latitude = 60.29349, Longitude = 25.03778, PostalCode = "01300" },
            new City { Name = "Tampere", SwedishName = "Tammerfors", Country = "FI", Latitude = 61.49780, Longitude = 23.76100, PostalCode = "33100" },
            new City { Name = "Turku", SwedishName = "Åbo", Country = "FI", Latitude = 60.45180, Longitude = 22.26660, PostalCode = "20100" },
            new City { Name = "Lahti", SwedishName = "Lahtis", Country = "FI", Latitude = 60.98267, Longitude = 25.66151, PostalCode = "15100" },
            new City { Name = "Oulu", SwedishName = "Uleåborg", Country = "FI", Latitude = 65.01210, Longitude = 25.46510, PostalCode = "90100" },
            new City { Name = "Stockholm", SwedishName = "Stockholm", Country = "SE", Latitude = 59.32932, Longitude = 18.06858, PostalCode = "111 20" },
            new City { Name = "Göteborg", SwedishName = "Göteborg", Country = "SE", Latitude = 57.70887, Longitude = 11.97456, PostalCode = "411 04" },
            new City { Name = "Malmö", SwedishName = "Malmö", Country = "SE", Latitude = 55.60498, Longitude = 13.00382, PostalCode = "211 20" },
        };

        private static readonly string[] FinnishStreets = { "Asemakatu", "Kauppakatu", "Koulukatu", "Puistokatu", "Rantatie", "Kirkkokatu", "Teollisuuskatu", "Myllytie", "Satamakatu", "Torikatu", "Koivukuja", "Mäntytie" };
        private static readonly string[] SwedishStreets = { "Storgatan", "Kungsgatan", "Drottninggatan", "Skolgatan", "Parkvägen", "Kyrkogatan", "Hamngatan", "Järnvägsgatan", "Björkvägen", "Tallstigen" };

        public static void Map(WebApplication app, ServerState state)
        {
            // G1: input, language, location=lat,lng, radius, key.
            app.MapGet("/places/autocomplete/json", (HttpRequest request) =>
            {
                // Any non-empty key is accepted and its value is never checked, whereas a real
                // places service rejects keys it does not recognise.
                if (string.IsNullOrEmpty(request.Query["key"]))
                    return Json.Ok(new { status = "REQUEST_DENIED", predictions = new object[0] });
                var language = Language(request);
                var bias = LatLng(request.Query["location"]) ?? (0, 0);
                var predictions = Predictions(request.Query["input"], language, bias).ToList();
                return Json.Ok(new { status = predictions.Count > 0 ? "OK" : "ZERO_RESULTS", predictions });
            });

            // G2: placeid, language, key.
            app.MapGet("/places/details/json", (HttpRequest request) =>
            {
                if (string.IsNullOrEmpty(request.Query["key"]))
                    return Json.Ok(new { status = "REQUEST_DENIED" });
                var place = DecodePlaceId(request.Query["placeid"]);
                if (place == null)
                    return Json.Ok(new { status = "NOT_FOUND" });
                var item = Item(place.Value.Description, Language(request), place.Value.Bias, null);
                lock (state.Sync)
                {
                    state.KnownPlaces.Add((item.Latitude, item.Longitude, place.Value.Description));
                }
                return Json.Ok(new { status = "OK", result = item.Json });
            });

            // G3: latlng=lat,lng, language, key.
            app.MapGet("/places/geocode/json", (HttpRequest request) =>
            {
                if (string.IsNullOrEmpty(request.Query["key"]))
                    return Json.Ok(new { status = "REQUEST_DENIED", results = new object[0] });
                var position = LatLng(request.Query["latlng"]);
                if (position == null)
                    return Json.Ok(new { status = "INVALID_REQUEST", results = new object[0] });
                var item = Reverse(state, position.Value, Language(request));
                return Json.Ok(new { status = "OK", results = new[] { item.Json } });
            });

            // G4: location=lat,lng, radius, language, key: the addresses at the point and at two
            // points on the circle, as predictions.
            app.MapGet("/places/nearbysearch/json", (HttpRequest request) =>
            {
                if (string.IsNullOrEmpty(request.Query["key"]))
                    return Json.Ok(new { status = "REQUEST_DENIED", predictions = new object[0] });
                var position = LatLng(request.Query["location"]);
                if (position == null)
                    return Json.Ok(new { status = "INVALID_REQUEST", predictions = new object[0] });
                double.TryParse(request.Query["radius"], NumberStyles.Float, CultureInfo.InvariantCulture, out var radius);
                var km = Math.Max(radius, 50) / 1000.0;
                var language = Language(request);
                var points = new[]
                {
                    position.Value,
                    ServerState.Offset(position.Value.Latitude, position.Value.Longitude, km, 0),
                    ServerState.Offset(position.Value.Latitude, position.Value.Longitude, km, Math.PI),
                };
                var predictions = points.Select(p => Prediction(Reverse(state, p, language).Description, p)).GroupBy(p => p.description).Select(g => g.First()).ToList();
                return Json.Ok(new { status = "OK", predictions });
            });
        }

        /// <summary>
        /// One prediction, with the JSON names the app reads.
        /// </summary>
        private class PredictionJson
        {
            public string description { get; set; }
            public string id { get; set; }
            public string place_id { get; set; }
            public string reference { get; set; }
            public string subtitle { get; set; }
        }

        private class PlaceItem
        {
            public string Description;
            public double Latitude;
            public double Longitude;
            public object Json;
        }

        private static IEnumerable<PredictionJson> Predictions(string input, string language, (double Latitude, double Longitude) bias)
        {
            var parts = (input ?? string.Empty).Split(',').Select(p => p.Trim()).Where(p => p.Length > 0).ToArray();
            if (parts.Length == 0)
                yield break;

            var street = Capitalize(parts[0]);
            IEnumerable<string> places;
            if (parts.Length > 1)
            {
                var typed = parts[1];
                var matches = Cities.Where(c => c.Name.StartsWith(typed, StringComparison.OrdinalIgnoreCase) || c.SwedishName.StartsWith(typed, StringComparison.OrdinalIgnoreCase)).ToList();
                if (matches.Count > 0)
                {
                    places = matches.Take(3).Select(c => $"{c.Name}, {CountryName(c.Country, language)}");
                }
                else
                {
                    // A city missing from the table still yields one prediction built from
                    // whatever was typed, so any city name gives a result; a real service only
                    // suggests places it knows.
                    var country = parts.Length > 2 ? parts[2] : CountryName(Nearest(bias).Country, language);
                    places = new[] { $"{Capitalize(typed)}, {country}" };
                }
            }
            else
            {
                var from = bias == (0, 0) ? (Cities[0].Latitude, Cities[0].Longitude) : bias;
                places = Cities.OrderBy(c => ServerState.DistanceKm(from.Item1, from.Item2, c.Latitude, c.Longitude)).Take(3)
                    .Select(c => $"{c.Name}, {CountryName(c.Country, language)}");
            }

            foreach (var place in places)
            {
                yield return Prediction($"{street}, {place}", bias);
            }
        }

        private static PredictionJson Prediction(string description, (double Latitude, double Longitude) bias)
        {
            var placeId = EncodePlaceId(description, bias);
            var comma = description.IndexOf(',');
            return new PredictionJson
            {
                description = description,
                id = ServerState.StableHash(placeId).ToString("x8", CultureInfo.InvariantCulture),
                place_id = placeId,
                reference = placeId,
                subtitle = comma < 0 ? string.Empty : description.Substring(comma + 1).Trim(),
            };
        }

        /// <summary>
        /// Splits "Street 12b, City, Country" into address components with a position: the city's
        /// centre (or, for a city the stand-in does not know, the point the search was made near)
        /// moved 0.3-4 km in a direction given by the street name, and 12 m per house number
        /// along the street. <paramref name="position"/>, when given, is used as it is.
        /// </summary>
        private static PlaceItem Item(string description, string language, (double Latitude, double Longitude) bias, (double Latitude, double Longitude)? position)
        {
            var parts = description.Split(',').Select(p => p.Trim()).ToArray();
            var streetPart = parts[0];
            var cityName = parts.Length > 1 ? parts[1] : string.Empty;
            var countryName = parts.Length > 2 ? parts[2] : string.Empty;

            var match = Regex.Match(streetPart, @"^(?<street>.*?\D)\s+(?<number>\d.*)$");
            var streetName = match.Success ? match.Groups["street"].Value.Trim() : streetPart;
            var number = match.Success ? match.Groups["number"].Value.Trim() : string.Empty;

            var city = Cities.FirstOrDefault(c => string.Equals(c.Name, cityName, StringComparison.OrdinalIgnoreCase) || string.Equals(c.SwedishName, cityName, StringComparison.OrdinalIgnoreCase));
            var countryCode = city?.Country ?? CountryCode(countryName);
            var country = countryCode != null ? CountryName(countryCode, language) : countryName;
            if (city != null)
                cityName = city.Name;

            if (position == null)
            {
                var centre = city != null ? (city.Latitude, city.Longitude) : bias != (0, 0) ? bias : (Cities[0].Latitude, Cities[0].Longitude);
                var hash = ServerState.StableHash(streetName.ToLowerInvariant() + "|" + cityName.ToLowerInvariant());
                var bearing = hash % 360 * Math.PI / 180;
                var start = ServerState.Offset(centre.Item1, centre.Item2, 0.3 + hash % 3700 / 1000.0, bearing);
                int.TryParse(Regex.Match(number, @"^\d+").Value, out var houseNumber);
                // The position comes from a hash of the street and city names plus 12 m per house
                // number. Coordinates therefore repeat for the same address but match no real map,
                // unlike a geocoder that looks the address up.
                position = ServerState.Offset(start.Latitude, start.Longitude, houseNumber * 0.012, bearing + Math.PI / 2);
            }

            var components = new List<object>();
            if (number.Length > 0)
                components.Add(Component(number, "street_number"));
            components.Add(Component(streetName, "route"));
            if (cityName.Length > 0)
            {
                components.Add(Component(cityName, "locality", "political"));
                components.Add(Component(cityName, "postal_town"));
                components.Add(Component(cityName, "administrative_area_level_3", "political"));
            }
            if (country.Length > 0)
                components.Add(new { long_name = country, short_name = countryCode ?? country, types = new[] { "country", "political" } });
            if (city != null)
                components.Add(Component(city.PostalCode, "postal_code"));

            var formatted = string.Join(", ", new[] { streetPart, string.Join(" ", new[] { city?.PostalCode, cityName }.WhereNotEmpty()), country }.WhereNotEmpty());
            var placeId = EncodePlaceId(description, bias);
            return new PlaceItem
            {
                Description = description,
                Latitude = position.Value.Latitude,
                Longitude = position.Value.Longitude,
                Json = new
                {
                    address_components = components,
                    formatted_address = formatted,
                    geometry = new { location = new { lat = position.Value.Latitude, lng = position.Value.Longitude } },
                    name = streetPart,
                    place_id = placeId,
                    types = new[] { number.Length > 0 ? "street_address" : "route" },
                },
            };
        }

        /// <summary>
        /// The address at a position: one handed out by place details within 50 m, otherwise a
        /// street of the nearest city chosen by the ~200 m square the position is in, with a house
        /// number chosen by the ~20 m square.
        /// </summary>
        private static PlaceItem Reverse(ServerState state, (double Latitude, double Longitude) position, string language)
        {
            string description;
            lock (state.Sync)
            {
                description = state.KnownPlaces
                    .Where(p => ServerState.DistanceKm(p.Latitude, p.Longitude, position.Latitude, position.Longitude) < 0.05)
                    .OrderBy(p => ServerState.DistanceKm(p.Latitude, p.Longitude, position.Latitude, position.Longitude))
                    .Select(p => p.Description)
                    .FirstOrDefault();
            }
            if (description == null)
            {
                var city = Nearest(position);
                var streets = city.Country == "SE" ? SwedishStreets : FinnishStreets;
                // The street is picked by hashing the roughly 200 m grid square of the position,
                // and the house number (1 to 60) by hashing the roughly 20 m square. Any valid
                // point therefore gets an invented address, where a real reverse geocoder returns
                // the actual address or none.
                var street = streets[ServerState.StableHash(Grid(position, 0.002)) % streets.Length];
                var number = 1 + ServerState.StableHash(Grid(position, 0.0002)) % 60;
                description = $"{street} {number}, {city.Name}, {CountryName(city.Country, language)}";
            }
            return Item(description, language, position, position);
        }

        private static object Component(string name, params string[] types)
        {
            return new { long_name = name, short_name = name, types };
        }

        private static string Grid((double Latitude, double Longitude) position, double size)
        {
            return string.Format(CultureInfo.InvariantCulture, "{0}:{1}", Math.Floor(position.Latitude / size), Math.Floor(position.Longitude / size));
        }

        private static City Nearest((double Latitude, double Longitude) position)
        {
            return Cities.OrderBy(c => ServerState.DistanceKm(position.Latitude, position.Longitude, c.Latitude, c.Longitude)).First();
        }

        private static string CountryName(string code, string language)
        {
            if (code == "SE")
                return language == "fi" ? "Ruotsi" : language == "sv" ? "Sverige" : "Sweden";
            return language == "fi" ? "Suomi" : "Finland";
        }

        private static string CountryCode(string countryName)
        {
            switch ((countryName ?? string.Empty).Trim().ToLowerInvariant())
            {
                case "suomi":
                case "finland":
                    return "FI";
                case "ruotsi":
                case "sverige":
                case "sweden":
                    return "SE";
                default:
                    return null;
            }
        }

        private static string Language(HttpRequest request)
        {
            string language = request.Query["language"];
            return string.IsNullOrEmpty(language) ? "fi" : language.ToLowerInvariant();
        }

        private static (double Latitude, double Longitude)? LatLng(string text)
        {
            var parts = (text ?? string.Empty).Split(',');
            if (parts.Length == 2 &&
                double.TryParse(parts[0], NumberStyles.Float, CultureInfo.InvariantCulture, out var lat) &&
                double.TryParse(parts[1], NumberStyles.Float, CultureInfo.InvariantCulture, out var lng) &&
                Math.Abs(lat) <= 90 && Math.Abs(lng) <= 180)
                return (lat, lng);
            return null;
        }

        private static string Capitalize(string text)
        {
            text = Regex.Replace(text.Trim(), @"\s+", " ");
            return text.Length == 0 ? text : char.ToUpperInvariant(text[0]) + text.Substring(1);
        }

        /// <summary>
        /// A place id carries the description and the point the search was made near.
        /// </summary>
        private static string EncodePlaceId(string description, (double Latitude, double Longitude) bias)
        {
            var text = string.Format(CultureInfo.InvariantCulture, "{0}|{1}|{2}", description, bias.Latitude, bias.Longitude);
            return "gv_" + Convert.ToBase64String(Encoding.UTF8.GetBytes(text)).TrimEnd('=').Replace('+', '-').Replace('/', '_');
        }

        private static (string Description, (double Latitude, double Longitude) Bias)? DecodePlaceId(string placeId)
        {
            if (placeId == null || !placeId.StartsWith("gv_", StringComparison.Ordinal))
                return null;
            try
            {
                var base64 = placeId.Substring(3).Replace('-', '+').Replace('_', '/');
                base64 = base64.PadRight(base64.Length + (4 - base64.Length % 4) % 4, '=');
                var parts = Encoding.UTF8.GetString(Convert.FromBase64String(base64)).Split('|');
                if (parts.Length != 3 || parts[0].Trim().Length == 0)
                    return null;
                return (parts[0], (double.Parse(parts[1], CultureInfo.InvariantCulture), double.Parse(parts[2], CultureInfo.InvariantCulture)));
            }
            catch (FormatException)
            {
                return null;
            }
        }
    }
}
