using System;
using Realms;

namespace GartaVan.Realms
{
	/// <summary>
	/// Class <c>OrderSummaryRealm</c>
	/// </summary>
	public class OrderSummaryRealm : RealmObject
	{
		/// <summary>
		/// Realm primary key: Id must be unique per stored summary; adding an object with an
		/// existing Id fails unless it is added as an update.
		/// </summary>
		[PrimaryKey]
		[Preserve]
		public string Id { get; set; }
		/// <summary>
		/// Realm has no [Preserve] default here; every persisted member keeps it so the linker does
		/// not strip the property Realm binds to.
		/// </summary>
		[Preserve]
		public string UserId { get; set; }

		/// <summary>
		/// Property <c>OrderRef</c>
		/// </summary>
		/// Order reference number
		[Preserve]
		public string OrderRef { get; set; }

		/// <summary>
		/// Property <c>OrderTime</c>
		/// </summary>
		/// Ordering time in UTC
		[Preserve]
		public DateTimeOffset OrderTime { get; set; }


		/// <summary>
		/// Property <c>UnixOrderTime</c>
		/// </summary>
		/// Ordering time in unixtimestamp. Used to sort.
		[Indexed]
		[Preserve]
		public long UnixOrderTime { get; set; }

		/// <summary>
		/// StartTime, EndTime and the other DateTimeOffset values are stored by Realm as a UTC
		/// instant, so the original offset is not kept on reading back.
		/// </summary>
		[Preserve]
		public DateTimeOffset StartTime { get; set; }
		[Preserve]
		public DateTimeOffset EndTime { get; set; }

		/// <summary>
		/// Property <c>TripLength</c>
		/// </summary>
		/// Miles from start to destination (in miles)
		[Preserve]
		public double TripLength { get; set; }

		/// <summary>
		/// Property <c>From</c>
		/// </summary>
		/// String (google maps address) of start
		[Preserve]
		public string From { get; set; }

		/// <summary>
		/// Property <c>To</c>
		/// </summary>
		/// String (google maps address) of destination
		[Preserve]
		public string To { get; set; }

		[Preserve]
		public string Info { get; set; }

		[Preserve]
		public string BookingId { get; set; }

		[Preserve]
		public string TaxiCompany { get; set; }

		[Preserve]
		public string ServiceNumber { get; set; }

		[Preserve]
		public string Car { get; set; }

		[Preserve]
		public string DriverId { get; set; }

		/// <summary>
		/// Property <c>Driver</c>
		/// </summary>
		/// Driver's name
		[Preserve]
		public string Driver { get; set; }

		[Preserve]
		public string ReceiptNo { get; set; }

		/// <summary>
		/// Property <c>UriToReceipt</c>
		/// </summary>
		/// Receipt URI
		[Preserve]
		public string UriToReceipt { get; set; }

		/// <summary>
		/// Amounts are double, so sums and VAT can show binary rounding, for example 0.1 + 0.2
		/// gives 0.30000000000000004.
		/// </summary>
		[Preserve]
		public double VatPercent { get; set; }

		[Preserve]
		public double Sum { get; set; }

		[Preserve]
		public double SumChargedFromPI { get; set; }

		[Preserve]
		public string Currency { get; set; }

		/// <summary>
		/// Property <c>PaymentInstrumentChargeTime</c>
		/// </summary>
		[Preserve]
		public DateTimeOffset PaymentInstrumentChargeTime { get; set; }

		[Preserve]
		public string OrderPaymentInstrumentId { get; set; }

		/// <summary>
		/// Payment instrument types are stored as int because Realm does not persist enums
		/// directly.
		/// </summary>
		[Preserve]
		public int OrderPaymentInstrumentType { get; set; }

		[Preserve]
		public int ReceiptPaymentInstrumentType { get; set; }

		[Preserve]
		public string DiscountCode { get; set; }

		[Preserve]
		public double Discount { get; set; }


		/// <summary>
		/// Property <c>Status</c> 
		/// </summary>
		/// Order status: Finished, Cancelled etc ...
		[Preserve]
		public int Status { get; set; }
		[Preserve]
		public DateTimeOffset UpdatedAt { get; set; }
		[Preserve]
		public DateTimeOffset CreatedAt { get; set; }

		[Preserve]
		public int Rating { get; set; }
		[Preserve]
		public bool RatingIsSubmitted { get; set; }

		//Need this Constructor for Realm to work
		[Preserve]
		public OrderSummaryRealm()
		{
		}
	}
}
