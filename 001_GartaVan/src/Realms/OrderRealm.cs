/*
 * Defines how a ride order is stored in a Realm database. Addresses, car type, payment instrument,
 * receipt and taxi status are held as linked Realm objects. Two computed flags classify the order
 * from its integer Status. OrderRealmExtensions builds these objects from Order and converts them
 * back.
 */
using System;
using Realms;
using GartaVan.Model;
using GartaVan.Helpers;

namespace GartaVan.Realms
{
	public class OrderRealm : RealmObject
	{
		[PrimaryKey]
		public string Id { get; set; }
		public string UserId { get; set; }
		public string Name { get; set; }
		public string PhoneNumber { get; set; }
		public string Email { get; set; }
		public string OrderRef { get; set; }
		public DateTimeOffset OrderTime { get; set; }
		[Indexed]
		public long UnixOrderTime { get; set; }
		public AddressRealm PickupAddress { get; set; }
		public AddressRealm DestinationAddress { get; set; }
		public bool PrePaid { get; set; }
		public bool SharingAllowed { get; set; }
		public double EstimatedPrice { get; set; }
		public string EstimationCurrency { get; set; }
		public DateTimeOffset PickupTime { get; set; }
		public CarTypeOptionRealm CarTypeOption { get; set; }
		public string Notes { get; set; }
		public PaymentInstrumentRealm SelectedPaymentInstrument { get; set; }
		/// <summary>
		/// Stored as an int; IsOngoing and IsDone read it as RealmOrderStatus, while ToOrder casts
		/// it to OrderStatus.
		/// </summary>
		public int Status { get; set; }
		public string DiscountCode { get; set; }
		public int Rating { get; set; }
		public bool RatingIsSubmitted { get; set; }

		public OrderReceiptRealm OrderReceipt { get; set; }
		public TaxiOrderStatusInfoRealm TaxiOrderStatusinfo { get; set; }

		public DateTimeOffset UpdatedAt { get; set; }
		public DateTimeOffset CreatedAt { get; set; }
		public DateTimeOffset DropOffTime { get; set; }
		public int TimeZoneOffset { get; set; }
		public int NrOfPassengers { get; set; }
		public string Agreement { get; set; }
		public bool IsFixedPrice { get; set; }

		/// <summary>
		/// Getter-only and recomputed from Status and the clock on every read.
		/// </summary>
		public bool IsOngoing
		{
			get
			{
				switch ((RealmOrderStatus)Status)
				{
					case RealmOrderStatus.OrderReceived:
					case RealmOrderStatus.OrderAccepted:
					case RealmOrderStatus.Pickup:
					case RealmOrderStatus.Confirmed:
						return true;
					case RealmOrderStatus.BookedOrder:
						// A booked order counts as ongoing once pickup is less than 30 minutes
						// away or already past: pickup 14:20 with now 14:00 gives 14:30 > 14:20,
						// true; now 13:45 gives 14:15, false. DateTimeOffset compares instants, so
						// offsets don't matter.
						if (new DateTimeOffset(DateTime.Now).AddMinutes(30) > PickupTime)
						{
							return true;
						}
						return false;
					default:
						return false;
				}
			}
		}

		/// <summary>
		/// True only for BookingMissed and NoCarsAvailable; every other status value gives false.
		/// </summary>
		public bool IsDone
		{
			get
			{
				switch ((RealmOrderStatus)Status)
				{
					case RealmOrderStatus.BookingMissed:
					case RealmOrderStatus.NoCarsAvailable:
						return true;
					default:
						return false;
				}
			}
		}
	}
}
