namespace GartaVan.Model
{
    /// <summary>
    /// A plain coordinate pair with no change notification, unlike Address.
    /// </summary>
    public class Location
    {
        // Latitude canonical coordinate of the address
        public double Latitude { get; set; }

        // Longitude canonical coordinate of the address
        public double Longitude { get; set; }
    }
}
