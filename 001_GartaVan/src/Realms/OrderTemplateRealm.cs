/*
 * Stores a reusable order setup in Realm: pickup and destination addresses, prepayment flag, car
 * type option, notes and payment instrument, the object-typed ones held as links to other Realm
 * objects.
 */
using Realms;

namespace GartaVan.Realms
{
    public class OrderTemplateRealm : RealmObject
	{

		[PreserveAttribute, WovenProperty]
		public AddressRealm PickupAddress { get; set; }


		[PreserveAttribute, WovenProperty]
		public AddressRealm DestinationAddress { get; set; }

		[PreserveAttribute, WovenProperty]
		public bool PrePaid { get; set; }

		[PreserveAttribute, WovenProperty]
		public CarTypeOptionRealm CarTypeOption { get; set; }


		[PreserveAttribute, WovenProperty]
		public string Notes { get; set; }


		[PreserveAttribute, WovenProperty]
		public PaymentInstrumentRealm PaymentInstrument { get; set; }
	}
}
