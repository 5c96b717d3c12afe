/*
 * A prediction shown as a description with a subtitle.
 */
namespace GartaVan.PlacesApi
{
    public interface IPredictionResult
    {
        string Description { get; set; }
        string Subtitle { get; set; }
    }
}
