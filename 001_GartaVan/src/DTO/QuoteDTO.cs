using System;

namespace GartaVan.DTO
{
    /// <summary>
    /// Price quote for a trip to the destination.
    /// </summary>
    public class QuoteDTO
    {
        public decimal Price { get; set; } //With VAT.
        public decimal Distance { get; set; } //Distance to destination in meters.

        /// <summary>
        /// Although typed DateTime, it carries the driving time in seconds.
        /// </summary>
        public DateTime DriveTime { get; set; } //Driving time to destination in seconds.
        public string TariffDescription { get; set; } //Plain text description of the price quote.
    }
}
