// Stand-in for ImageCircle.Forms.Plugin (not served by any registry): an image shown in a circle.
// The app sets only Image properties on it; the round clip is the platform renderer's work.
using Xamarin.Forms;

namespace ImageCircle.Forms.Plugin.Abstractions
{
    /// <summary>
    /// An image drawn clipped to a circle.
    /// </summary>
    public class CircleImage : Image
    {
    }
}
