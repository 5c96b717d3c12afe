/*
 * Exposes the car type options from CarTypesHelper as an observable collection. The collection is
 * filled once at construction and is replaced only by assigning the property.
 */
using System.Collections.ObjectModel;
using GartaVan.Helpers;
using GartaVan.Model;
using GartaVan.Services;

namespace GartaVan.ViewModel
{
	public class ChooseCarViewModel : BaseViewModel
	{
		public ChooseCarViewModel()
		{
			CreateCollections();
			Title = App.AppTitle;
		}

		ObservableCollection<CarTypeOption> carTypes;
		public ObservableCollection<CarTypeOption> CarTypesCollection
		{
			get => carTypes;
			set
			{
				if (Equals(CarTypesCollection, value)) return;
				carTypes = value;
				OnPropertyChanged(nameof(CarTypesCollection));
			}
		}

		private void CreateCollections()
		{
			CarTypesCollection = CarTypesHelper.GetAll();
		}
	}
}
