// Stand-in for the taxi company's backend: the JSON shapes on the wire. The app (Newtonsoft.Json,
// default settings) sends and reads PascalCase names and enums as integers; the server reads names
// case-insensitively and writes them as declared here. Only the members the app sends or reads are
// declared; anything else the app sends is ignored.
using System;
using System.Collections.Generic;

namespace TaxiServer.Wire
{
    internal enum TaxiOrderStatus
    {
        OrderIsReceivedAsPreBooked = 1,
        OrderIsReceived = 2,
        SearchingForCar = 7,
        OrderIsAccepted = 15,
        OrderIsHandled = 20,
        OrderIsCancelled = 24,
        AtCustomer = 37
    }

    /// <summary>
    /// The app's own order status (TaxiOrderStatusInfo.Status, OrderStatusDTO.OrderStatus).
    /// </summary>
    internal enum OrderStatus
    {
        Canceled = 1,
        Received = 5,
        Accepted = 6,
        Handled = 7,
        ReceivedAsPreBooked = 10,
        WaitingForCardBalance = 16
    }

    internal enum ErrorType
    {
        Unknown = 0,
        Validation = 2,
        InvalidPaymentInstrument = 102,
        PaymentInstrumentHasNoCredit = 103,
        InvalidAddress = 111,
        UserBlocked = 120,
        TaxiCardDoesntExist = 200,
        TaxiCardExpired = 201
    }

    internal enum PaymentType
    {
        Cash = 0,
        CreditCard = 3,
        TaxiCard = 4,
        AppPayment = 13,
        PrePaid = 14,
        PayInTaxi = 99
    }

    [Flags]
    internal enum CarType
    {
        Any = 0,
        Sedan = 2,
        Combi = 4,
        MiniBus = 8,
        Eco = 16,
        Electric = 32,
        Premium = 64,
        Inva = 128,
        Bus = 256
    }

    internal enum AllowedPaymentfunctions
    {
        PayInTaxi = 0,
        PayUsingFixedPrice = 1,
        PrePayBooking = 2,
        RecurringPayment = 3,
        SoteRecurringPayment = 4,
        KelaPayment = 5
    }

    internal enum BalanceType
    {
        Money = 0,
        Trip = 1
    }

    internal class ErrorModel
    {
        public ErrorType ErrorType { get; set; }
        public string Description { get; set; }
        public string Message { get; set; }
    }

    internal class Address
    {
        public string StreetName { get; set; }
        public string StreetNumber { get; set; }
        public string StreetNumberSuffix { get; set; }
        public string City { get; set; }
        public string PostalCode { get; set; }
        public string Country { get; set; }
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public string CommonPlaceName { get; set; }
        public string FullAddress { get; set; }

        public bool HasPosition => this.Latitude != 0 || this.Longitude != 0;

        /// <summary>
        /// The app's FullAddress when it sent one, otherwise the parts joined the same way.
        /// </summary>
        public string Text()
        {
            if (!string.IsNullOrWhiteSpace(this.FullAddress))
                return this.FullAddress;
            var street = string.Join(" ", new[] { this.StreetName, this.StreetNumber, this.StreetNumberSuffix }.WhereNotEmpty());
            return string.Join(", ", new[] { this.CommonPlaceName, street, this.City, this.Country }.WhereNotEmpty());
        }
    }

    internal class OrderDto
    {
        public string Id { get; set; }
        public string UserId { get; set; }
        public string Name { get; set; }
        public string PhoneNumber { get; set; }
        public string Email { get; set; }
        public int ServiceProviderLinkId { get; set; }
        public int OperatingCompanyId { get; set; }
        public int LinkId { get; set; }
        public string OrderRef { get; set; }
        public DateTimeOffset OrderTime { get; set; }
        public Address PickupAddress { get; set; }
        public Address DestinationAddress { get; set; }
        public bool PrePaid { get; set; }
        public bool SharingAllowed { get; set; }
        public DateTimeOffset PickupTime { get; set; }
        public DateTimeOffset DropOffTime { get; set; }
        public CarType CarType { get; set; }
        public string Info { get; set; }
        public string OrderPaymentInstrumentId { get; set; }
        public PaymentType OrderPaymentInstrumentType { get; set; }
        public int TimeZoneOffset { get; set; }
        public int NrOfPassengers { get; set; }
        public string Agreement { get; set; }
        public bool IsFixedPrice { get; set; }
        public decimal Price { get; set; }
        public string ServiceProviderProperty { get; set; }
    }

    internal class OrderValidationErrorDto
    {
        public string Field { get; set; }
        public string LocalizedError { get; set; }
    }

    internal class OrderValidationResultDto
    {
        public string CustomerTripId { get; set; }
        public bool OrderIsValid { get; set; }
        public List<OrderValidationErrorDto> OrderValidationErrors { get; set; } = new List<OrderValidationErrorDto>();
        public bool PaymentInstrumentIsValid { get; set; }
        public List<object> PaymentInstrumentValidationResults { get; set; } = new List<object>();
        public bool DiscountCodeIsValid { get; set; }
    }

    internal class ServiceProviderModel
    {
        public string Name { get; set; }
        public bool Available { get; set; }
        public decimal Price { get; set; }
        public double Distance { get; set; }
        public int CompanyRating { get; set; }
        public int Duration { get; set; }
        public AllowedPaymentfunctions DefaultPaymentFunction { get; set; }
        public List<AllowedPaymentfunctions> AllowedPaymentfunctions { get; set; }
        public int LinkId { get; set; }
        public int OperatingCompanyId { get; set; }
        public string OrderPhoneNr { get; set; }
        public string ServiceProviderProperty { get; set; }
        public string WebUrl { get; set; }
    }

    internal class ServiceProvidersModel
    {
        public List<ServiceProviderModel> ServiceProviders { get; set; }
    }

    internal class QuoteDto
    {
        public decimal Price { get; set; }
        /// <summary>Meters.</summary>
        public decimal Distance { get; set; }
        /// <summary>The app types this as DateTime: the driving time is sent as a time of day after 0001-01-01.</summary>
        public DateTime DriveTime { get; set; }
        public string TariffDescription { get; set; }
    }

    internal class TaxiOrderStatusInfoDto
    {
        public bool AllowShowCarPhoneNr { get; set; }
        public string BookingId { get; set; }
        public string CarInfo { get; set; }
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public int Carnumber { get; set; }
        public string CarPhoneNr { get; set; }
        public int WaitingMinutes { get; set; }
        public string OrderId { get; set; }
        public TaxiOrderStatus OrderStatus { get; set; }
        public OrderStatus Status { get; set; }
        public string OrderStatusInfo { get; set; }
        public string TaxiCompanyPhoneNr { get; set; }
        public string TaxiCompanyName { get; set; }
        public string imageName { get; set; }
    }

    internal class OrderReceiptDto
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
        public double SumChargedFromPI { get; set; }
        public string Currency { get; set; }
        public double Discount { get; set; }
        public PaymentType ReceiptPaymentInstrumentType { get; set; }
        public DateTimeOffset UpdatedAt { get; set; }
        public DateTimeOffset CreatedAt { get; set; }
    }

    internal class OrderStatusRequestDto
    {
        public List<string> OrderIds { get; set; }
    }

    internal class OrderStatusDto
    {
        public string OrderId { get; set; }
        public OrderStatus OrderStatus { get; set; }
        public TaxiOrderStatusInfoDto TaxiOrderStatusInfo { get; set; }
        public OrderReceiptDto OrderReceipt { get; set; }
    }

    internal class OrderStatusQueryResultDto
    {
        public List<OrderStatusDto> OrderStatuses { get; set; }
    }

    internal class FeedbackDto
    {
        public int Rating { get; set; }
        public string Comments { get; set; }
        public double Latitude { get; set; }
        public double Longitude { get; set; }
    }

    internal class ChangePaymentInstrumentDto
    {
        /// <summary>The app sends "PaymentInstrumentID"; names are matched case-insensitively.</summary>
        public string PaymentInstrumentId { get; set; }
    }

    internal class MessageToDriverDto
    {
        public string Message { get; set; }
    }

    internal class UserRegistrationRequestDto
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string Email { get; set; }
        public string PhoneNumber { get; set; }
        public string LanguageCode { get; set; }
        public string CountryCode { get; set; }
        public string NotificationId { get; set; }
        public bool AllowPush { get; set; }
        public bool ReceiptToEmail { get; set; }
        public bool AllowShowPhoneNumber { get; set; }
    }

    internal class UserRegistrationResultDto
    {
        public bool Success { get; set; }
        public string Id { get; set; }
    }

    internal class AuthRequestDto
    {
        public string Id { get; set; }
        public string PhoneNumber { get; set; }
        public string Pin { get; set; }
    }

    /// <summary>
    /// The app's User model, as sent by validatepin and received by the profile update.
    /// </summary>
    internal class UserDto
    {
        public string Id { get; set; }
        public string ApiKey { get; set; }
        public string Name { get; set; }
        public string Email { get; set; }
        public string PhoneNumber { get; set; }
        public bool ReceiptToEmail { get; set; }
        public bool AllowPush { get; set; }
        public bool IsEmailValidated { get; set; }
        public bool IsPhoneNumberValidated { get; set; }
        public string UserLanguageCode { get; set; }
        public bool AllowShowPhoneNumber { get; set; }
        public int Status { get; set; }
        /// <summary>Sent by the app as its full PaymentInstrument model; read as raw JSON, written as null.</summary>
        public object DefaultPaymentInstrument { get; set; }
        public DateTimeOffset UpdatedAt { get; set; }
        public DateTimeOffset CreatedAt { get; set; }
    }

    internal class PinValidationResultDto
    {
        public bool Success { get; set; }
        public UserDto User { get; set; }
    }

    internal class ClientValidationDto
    {
        public string UserID { get; set; }
        public int ClientVersion { get; set; }
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public string AppVersion { get; set; }
        public string Agreement { get; set; }
    }

    internal class ClientValidationResultDto
    {
        public bool UserDisabled { get; set; }
        public bool UserDeleted { get; set; }
        public bool DeviceDisabled { get; set; }
        public bool DeviceDeleted { get; set; }
        public bool ApplicationAvailable { get; set; }
        public bool AppPaymentDisabled { get; set; }
        public bool TripSharingDisabled { get; set; }
        public bool ForceUpdate { get; set; }
        public string MessageToUser { get; set; }
        public bool PayAtTaxiDisabled { get; set; }
        public bool AskTermsOfService { get; set; }
        public List<string> MessageListToUser { get; set; }
    }

    internal class SystemValidationResultDto
    {
        public bool Online { get; set; }
        public string Description { get; set; }
    }

    internal class VersionCheckDto
    {
        public bool Success { get; set; }
    }

    internal class PaymentInstrumentDto
    {
        public string Id { get; set; }
        public string UserId { get; set; }
        public string Name { get; set; }
        public string Detail { get; set; }
        public string Issuer { get; set; }
        public string IssuerCountry { get; set; }
        public string ExpireDate { get; set; }
        public DateTimeOffset ExpireDateTime { get; set; }
        public int Status { get; set; }
        public PaymentType Type { get; set; }
        public DateTimeOffset UpdatedAt { get; set; }
        public DateTimeOffset CreatedAt { get; set; }
        public bool IsCompanyCard { get; set; }
    }

    internal class PaymentInstrumentRegistrationResultDto
    {
        public ErrorModel ErrorModel { get; set; }
        public List<PaymentInstrumentDto> PaymentInstruments { get; set; }
    }

    internal class PaymentInstrumentValidationResultDto
    {
        public string PaymentInstrumentId { get; set; }
        public bool IsSuccess => this.IsUnBlocked && this.IsActive && this.IsValid && this.IsOnlineAuthorized;
        public bool IsUnBlocked { get; set; }
        public bool IsActive { get; set; }
        public bool IsValid { get; set; }
        public bool IsOnlineAuthorized { get; set; }
        public string ProductName { get; set; }
        public BalanceType BalanceType { get; set; }
        /// <summary>Thousandths: 125500 is 125.5 euros or trips.</summary>
        public int ProductsLeft { get; set; }
        /// <summary>ISO 4217 numeric, 978 = euro.</summary>
        public int CurrencyCode { get; set; }
        public ErrorModel ErrorModel { get; set; }
    }

    internal class TaxiCardRegistrationRequestDto
    {
        public string UserId { get; set; }
        public string CardNumber { get; set; }
        public string Name { get; set; }
        public string Email { get; set; }
        public string PhoneNumber { get; set; }
        /// <summary>"MM/YY".</summary>
        public string Validity { get; set; }
    }

    internal class AppPaymentRegistrationRequestDto
    {
        public string RequestId { get; set; }
        public string PaymentInstrumentId { get; set; }
        public string UserId { get; set; }
        public string Name { get; set; }
        public string Email { get; set; }
        public string PhoneNumber { get; set; }
    }

    internal class CreatePaymentDto
    {
        public string RequestId { get; set; }
        public string Name { get; set; }
        public string CustomerTripId { get; set; }
        public int PaymentAmountInCents { get; set; }
        public int CurrencyCode { get; set; }
    }

    internal static class StringListExtensions
    {
        public static IEnumerable<string> WhereNotEmpty(this IEnumerable<string> values)
        {
            foreach (var value in values)
            {
                if (!string.IsNullOrWhiteSpace(value))
                    yield return value.Trim();
            }
        }
    }
}
