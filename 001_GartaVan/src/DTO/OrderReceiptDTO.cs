/*
 * Receipt data for a trip: start and end times, length, route endpoints, booking and provider
 * details, car, driver, receipt number and link, and amounts with VAT percent, currency and
 * discount. OrderReceiptDtoExtensions.ToOrderReceipt maps it into the OrderReceipt model. This is
 * the opposite direction to the order conversion, which goes from model to DTO.
 */
using System;
using GartaVan.Model;

namespace GartaVan.DTO
{
    public class OrderReceiptDTO
    {
        public string Id { get; set; }

        public DateTimeOffset StartTime { get; set; }

        public DateTimeOffset EndTime { get; set; }

        public double TripLength { get; set; }

        public string From { get; set; }

        public string To { get; set; }

        public string BookingId { get; set; }

        public string TaxiCompany { get; set; }
        public string ServiceNumber { get; set; }

        public string Car { get; set; }

        public string DriverId { get; set; }
        public string Driver { get; set; }
        public string ReceiptNo { get; set; }

        public string UriToReceipt { get; set; }

        public double VatPercent { get; set; }

        public double Sum { get; set; }

        /// <summary>
        /// Held apart from Sum; the mapping copies both unchanged and derives neither from the
        /// other.
        /// </summary>
        public double SumChargedFromPI { get; set; }

        public string Currency { get; set; }

        public double Discount { get; set; }

        public PaymentType ReceiptPaymentInstrumentType { get; set; }

        public DateTimeOffset UpdatedAt { get; set; }

        public DateTimeOffset CreatedAt { get; set; }

    }
    public static class OrderReceiptDtoExtensions
    {
        /// <summary>
        /// Each of the 22 properties is copied by name with no conversion or checks, so a receipt
        /// field missing from this initializer is dropped when converting. A null argument throws
        /// NullReferenceException on the first read.
        /// </summary>
        public static OrderReceipt ToOrderReceipt(this OrderReceiptDTO orderReceiptDTO)
        {
            return new OrderReceipt
            {
                Id = orderReceiptDTO.Id,

                StartTime = orderReceiptDTO.StartTime,

                EndTime = orderReceiptDTO.EndTime,

                TripLength = orderReceiptDTO.TripLength,

                From = orderReceiptDTO.From,

                To = orderReceiptDTO.To,

                BookingId = orderReceiptDTO.BookingId,

                TaxiCompany = orderReceiptDTO.TaxiCompany,
                ServiceNumber = orderReceiptDTO.ServiceNumber,

                Car = orderReceiptDTO.Car,

                DriverId = orderReceiptDTO.DriverId,
                Driver = orderReceiptDTO.Driver,

                ReceiptNo = orderReceiptDTO.ReceiptNo,

                UriToReceipt = orderReceiptDTO.UriToReceipt,

                VatPercent = orderReceiptDTO.VatPercent,

                Sum = orderReceiptDTO.Sum,

                SumChargedFromPI = orderReceiptDTO.SumChargedFromPI,

                Currency = orderReceiptDTO.Currency,

                Discount = orderReceiptDTO.Discount,

                ReceiptPaymentInstrumentType = orderReceiptDTO.ReceiptPaymentInstrumentType,

                UpdatedAt = orderReceiptDTO.UpdatedAt,

                CreatedAt = orderReceiptDTO.CreatedAt,
            };
        }

    }
}
