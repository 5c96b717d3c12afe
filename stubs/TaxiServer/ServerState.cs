// Stand-in for the taxi company's backend: its in-memory state (users, pending registrations, orders,
// payment instruments, the billing stand-in), its settings and its log. Nothing is kept on disk: a
// restart forgets everything, as the issue asks.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using Microsoft.Extensions.Configuration;
using TaxiServer.Wire;

[assembly: InternalsVisibleTo("GartaVan.Tests")]

namespace TaxiServer
{
    /// <summary>
    /// Everything the server knows. Handlers lock <see cref="Sync"/> while they read or change it.
    /// </summary>
    public class ServerState
    {
        internal readonly object Sync = new object();
        internal readonly Dictionary<string, Registration> Registrations = new Dictionary<string, Registration>();
        internal readonly Dictionary<string, UserRecord> Users = new Dictionary<string, UserRecord>(StringComparer.OrdinalIgnoreCase);
        internal readonly Dictionary<string, OrderRecord> Orders = new Dictionary<string, OrderRecord>();
        /// <summary>Orders the app asked free cars for, by trip id: a prepaid trip is booked from it once its payment is accepted.</summary>
        internal readonly Dictionary<string, OrderDto> PricedOrders = new Dictionary<string, OrderDto>();
        internal readonly List<PaymentInstrumentRecord> PaymentInstruments = new List<PaymentInstrumentRecord>();
        /// <summary>Card web page visits: request id to the user id and the result the billing stand-in gave.</summary>
        internal readonly Dictionary<string, (string UserId, bool Ok)> CardRegistrations = new Dictionary<string, (string, bool)>();
        /// <summary>Feedback ratings (1-5) given to each company's trips, by LinkId.</summary>
        internal readonly Dictionary<int, List<int>> CompanyRatings = new Dictionary<int, List<int>>();
        /// <summary>Addresses handed out by place details, so that a reverse geocode near one gives it back.</summary>
        internal readonly List<(double Latitude, double Longitude, string Description)> KnownPlaces = new List<(double, double, string)>();
        internal readonly Dictionary<string, DateTimeOffset> SeenNonces = new Dictionary<string, DateTimeOffset>();
        private readonly List<string> log = new List<string>();
        private readonly List<(string PhoneNumber, string Pin)> sentPins = new List<(string, string)>();
        private bool billingPaid;
        private int counter = 1000;

        public ServerState(IConfiguration configuration)
        {
            this.Settings = new ServerSettings(configuration);
        }

        public ServerSettings Settings { get; }

        /// <summary>
        /// The billing stand-in (card web page and makepayment) answers "paid" only after a test has
        /// called <see cref="SetBillingPaidForTests"/>; otherwise it answers unpaid. No setting and no
        /// HTTP call changes this.
        /// </summary>
        internal bool BillingPaid
        {
            get { lock (this.Sync) return this.billingPaid; }
        }

        /// <summary>
        /// Test-only: makes the billing stand-in answer paid (card page responseCode=OK, makepayment
        /// accepted) or unpaid again.
        /// </summary>
        internal void SetBillingPaidForTests(bool paid)
        {
            lock (this.Sync) this.billingPaid = paid;
        }

        /// <summary>
        /// The last PIN "sent by SMS" to this phone number, or null.
        /// </summary>
        public string LastPin(string phoneNumber)
        {
            lock (this.Sync)
            {
                return this.sentPins.LastOrDefault(p => p.PhoneNumber == Normalize(phoneNumber)).Pin;
            }
        }

        /// <summary>
        /// Every line the server has written to its log, in order.
        /// </summary>
        public IReadOnlyList<string> LogLines
        {
            get { lock (this.Sync) return this.log.ToList(); }
        }

        internal void SendPin(string phoneNumber, string pin)
        {
            lock (this.Sync) this.sentPins.Add((Normalize(phoneNumber), pin));
            this.Log("sms", $"to {phoneNumber}: your PIN is {pin}");
        }

        internal void Log(string tag, string text)
        {
            var line = $"[{tag}] {text}";
            lock (this.Sync) this.log.Add(line);
            Console.WriteLine(line);
        }

        internal int NextNumber()
        {
            lock (this.Sync) return ++this.counter;
        }

        internal static string Normalize(string phoneNumber)
        {
            return (phoneNumber ?? string.Empty).Replace(" ", string.Empty).Replace("-", string.Empty);
        }

        /// <summary>
        /// A hash that is the same in every run (string.GetHashCode is not), FNV-1a over UTF-8.
        /// </summary>
        internal static uint StableHash(string text)
        {
            uint hash = 2166136261;
            foreach (var b in Encoding.UTF8.GetBytes(text ?? string.Empty))
            {
                hash = (hash ^ b) * 16777619;
            }
            return hash;
        }

        /// <summary>
        /// Great-circle distance in kilometres.
        /// </summary>
        internal static double DistanceKm(double lat1, double lng1, double lat2, double lng2)
        {
            const double R = 6371.0;
            double dLat = (lat2 - lat1) * Math.PI / 180;
            double dLng = (lng2 - lng1) * Math.PI / 180;
            double a = Math.Sin(dLat / 2) * Math.Sin(dLat / 2) +
                       Math.Cos(lat1 * Math.PI / 180) * Math.Cos(lat2 * Math.PI / 180) * Math.Sin(dLng / 2) * Math.Sin(dLng / 2);
            return 2 * R * Math.Asin(Math.Min(1, Math.Sqrt(a)));
        }

        /// <summary>
        /// The point <paramref name="km"/> kilometres from the start in the direction <paramref name="bearing"/> (radians).
        /// </summary>
        internal static (double Latitude, double Longitude) Offset(double lat, double lng, double km, double bearing)
        {
            double dLat = km * Math.Cos(bearing) / 111.32;
            double dLng = km * Math.Sin(bearing) / (111.32 * Math.Cos(lat * Math.PI / 180));
            return (Math.Round(lat + dLat, 6), Math.Round(lng + dLng, 6));
        }
    }

    /// <summary>
    /// The settings a person (or a test, through the settings given to TaxiServerHost.StartAsync)
    /// sets to reach each start-up branch of the app. Read at each request, so an edit of
    /// appsettings.json takes effect while the server runs. Section "TaxiServer".
    /// </summary>
    public class ServerSettings
    {
        private readonly IConfiguration configuration;

        public ServerSettings(IConfiguration configuration)
        {
            this.configuration = configuration;
        }

        /// <summary>system/status answers Online = this (default true).</summary>
        public bool SystemOnline => this.Bool("SystemOnline", true);
        public string SystemDescription => this.configuration["TaxiServer:SystemDescription"];
        /// <summary>Lowest ClientVersion accepted; below it client/validate says ForceUpdate (default 1).</summary>
        public int MinimumClientVersion => this.configuration.GetValue("TaxiServer:MinimumClientVersion", 1);
        /// <summary>When true, client/validate asks each user for the terms of service until the user accepts them.</summary>
        public bool AskTermsOfService => this.Bool("AskTermsOfService", false);
        public bool AppPaymentDisabled => this.Bool("AppPaymentDisabled", false);
        public bool TripSharingDisabled => this.Bool("TripSharingDisabled", false);
        public bool PayAtTaxiDisabled => this.Bool("PayAtTaxiDisabled", false);
        public string MessageToUser => this.configuration["TaxiServer:MessageToUser"];
        public IReadOnlyList<string> MessageListToUser => this.List("MessageListToUser");
        /// <summary>User ids or phone numbers of users marked deleted / disabled, and of users whose device is marked deleted.</summary>
        public IReadOnlyList<string> DeletedUsers => this.List("DeletedUsers");
        public IReadOnlyList<string> DisabledUsers => this.List("DisabledUsers");
        public IReadOnlyList<string> DeletedDevices => this.List("DeletedDevices");
        /// <summary>How many seconds each status of a sent order lasts (default 20).</summary>
        public int StatusSeconds => this.configuration.GetValue("TaxiServer:StatusSeconds", 20);

        private bool Bool(string name, bool defaultValue)
        {
            return this.configuration.GetValue("TaxiServer:" + name, defaultValue);
        }

        /// <summary>
        /// A list given either as an array (TaxiServer:Name:0, :1, ...) or as one comma-separated value.
        /// </summary>
        private IReadOnlyList<string> List(string name)
        {
            var section = this.configuration.GetSection("TaxiServer:" + name);
            var values = section.Value != null
                ? section.Value.Split(',')
                : section.GetChildren().Select(c => c.Value).ToArray();
            return values.Where(v => !string.IsNullOrWhiteSpace(v)).Select(v => v.Trim()).ToList();
        }
    }

    internal class Registration
    {
        public string Id;
        public string PhoneNumber;
        public string Pin;
        public UserRegistrationRequestDto Request;
    }

    internal class UserRecord
    {
        public UserDto User;
        public bool TermsAccepted;
        public string PushToken;

        /// <summary>True when the user's id or phone number is in the list.</summary>
        public bool IsIn(IReadOnlyList<string> list)
        {
            return list.Any(v => string.Equals(v, this.User.Id, StringComparison.OrdinalIgnoreCase) ||
                                 ServerState.Normalize(v) == ServerState.Normalize(this.User.PhoneNumber));
        }
    }

    internal class OrderRecord
    {
        public OrderDto Order;
        public string UserId;
        public Company Company;
        public int BookingNumber;
        public int CarNumber;
        /// <summary>Index into OrdersApi.Steps of the status reached; -1 while pre-booked.</summary>
        public int Step = -1;
        /// <summary>When the order was received (a pre-booked one: 30 minutes before its pickup at the latest); the statuses follow from it.</summary>
        public DateTimeOffset? Received;
        public readonly Dictionary<TaxiOrderStatus, DateTimeOffset> StepTimes = new Dictionary<TaxiOrderStatus, DateTimeOffset>();
        public bool Cancelled;
        public double RoadKm;
        public decimal Sum;
        public int ReceiptNumber;
        public int? Rating;
        public string PaymentInstrumentId;
        /// <summary>The taxi card's balance did not cover the fare at the end of the trip.</summary>
        public bool WaitingForBalance;
        public readonly List<string> MessagesToDriver = new List<string>();
    }

    internal class PaymentInstrumentRecord
    {
        public PaymentInstrumentDto Instrument;
        public string CardNumber;
        public string RequestId;
        public BalanceType BalanceType;
        /// <summary>Euros or trips left, in thousandths.</summary>
        public int ProductsLeft;
    }
}
