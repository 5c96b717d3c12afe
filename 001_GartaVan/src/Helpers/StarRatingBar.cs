using System;
using Xamarin.Forms;

namespace GartaVan.Helpers
{
    /// <summary>
    /// A row of stars showing a rating; the platform renderer draws it and reports the user's
    /// changes through OnRatingChanged unless it is read-only.
    /// </summary>
    public class StarRatingBar : Xamarin.Forms.View
    {
        public static readonly BindableProperty RatingProperty =
            BindableProperty.Create(nameof(Rating), typeof(float), typeof(StarRatingBar), 0f, BindingMode.TwoWay);

        public float Rating
        {
            get => (float)GetValue(RatingProperty);
            set => SetValue(RatingProperty, value);
        }

        public bool IsReadonly { get; set; }

        public bool IsSmallStyle { get; set; }

        public int MaxStars { get; set; } = 5;

        public double StepSize { get; set; } = 0.5;

        /// <summary>
        /// Raised when the user sets a new rating.
        /// </summary>
        public event EventHandler<float> RatingChanged;

        /// <summary>
        /// The filled stars take the brand colour.
        /// </summary>
        public Color GetFillColor()
        {
            return (Color)Application.Current.Resources["BrandColor"];
        }

        public void OnRatingChanged(float rating)
        {
            Rating = rating;
            RatingChanged?.Invoke(this, rating);
        }
    }
}
