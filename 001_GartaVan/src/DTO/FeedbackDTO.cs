/*
 * Feedback with a numeric rating, free-text comments and the sender's coordinates.
 */
namespace GartaVan.DTO
{
    public class FeedbackDTO
    {
        public int Rating { get; set; }
        public string Comments { get; set; }
        public double Latitude { get; set; }
        public double Longitude { get; set; }
    }
}
