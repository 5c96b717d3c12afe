/*
 * Android button renderer that restyles the native button with the bundled font asset, white text,
 * no forced capitals and small padding. It does this when the element is attached and again after
 * each property change.
 */
using Android.Content;
using Android.Graphics;
using Xamarin.Forms.Platform.Android;
using Button = Xamarin.Forms.Button;

namespace TaxiApp.Android.View
{
    public class CustomFontButtonRenderer : ButtonRenderer
    {
        public CustomFontButtonRenderer(Context ctx) : base(ctx) { }

        protected override void OnElementChanged(ElementChangedEventArgs<Button> e)
        {
            base.OnElementChanged(e);
            if (Control != null)
            {
                Typeface t = Typeface.CreateFromAsset(Context.Assets, "book-a-taxi-font.ttf");
                Control.SetTextColor(Color.White);
                Control.SetAllCaps(false);
                Control.Typeface = t;
                // SetPadding takes pixels, so this 2 is not scaled by screen density.
                Control.SetPadding(2, 2, 2, 2);
            }
        }

        /// <summary>
        /// The styling runs after the base handler, so it replaces any text color, font or padding
        /// the base just applied from the changed property.
        /// </summary>
        protected override void OnElementPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
            var element = (Button)sender;
            if (Control != null)
            {
                Typeface t = Typeface.CreateFromAsset(Context.Assets, "book-a-taxi-font.ttf");
                Control.SetTextColor(Color.White);
                Control.SetAllCaps(false);
                Control.Typeface = t;
                Control.SetPadding(2, 2, 2, 2);
            }
        }
    }
}
