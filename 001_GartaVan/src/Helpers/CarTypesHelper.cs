using System.Collections.ObjectModel;
using GartaVan.Model;
using GartaVan.Services;

namespace GartaVan.Helpers
{
	/// <summary>
	/// The vehicle types the rider can choose from, shared by the car choice page and the order
	/// state.
	/// </summary>
	public static class CarTypesHelper
	{
		/// <summary>
		/// Builds a new collection on every call.
		/// </summary>
		public static ObservableCollection<CarTypeOption> GetAll()
		{
			var carTypes = new ObservableCollection<CarTypeOption>();

			// The options depend on the two-letter language of L10n.Locale(). Finnish gets
			// localized texts, English fixed texts; both start with "Any", the type that
			// OrderStateService picks for up to four passengers. Any other language leaves the
			// collection empty.
			switch (L10n.Locale().TwoLetterISOLanguageName)
			{
				case "fi":
					carTypes.Add(new CarTypeOption
					{
						CarType = CarType.Any,
						CarTypeName = L10n.Localize("CarTypeNameAny"),
						Description = L10n.Localize("CarTypeDescriptionAny"),
						Icon = "icons8_Address_Book_100px.png"
					});
					carTypes.Add(new CarTypeOption
					{
						CarType = CarType.Sedan,
						CarTypeName = L10n.Localize("CarTypeNameSedan"),
						Description = L10n.Localize("CarTypeDescriptionSedan"),
						Icon = "sedan.png"
					});
					carTypes.Add(new CarTypeOption
					{
						CarType = CarType.Combi,
						CarTypeName = L10n.Localize("CarTypeNameCombi"),
						Description = L10n.Localize("CarTypeDescriptionCombi"),
						Icon = "suv.png"
					});
					carTypes.Add(new CarTypeOption
					{
						CarType = CarType.MiniBus,
						CarTypeName = L10n.Localize("CarTypeNameMinibus"),
						Description = L10n.Localize("CarTypeDescriptionMinibus"),
						Icon = "bus.png"
					});
					carTypes.Add(new CarTypeOption
					{
						CarType = CarType.Eco,
						CarTypeName = (App.AppName == "Obnovex") ? "Obnovex Green" : L10n.Localize("CarTypeNameEco"),
						Description = L10n.Localize("CarTypeDescriptionEco"),
						Icon = "eco.png"
					});
					break;
				case "en":
					carTypes.Add(new CarTypeOption
					{
						CarType = CarType.Any,
						CarTypeName = L10n.Localize("CarTypeNameAny"),
						Description = L10n.Localize("CarTypeDescriptionAny"),
						Icon = "icons8_Address_Book_100px.png"
					});
					carTypes.Add(new CarTypeOption
					{
						CarType = CarType.Sedan,
						CarTypeName = "Regular",
						Description = "1-4 persons",
						Icon = "icons8_Address_Book_100px.png"
					});
					carTypes.Add(new CarTypeOption
					{
						CarType = CarType.Combi,
						CarTypeName = "Combi",
						Description = "1-4 persons, luggages",
						Icon = "suv.png"
					});
					carTypes.Add(new CarTypeOption
					{
						CarType = CarType.MiniBus,
						CarTypeName = "Minibus",
						Description = "1-8 persons",
						Icon = "bus.png"
					});
					carTypes.Add(new CarTypeOption
					{
						CarType = CarType.Eco,
						CarTypeName = (App.AppName == "Obnovex") ? "Obnovex Green" : L10n.Localize("Eco"),
						Description = "1-4 persons",
						Icon = "eco.png"
					});
					break;
			}

			return carTypes;
		}
	}
}
