/*
 * Describes one stored payment instrument of a user: display name, masked detail, issuer, expiry,
 * status and type, with timestamps.
 */
using GartaVan.Model;
using System;

namespace GartaVan.DTO
{
    public class PaymentInstrumentDTO
    {
        public string Id { get; set; }
        public string UserId { get; set; }
        public string Name { get; set; }
        public string Detail { get; set; } //masked pan
        public string Issuer { get; set; }
        public string IssuerCountry { get; set; }
        /// <summary>
        /// Expiry is held twice, once as text and once as a timestamp, and nothing here keeps the
        /// two consistent.
        /// </summary>
        public string ExpireDate { get; set; }
        public DateTimeOffset ExpireDateTime { get; set; }
        public PaymentInstrumentStatus Status { get; set; }
        public PaymentType Type { get; set; }
        public DateTimeOffset UpdatedAt { get; set; }
        public DateTimeOffset CreatedAt { get; set; }

        /// <summary>
        /// Company card means we need LegalAccount to use this
        /// </summary>
        public bool IsCompanyCard { get; set; }
    }
}
