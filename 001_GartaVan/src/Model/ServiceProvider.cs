using System.Collections.Generic;
using PropertyChanged;
using Xamarin.Forms;

namespace GartaVan.Model
{
    /// <summary>
    /// A taxi company offered for an order, as shown in the company list. The server fields come
    /// from ServiceProviderModel by name; the others drive how the row looks, and they change while
    /// the row is shown, so the class relies on the PropertyChanged weaving.
    /// </summary>
    [AddINotifyPropertyChangedInterface]
    public class ServiceProvider
    {
        public string Name { get; set; }
        public bool Available { get; set; }
        public decimal Price { get; set; }
        public double Distance { get; set; }
        public int CompanyRating { get; set; }
        public int Duration { get; set; }
        public AllowedPaymentfunctions DefaultPaymentFunction { get; set; }
        public IEnumerable<AllowedPaymentfunctions> AllowedPaymentfunctions { get; set; }
        public int LinkId { get; set; }
        public int OperatingCompanyId { get; set; }
        public string OrderPhoneNr { get; set; }
        public string ServiceProviderProperty { get; set; }
        public string WebUrl { get; set; }

        /// <summary>
        /// CompanyRating on the five-star scale.
        /// </summary>
        public float StarRating { get; set; }

        /// <summary>
        /// "{Duration} min", or empty when the pickup is later than the duration can tell.
        /// </summary>
        public string DurationFormatted { get; set; }

        public Color CurrentFrameColor { get; set; } = Color.White;
        public Color CurrentFrameBorderColor { get; set; } = Color.LightGray;
        public double Opacity { get; set; } = 1;
        public bool IsTaxiIconVisible { get; set; } = true;
        public bool IsInfoButtonVisible { get; set; }
        public double AvailableFontSize { get; set; } = 14;

        /// <summary>
        /// The fixed price of the trip, or empty while the company has given none.
        /// </summary>
        public string PriceText => this.Price > 0 ? string.Format("{0:F2}€", this.Price) : string.Empty;

        /// <summary>
        /// The selected row is framed and shows the info button in place of the taxi icon; a
        /// company without a free car is dimmed.
        /// </summary>
        public void Select(bool selected)
        {
            this.CurrentFrameColor = selected ? Color.FromHex("#FFF3C4") : Color.White;
            this.CurrentFrameBorderColor = selected ? Color.Black : Color.LightGray;
            this.IsInfoButtonVisible = selected;
            this.IsTaxiIconVisible = !selected;
            this.Opacity = this.Available ? 1 : 0.5;
        }

        /// <summary>
        /// With showAvailability the car's arrival time is shown large; otherwise at the size of
        /// the row's other texts.
        /// </summary>
        public void ShowPriceOrCarAvailability(bool showAvailability)
        {
            this.AvailableFontSize = showAvailability ? 21 : 14;
        }
    }

    /// <summary>
    /// A taxi company as the server lists it for an order.
    /// </summary>
    public class ServiceProviderModel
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

    /// <summary>
    /// The server's answer to the free-car query.
    /// </summary>
    public class ServiceProvidersModel
    {
        public List<ServiceProviderModel> ServiceProviders { get; set; }
    }
}
