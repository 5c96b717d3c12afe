/*
 * Flat transfer shape of a taxi order and a one-way conversion into it from the Order model.
 * OrderDtoExtensions.ToOrderDTO copies most fields name for name but flattens nested parts: the
 * car type is read from CarTypeOption, the payment instrument id and type from
 * SelectedPaymentInstrument, and Notes lands in Info. Properties the conversion does not touch
 * keep their defaults, so a caller who needs them must set them after converting.
 */
using System;
using GartaVan.Model;

namespace GartaVan.DTO
{
    public class OrderDTO
    {
        public string Id { get; set; }

        public string UserId { get; set; }

        public string Name { get; set; }

        public string PhoneNumber { get; set; }

        /// <summary>
        /// ToOrderDTO sets neither this nor OperatingCompanyId, Price, ServiceProviderProperty or
        /// LinkId; after conversion they hold 0, 0, 0, null and 0.
        /// </summary>
        public int ServiceProviderLinkId { get; set; }

        public int OperatingCompanyId { get; set; }

        public string Email { get; set; }

        public string OrderRef { get; set; }

        public DateTimeOffset OrderTime { get; set; }

        public Address PickupAddress { get; set; }

        public Address DestinationAddress { get; set; }

        /// <summary>
        /// This is for the new pre-payment method
        /// </summary>
        public bool PrePaid { get; set; }

        public bool SharingAllowed { get; set; }

        /// <summary>
        /// Price/amount that can be estimated
        /// </summary>
        public double EstimatedPrice { get; set; }

        /// <summary>
        /// Currency for price/amount
        /// </summary>
        public string EstimationCurrency { get; set; }

        /// <summary>
        /// Client picks this
        /// </summary>
        public DateTimeOffset PickupTime { get; set; }

        /// <summary>
        /// Client defines this (order it approximate)
        /// </summary>
        public DateTimeOffset DropOffTime { get; set; }

        public CarType CarType { get; set; }

        public string Info { get; set; }

        public string OrderPaymentInstrumentId { get; set; }

        public PaymentType OrderPaymentInstrumentType { get; set; }

        public string DiscountCode { get; set; }

        public DateTimeOffset UpdatedAt { get; set; }

        public DateTimeOffset CreatedAt { get; set; }

        public int TimeZoneOffset { get; set; }

        public int NrOfPassengers { get; set; }

        public string Agreement { get; set; }

        public bool IsFixedPrice { get; set; }

        public decimal Price { get; set; }

        public string ServiceProviderProperty { get; set; }

        public int LinkId { get; set; }
    }

    public static class OrderDtoExtensions
    {
        /// <summary>
        /// A null order, CarTypeOption or SelectedPaymentInstrument throws NullReferenceException,
        /// because each is dereferenced without a check.
        /// </summary>
        public static OrderDTO ToOrderDTO(this Order order)
        {
            // Addresses, strings and times are assigned directly with no validation or formatting;
            // the double EstimatedPrice is copied while the decimal Price is left untouched.
            return new OrderDTO
            {
                Id = order.Id,
                UserId = order.UserId,
                Name = order.Name,
                PhoneNumber = order.PhoneNumber,
                Email = order.Email,
                OrderRef = order.OrderRef,
                OrderTime = order.OrderTime,
                PickupAddress = order.PickupAddress,
                DestinationAddress = order.DestinationAddress,
                PrePaid = order.PrePaid,
                SharingAllowed = order.SharingAllowed,
                EstimatedPrice = order.EstimatedPrice,
                EstimationCurrency = order.EstimationCurrency,
                PickupTime = order.PickupTime,
                DropOffTime = order.DropOffTime,
                CarType = order.CarTypeOption.CarType,
                Info = order.Notes,
                OrderPaymentInstrumentId = order.SelectedPaymentInstrument.Id,
                OrderPaymentInstrumentType = order.SelectedPaymentInstrument.Type,
                DiscountCode = order.DiscountCode,
                UpdatedAt = order.UpdatedAt,
                CreatedAt = order.CreatedAt,
                TimeZoneOffset = order.TimeZoneOffset,
                NrOfPassengers = order.NrOfPassengers,
                Agreement = order.Agreement,
                IsFixedPrice = order.IsFixedPrice
            };
        }
    }
}
