/*
 * Draws the shared StarRatingBar as a native Android RatingBar of five stars in half-star steps.
 * The bar is built when an element first attaches and gets a gray background layer and the
 * element's fill color. Unless the element is read-only, user changes reach the element through
 * OnRatingChanged. Later Rating changes on the element are pushed to the bar.
 */
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Util;
using Android.Widget;

using AndroidX.Core.Graphics.Drawable;

using System;
using System.ComponentModel;

using GartaVan.Droid.Renderers;
using GartaVan.Helpers;

using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(StarRatingBar), typeof(RatingBarRenderer))]
namespace GartaVan.Droid.Renderers
{
    public class RatingBarRenderer : ViewRenderer<StarRatingBar, RatingBar>
    {
        private StarRatingBar element;

        private RatingBar ratingBar;
        private readonly Context context;

        public RatingBarRenderer(Context ctx) : base(ctx)
        {
            context = ctx;
        }

        protected override void OnElementChanged(ElementChangedEventArgs<StarRatingBar> e)
        {
            if (e.NewElement == null)
            {
                return;
            }

            element = Element;

            base.OnElementChanged(e);
            // Control is set once SetNativeControl has run, so a later element change keeps the
            // existing bar instead of building another.
            if (e.NewElement == null || Control != null)
            {
                return;
            }

            SetStars();
        }

        public void SetStars()
        {
            ratingBar = new RatingBar(Xamarin.Forms.Forms.Context, null,
                element.IsSmallStyle ? Android.Resource.Attribute.RatingBarStyleSmall : Android.Resource.Attribute.RatingBarStyle);

            ratingBar.StepSize = 0.5f;
            ratingBar.NumStars = 5;
            ratingBar.Rating = element.Rating;

            RegisterEvents(element.IsReadonly);

            // The progress drawable is a layer list: layer 0 is the empty-star background, which
            // is turned gray, and layer 2 is the filled progress.
            LayerDrawable ld = (LayerDrawable)ratingBar.ProgressDrawable;
            SetDefaultColor(ld);
            SetFillColor(ld);

            SetNativeControl(ratingBar);
        }

        private void RegisterEvents(bool isReadOnly)
        {
            // Removing the handler first keeps it from being attached twice when this runs again
            // on a property change.
            ratingBar.RatingBarChange -= Control_RatingBarChange;

            if (!isReadOnly)
            {
                ratingBar.RatingBarChange += Control_RatingBarChange;
            }
        }

        [Obsolete]
        private void SetFillColor(LayerDrawable drawable)
        {
            // From API 21 the whole drawable is tinted with the fill color; before that, only the
            // filled layer 2 gets a color filter.
            if ((int)Build.VERSION.SdkInt >= 21)
            {
                DrawableCompat.SetTint(drawable, element.GetFillColor().ToAndroid());
            }
            else
            {
                drawable.GetDrawable(2).SetColorFilter(element.GetFillColor().ToAndroid(), PorterDuff.Mode.SrcAtop);
            }
        }

        [Obsolete]
        private void SetDefaultColor(LayerDrawable drawable)
        {
            drawable.GetDrawable(0).SetColorFilter(global::Android.Graphics.Color.Gray, PorterDuff.Mode.SrcAtop);
        }

        /// <summary>
        /// Fire form controls custom event with rating argument
        /// </summary>
        private void Control_RatingBarChange(object sender, RatingBar.RatingBarChangeEventArgs e)
        {
            element.OnRatingChanged(e.Rating);
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);

            // Only Rating changes reach the native bar; other property changes leave it as it was
            // built.
            if (e.PropertyName.Equals(StarRatingBar.RatingProperty.PropertyName))
            {
                RegisterEvents(false);

                ratingBar.Rating = element.Rating;

                RegisterEvents(element.IsReadonly);

                SetFillColor((LayerDrawable)ratingBar.ProgressDrawable);
            }
        }
    }
}
