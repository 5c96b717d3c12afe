/*
 * Converts taxi order status data between the TaxiOrderStatusInfo model and a Realm-persisted
 * copy, field by field in both directions. ToRealm builds the persisted object and adds it to the
 * given realm, so it must run inside an open write transaction on that realm.
 * ToTaxiOrderStatusinfo builds a separate model object from a stored one. The status enum is
 * stored as its int value and cast back on read.
 */
using Realms;
using GartaVan.Model;

namespace GartaVan.Realms
{
    /// <summary>
    /// Maps the TaxiOrderStatusInfo model to Realm.
    /// </summary>
    public class TaxiOrderStatusInfoRealm : RealmObject
    {
        /// <summary>
        /// Preserve keeps each property from being removed by the linker.
        /// </summary>
        [Preserve]
        public bool AllowShowCarPhoneNr { get; set; }
        [Preserve]
        public string BookingId { get; set; }
        [Preserve]
        public string CarInfo { get; set; }
        [Preserve]
        public double Latitude { get; set; }
        [Preserve]
        public double Longitude { get; set; }
        [Preserve]
        public int Carnumber { get; set; }
        [Preserve]
        public string CarPhoneNr { get; set; }
        [Preserve]
        public int WaitingMinutes { get; set; }
        [Preserve]
        public string OrderId { get; set; }
        /// <summary>
        /// Holds the TaxiOrderStatus enum as an int. Casting back never fails, so an int with no
        /// matching enum member comes back as an undefined enum value.
        /// </summary>
        [Preserve]
        public int OrderStatus { get; set; }
        [Preserve]
        public string OrderStatusInfo { get; set; }
        [Preserve]
        public string TaxiCompanyPhoneNr { get; set; }
        [Preserve]
        public string TaxiCompanyName { get; set; }
        [Preserve]
        public string imageName { get; set; }
    }

    public static class TaxiOrderStatusInfoRealmExtensions
    {
        /// <summary>
        /// The class declares no primary key, so each call inserts a new object. Calling it twice
        /// with the same status stores two copies.
        /// </summary>
        public static TaxiOrderStatusInfoRealm ToRealm(this TaxiOrderStatusInfo statusinfo, Realm realm)
        {

            TaxiOrderStatusInfoRealm statusinfoRealm = new TaxiOrderStatusInfoRealm()
            {
                AllowShowCarPhoneNr = statusinfo.AllowShowCarPhoneNr,
                BookingId = statusinfo.BookingId,
                CarInfo=statusinfo.CarInfo,
                Latitude=statusinfo.Latitude,
                Longitude=statusinfo.Longitude,
                Carnumber=statusinfo.Carnumber,
                CarPhoneNr=statusinfo.CarPhoneNr,
                WaitingMinutes=statusinfo.WaitingMinutes,
                OrderId=statusinfo.OrderId,
                OrderStatus=(int)statusinfo.OrderStatus,
                OrderStatusInfo=statusinfo.OrderStatusInfo,
                TaxiCompanyPhoneNr=statusinfo.TaxiCompanyPhoneNr,
                TaxiCompanyName=statusinfo.TaxiCompanyName,
                imageName=statusinfo.imageName

            };

            // Realm only allows Add inside a write transaction on this realm. update: false
            // matches the lack of a primary key.
            realm.Add(statusinfoRealm, update: false);
            // Returns the object now managed by the realm, which later reads and writes go
            // through.
            return statusinfoRealm;
        }




        /// <summary>
        /// Copies each value into a new model, so later changes to the stored object do not reach
        /// the returned instance.
        /// </summary>
        public static TaxiOrderStatusInfo ToTaxiOrderStatusinfo(this TaxiOrderStatusInfoRealm statusInfoRealm)
        {
            return new TaxiOrderStatusInfo()
            {
                AllowShowCarPhoneNr = statusInfoRealm.AllowShowCarPhoneNr,
                BookingId=statusInfoRealm.BookingId,
                CarInfo=statusInfoRealm.CarInfo,
                Latitude=statusInfoRealm.Latitude,
                Longitude=statusInfoRealm.Longitude,
                Carnumber=statusInfoRealm.Carnumber,
                CarPhoneNr=statusInfoRealm.CarPhoneNr,
                WaitingMinutes=statusInfoRealm.WaitingMinutes,
                OrderId=statusInfoRealm.OrderId,
                OrderStatus=(TaxiOrderStatus)statusInfoRealm.OrderStatus,
                OrderStatusInfo=statusInfoRealm.OrderStatusInfo,
                TaxiCompanyPhoneNr=statusInfoRealm.TaxiCompanyPhoneNr,
                TaxiCompanyName=statusInfoRealm.TaxiCompanyName,
                imageName=statusInfoRealm.imageName

            };
        }
    }
}
