/*
 * Converts ride orders and their receipts between the Order model and the Realm objects stored in
 * the database. ToRealm copies fields into a new OrderRealm and converts the nested addresses, car
 * type and status info through their own ToRealm methods. It links a payment instrument that is
 * already stored, matched by Id, and then adds the order to the given Realm. Receipts go through
 * the separate OrderReceipt overloads. ToOrder and ToOrderReceipt copy stored data back into plain
 * model objects. Calls that add or change stored objects must run inside a write transaction on
 * that Realm.
 */
using System.Linq;
using Newtonsoft.Json;
using Realms;
using GartaVan.Helpers;
using GartaVan.Model;

namespace GartaVan.Realms
{
	public static class OrderRealmExtensions
	{
		/// <summary>
		/// Converts and adds in one step and returns the instance that was added. Because update is
		/// false, an Id that is already stored makes Realm throw rather than overwrite the existing
		/// order.
		/// </summary>
		public static OrderRealm ToRealm(this Order order, Realm realm)
		{
			// UnixOrderTime is derived here from OrderTime so the indexed copy matches it, and the
			// Status enum is kept as its int value.
			OrderRealm orderRealm = new OrderRealm
			{
				Id = order.Id,
				UserId = order.UserId,
				Name = order.Name,
				PhoneNumber = order.PhoneNumber,
				Email = order.Email,
				OrderRef = order.OrderRef,
				OrderTime = order.OrderTime,
				UnixOrderTime = order.OrderTime.ToUnixTimeSeconds(),
				PickupAddress = order.PickupAddress.ToRealm(realm),
				PrePaid = order.PrePaid,
				SharingAllowed = order.SharingAllowed,
				EstimatedPrice = order.EstimatedPrice,
				EstimationCurrency = order.EstimationCurrency,
				PickupTime = order.PickupTime,
				CarTypeOption = order.CarTypeOption.ToRealm(realm),
				Notes = order.Notes,
				CreatedAt = order.CreatedAt,
				Status = (int)order.Status,
				DiscountCode = order.DiscountCode,
				Rating = order.Rating,
				RatingIsSubmitted = order.RatingIsSubmitted,
				TaxiOrderStatusinfo = order.TaxiOrderStatusInfo?.ToRealm(realm),
				UpdatedAt = order.UpdatedAt,
				DropOffTime = order.DropOffTime,
				TimeZoneOffset = order.TimeZoneOffset,
				NrOfPassengers = order.NrOfPassengers,
				Agreement = order.Agreement,
				IsFixedPrice = order.IsFixedPrice
			};
			
			// Left null when the order has no destination, so an order can be stored without one.
			if (order.DestinationAddress != null)
				orderRealm.DestinationAddress = order.DestinationAddress.ToRealm(realm);
			// Reuses the payment instrument already stored under the same Id instead of creating a
			// copy; if none is stored, Find returns null and the link stays empty.
			if (order.SelectedPaymentInstrument != null)
				orderRealm.SelectedPaymentInstrument = realm.Find<PaymentInstrumentRealm>(order.SelectedPaymentInstrument.Id);
			realm.Add(orderRealm, false);
			return orderRealm;
		}

		/// <summary>
		/// Builds a plain Order from stored fields; optional links such as the destination, payment
		/// instrument and status info become null when absent.
		/// </summary>
		public static Order ToOrder(this OrderRealm orderRealm)
		{
			var order = new Order
			{
				Id = orderRealm.Id,
				UserId = orderRealm.UserId,
				Name = orderRealm.Name,
				PhoneNumber = orderRealm.PhoneNumber,
				Email = orderRealm.Email,
				OrderRef = orderRealm.OrderRef,
				OrderTime = orderRealm.OrderTime,
				PickupAddress = orderRealm.PickupAddress?.ToAddress(),
				DestinationAddress = orderRealm.DestinationAddress?.ToAddress(),
				PrePaid = orderRealm.PrePaid,
				SharingAllowed = orderRealm.SharingAllowed,
				EstimatedPrice = orderRealm.EstimatedPrice,
				EstimationCurrency = orderRealm.EstimationCurrency,
				PickupTime = orderRealm.PickupTime,
				CarTypeOption = orderRealm.CarTypeOption.ToCarTypeOption(),
				Notes = orderRealm.Notes,
				SelectedPaymentInstrument = orderRealm.SelectedPaymentInstrument?.ToPaymentInstrument(),
				Status = (OrderStatus)orderRealm.Status,
				DiscountCode = orderRealm.DiscountCode,
				Rating = orderRealm.Rating,
				RatingIsSubmitted = orderRealm.RatingIsSubmitted,
				TaxiOrderStatusInfo = orderRealm.TaxiOrderStatusinfo?.ToTaxiOrderStatusinfo(),
				UpdatedAt = orderRealm.UpdatedAt,
				CreatedAt = orderRealm.CreatedAt,
				DropOffTime = orderRealm.DropOffTime,
				TimeZoneOffset = orderRealm.TimeZoneOffset,
				NrOfPassengers = orderRealm.NrOfPassengers,
				Agreement = orderRealm.Agreement,
				IsFixedPrice = orderRealm.IsFixedPrice
			};
			
			// The receipt is converted only when one is linked; otherwise OrderReceipt keeps the
			// default that Order gives it.
			if (orderRealm.OrderReceipt != null)
				order.OrderReceipt = orderRealm.OrderReceipt.ToOrderReceipt();
			
			return order;
		}

		/// <summary>
		/// Copies every field onto the given object and returns that same object, with the payment
		/// type enum kept as its int value. If the target is already managed, the caller must be
		/// inside a write transaction.
		/// </summary>
		public static OrderReceiptRealm ToRealm(this OrderReceipt orderReceipt, OrderReceiptRealm orderReceiptRealm)
		{
			orderReceiptRealm.Id = orderReceipt.Id;
			orderReceiptRealm.StartTime = orderReceipt.StartTime;
			orderReceiptRealm.EndTime = orderReceipt.EndTime;
			orderReceiptRealm.TripLength = orderReceipt.TripLength;
			orderReceiptRealm.From = orderReceipt.From;
			orderReceiptRealm.To = orderReceipt.To;
			orderReceiptRealm.BookingId = orderReceipt.BookingId;
			orderReceiptRealm.TaxiCompany = orderReceipt.TaxiCompany;
			orderReceiptRealm.ServiceNumber = orderReceipt.ServiceNumber;
			orderReceiptRealm.Car = orderReceipt.Car;
			orderReceiptRealm.DriverId = orderReceipt.DriverId;
			orderReceiptRealm.Driver = orderReceipt.Driver;
			orderReceiptRealm.ReceiptNo = orderReceipt.ReceiptNo;
			orderReceiptRealm.UriToReceipt = orderReceipt.UriToReceipt;
			orderReceiptRealm.VatPercent = orderReceipt.VatPercent;
			orderReceiptRealm.Sum = orderReceipt.Sum;
			orderReceiptRealm.SumChargedFromPI = orderReceipt.SumChargedFromPI;
			orderReceiptRealm.Currency = orderReceipt.Currency;
			orderReceiptRealm.ReceiptPaymentInstrumentType = (int)orderReceipt.ReceiptPaymentInstrumentType;
			orderReceiptRealm.Discount = orderReceipt.Discount;
			orderReceiptRealm.UpdatedAt = orderReceipt.UpdatedAt;
			orderReceiptRealm.CreatedAt = orderReceipt.CreatedAt;
			return orderReceiptRealm;
		}

		/// <summary>
		/// Fills a fresh unmanaged receipt object and adds it with update false. The instance
		/// passed to Add is the one returned.
		/// </summary>
		public static OrderReceiptRealm ToRealm(this OrderReceipt orderReceipt, Realm realm)
		{
			OrderReceiptRealm orderReceiptRealmToAdd = new OrderReceiptRealm();
			realm.Add<OrderReceiptRealm>(orderReceipt.ToRealm(orderReceiptRealmToAdd), update: false);
			return orderReceiptRealmToAdd;
		}

		public static OrderReceipt ToOrderReceipt(this OrderReceiptRealm orderReceiptRealm)
		{
			// StartTime and EndTime are re-expressed in the device's local offset (same instant),
			// while UpdatedAt and CreatedAt are copied as stored.
			return new OrderReceipt
			{
				Id = orderReceiptRealm.Id,
				StartTime = orderReceiptRealm.StartTime.ToLocalTime(),
				EndTime = orderReceiptRealm.EndTime.ToLocalTime(),
				TripLength = orderReceiptRealm.TripLength,
				From = orderReceiptRealm.From,
				To = orderReceiptRealm.To,
				BookingId = orderReceiptRealm.BookingId,
				TaxiCompany = orderReceiptRealm.TaxiCompany,
				ServiceNumber = orderReceiptRealm.ServiceNumber,
				Car = orderReceiptRealm.Car,
				DriverId = orderReceiptRealm.DriverId,
				Driver = orderReceiptRealm.Driver,
				ReceiptNo = orderReceiptRealm.ReceiptNo,
				UriToReceipt = orderReceiptRealm.UriToReceipt,
				VatPercent = orderReceiptRealm.VatPercent,
				Sum = orderReceiptRealm.Sum,
				SumChargedFromPI = orderReceiptRealm.SumChargedFromPI,
				Currency = orderReceiptRealm.Currency,
				ReceiptPaymentInstrumentType = (PaymentType)orderReceiptRealm.ReceiptPaymentInstrumentType,
				Discount = orderReceiptRealm.Discount,
				UpdatedAt = orderReceiptRealm.UpdatedAt,
				CreatedAt = orderReceiptRealm.CreatedAt
			};
		}
	}
}
