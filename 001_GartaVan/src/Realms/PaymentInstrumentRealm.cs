/*
 * Persists payment instruments in Realm and maps them to and from the PaymentInstrument model.
 * PaymentInstrumentRealm holds the stored fields, keeps status and type as integer codes, and adds
 * two unstored display strings built from issuer, name and detail. The extension methods copy
 * every field one by one. One ToRealm creates a new object and adds it to a given realm, the other
 * overwrites an existing object in place. ToPaymentInstrument converts back, turning the integer
 * codes into enums and the timestamps into UTC values.
 */
using System;
using Newtonsoft.Json;
using Realms;
using GartaVan.Model;

namespace GartaVan.Realms
{
	public class PaymentInstrumentRealm : RealmObject
	{
		[PrimaryKey, PreserveAttribute, WovenProperty]
		public string Id { get; set; }

		[PreserveAttribute, WovenProperty]
		public string UserId { get; set; }

		[PreserveAttribute, WovenProperty]
		public string Name { get; set; }

		[PreserveAttribute, WovenProperty]
		public string Detail { get; set; }

		[PreserveAttribute, WovenProperty]
		public string Issuer { get; set; }


		[PreserveAttribute, WovenProperty]
		public string IssuerCountry { get; set; }

		[PreserveAttribute, WovenProperty]
		public string ExpireDate { get; set; }

		[PreserveAttribute, WovenProperty]
		public DateTimeOffset ExpireDateTime { get; set; }

		/// <summary>
		/// Holds the PaymentInstrumentStatus enum as its integer value, because the mappers below
		/// cast it to int on the way in and back to the enum on the way out.
		/// </summary>
		[PreserveAttribute, WovenProperty]
		public int Status { get; set; }

		[PreserveAttribute, WovenProperty]
		public int Type { get; set; }

		[PreserveAttribute, WovenProperty]
		public bool IsCompanyCard { get; set; }

		[PreserveAttribute, WovenProperty]
		public DateTimeOffset UpdatedAt { get; set; }

		[PreserveAttribute, WovenProperty]
		public DateTimeOffset CreatedAt { get; set; }

		/// <summary>
		/// Not persisted; it is computed on each read, for example Issuer "Visa" gives "visa.png",
		/// and it needs a non-null Issuer.
		/// </summary>
		[Ignored]
		public string IconSource => Issuer.ToLower()+".png";

		/// <summary>
		/// Not persisted; for example Name "visa" and Detail "1234" give "VISA ****1234", and both
		/// values must be non-null.
		/// </summary>
		[Ignored]
		public string Text => Name.ToUpper()+" ****"+Detail;


	}
	public static class PaymentInstrumentRealmExtensions
	{
		public static PaymentInstrumentRealm ToRealm(this PaymentInstrument paymentInstrument, Realm realm)
		{
			var paymentInstrumentRealm = new PaymentInstrumentRealm
			{
				Id = paymentInstrument.Id,
				UserId = paymentInstrument.UserId,
				Name = paymentInstrument.Name,
				Detail = paymentInstrument.Detail,
				Issuer = paymentInstrument.Issuer,
				IssuerCountry = paymentInstrument.IssuerCountry,
				ExpireDate = paymentInstrument.ExpireDate,
				ExpireDateTime = paymentInstrument.ExpireDateTime,
				Status = (int)paymentInstrument.Status,
				IsCompanyCard = paymentInstrument.IsCompanyCard,
				Type = (int)paymentInstrument.Type,
				UpdatedAt = paymentInstrument.UpdatedAt,
				CreatedAt = paymentInstrument.CreatedAt
	};
			// Adding makes the object managed by the realm, so the call has to run inside a write
			// transaction, and the returned instance is the stored one.
			realm.Add(paymentInstrumentRealm);
			return paymentInstrumentRealm;
		}

		/// <summary>
		/// Never touches a realm itself; if the target is already managed, the caller has to wrap
		/// this call in a write transaction, and the same instance is returned.
		/// </summary>
		public static PaymentInstrumentRealm ToRealm(this PaymentInstrument paymentInstrument, PaymentInstrumentRealm paymentInstrumentRealm)
		{
			paymentInstrumentRealm.Id = paymentInstrument.Id;
			paymentInstrumentRealm.UserId = paymentInstrument.UserId;
			paymentInstrumentRealm.Name = paymentInstrument.Name;
			paymentInstrumentRealm.Detail = paymentInstrument.Detail;
			paymentInstrumentRealm.Issuer = paymentInstrument.Issuer;
			paymentInstrumentRealm.IssuerCountry = paymentInstrument.IssuerCountry;
			paymentInstrumentRealm.ExpireDate = paymentInstrument.ExpireDate;
			paymentInstrumentRealm.ExpireDateTime = paymentInstrument.ExpireDateTime;
			paymentInstrumentRealm.Status = (int)paymentInstrument.Status;
			paymentInstrumentRealm.IsCompanyCard = paymentInstrument.IsCompanyCard;
			paymentInstrumentRealm.Type = (int)paymentInstrument.Type;
			paymentInstrumentRealm.UpdatedAt = paymentInstrument.UpdatedAt;
			paymentInstrumentRealm.CreatedAt = paymentInstrument.CreatedAt;
			return paymentInstrumentRealm;
		}

		/// <summary>
		/// Each timestamp is read back through UtcDateTime, so the offset is dropped and the model
		/// gets UTC times, and the integer codes are cast straight back to their enums.
		/// </summary>
		public static PaymentInstrument ToPaymentInstrument(this PaymentInstrumentRealm paymentInstrumentRealm)
		{
			return new PaymentInstrument
			{
				Id = paymentInstrumentRealm.Id,
				UserId = paymentInstrumentRealm.UserId,
				Name = paymentInstrumentRealm.Name,
				Detail = paymentInstrumentRealm.Detail,
				Issuer = paymentInstrumentRealm.Issuer,
				IssuerCountry = paymentInstrumentRealm.IssuerCountry,
				ExpireDate = paymentInstrumentRealm.ExpireDate,
				ExpireDateTime = paymentInstrumentRealm.ExpireDateTime.UtcDateTime,
				Status = (PaymentInstrumentStatus)paymentInstrumentRealm.Status,
				Type = (PaymentType)paymentInstrumentRealm.Type,
				IsCompanyCard = paymentInstrumentRealm.IsCompanyCard,
				UpdatedAt = paymentInstrumentRealm.UpdatedAt.UtcDateTime,
				CreatedAt = paymentInstrumentRealm.CreatedAt.UtcDateTime,
			};
		}
	}
}
