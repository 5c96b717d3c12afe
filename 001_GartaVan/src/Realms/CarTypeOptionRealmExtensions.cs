/*
 * Converts car type options between the app's CarTypeOption model and CarTypeOptionRealm, and
 * stores the CarType enum as an int.
 */
using GartaVan.Model;
using Realms;

namespace GartaVan.Realms
{
    public static class CarTypeOptionRealmExtensions
    {
		public static CarTypeOptionRealm ToRealm(this CarTypeOption carTypeOption, Realm realm)
		{
			var carTypeOptionRealm = new CarTypeOptionRealm
			{
				CarType = (int)carTypeOption.CarType,
				CarTypeName = carTypeOption.CarTypeName,
				Description = carTypeOption.Description,
				Icon = carTypeOption.Icon
			};

			// Inserts a new row on every call and needs an open write transaction.
			realm.Add(carTypeOptionRealm);

			return carTypeOptionRealm;
		}
        
		public static CarTypeOption ToCarTypeOption(this CarTypeOptionRealm carTypeOptionRealm)
        {
			// The cast back to CarType does not check that the int names a defined member.
			return new CarTypeOption
			{
				CarType = (CarType)carTypeOptionRealm.CarType,
				CarTypeName = carTypeOptionRealm.CarTypeName,				
				Description = carTypeOptionRealm.Description,
				Icon = carTypeOptionRealm.Icon
			};           
        }   
    }
}
