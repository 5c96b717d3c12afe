// Stand-in for Mono.Android (not served by any registry): the graphics, views and widgets that the
// Android part's renderers use. Nothing is drawn; each object keeps the state set on it.
using System;
using System.Collections.Generic;
using System.IO;
using Android.Content;
using Android.Content.Res;
using Android.Graphics.Drawables;
using Android.Util;

namespace Android.Graphics
{
    /// <summary>
    /// An ARGB colour.
    /// </summary>
    public struct Color
    {
        public Color(int argb)
        {
            this.Argb = argb;
        }

        public Color(byte r, byte g, byte b, byte a = 255)
        {
            this.Argb = (a << 24) | (r << 16) | (g << 8) | b;
        }

        public static Color Gray => new Color(unchecked((int)0xFF888888));

        public static Color White => new Color(unchecked((int)0xFFFFFFFF));

        public static Color Transparent => new Color(0);

        public int Argb { get; }

        public static implicit operator int(Color color) => color.Argb;

        public override string ToString() => "#" + ((uint)this.Argb).ToString("X8");
    }

    /// <summary>
    /// Blend modes.
    /// </summary>
    public sealed class PorterDuff
    {
        private PorterDuff()
        {
        }

        public enum Mode
        {
            Clear,
            Src,
            Dst,
            SrcOver,
            DstOver,
            SrcIn,
            DstIn,
            SrcOut,
            DstOut,
            SrcAtop,
        }
    }

    /// <summary>
    /// A font; a font from the assets must exist there.
    /// </summary>
    public sealed class Typeface : Java.Lang.Object
    {
        private Typeface(string source)
        {
            this.Source = source;
        }

        /// <summary>
        /// Where the font came from (the asset path).
        /// </summary>
        public string Source { get; }

        /// <summary>
        /// The font in the app's assets; throws Java.Lang.RuntimeException when there is no such asset.
        /// </summary>
        public static Typeface CreateFromAsset(AssetManager mgr, string path)
        {
            if (mgr == null || !mgr.Exists(path))
            {
                throw new Java.Lang.RuntimeException("Font asset not found " + path);
            }

            return new Typeface(path);
        }
    }

    /// <summary>
    /// An image: here the encoded bytes it was loaded from.
    /// </summary>
    public sealed class Bitmap : Java.Lang.Object
    {
        internal Bitmap(byte[] data)
        {
            this.Data = data;
        }

        public byte[] Data { get; }

        internal static Bitmap FromStream(Stream stream)
        {
            if (stream == null)
            {
                return null;
            }

            using (var copy = new MemoryStream())
            {
                stream.CopyTo(copy);
                return copy.Length == 0 ? null : new Bitmap(copy.ToArray());
            }
        }
    }
}

namespace Android.Graphics.Drawables
{
    /// <summary>
    /// Something that can be drawn; keeps its colour filter and tint.
    /// </summary>
    public class Drawable : Java.Lang.Object
    {
        public Color? ColorFilter { get; private set; }

        public PorterDuff.Mode? ColorFilterMode { get; private set; }

        public int? Tint { get; internal set; }

        public virtual void SetColorFilter(Color color, PorterDuff.Mode mode)
        {
            this.ColorFilter = color;
            this.ColorFilterMode = mode;
        }
    }

    /// <summary>
    /// Drawables stacked in layers.
    /// </summary>
    public class LayerDrawable : Drawable
    {
        private readonly Drawable[] layers;

        public LayerDrawable(Drawable[] layers)
        {
            this.layers = layers ?? throw new ArgumentNullException(nameof(layers));
        }

        public Drawable GetDrawable(int index)
        {
            return this.layers[index];
        }
    }
}

namespace Android.Views
{
    /// <summary>
    /// A view on the screen.
    /// </summary>
    public class View : Java.Lang.Object
    {
        public View(Context context)
        {
            this.Context = context;
        }

        public Context Context { get; }

        public int PaddingLeft { get; private set; }

        public int PaddingTop { get; private set; }

        public int PaddingRight { get; private set; }

        public int PaddingBottom { get; private set; }

        public void SetPadding(int left, int top, int right, int bottom)
        {
            this.PaddingLeft = left;
            this.PaddingTop = top;
            this.PaddingRight = right;
            this.PaddingBottom = bottom;
        }
    }

    /// <summary>
    /// A view that holds other views.
    /// </summary>
    public class ViewGroup : View
    {
        private readonly List<View> children = new List<View>();

        public ViewGroup(Context context)
            : base(context)
        {
        }

        public void AddView(View child)
        {
            this.children.Add(child);
        }

        public void RemoveView(View child)
        {
            this.children.Remove(child);
        }
    }
}

namespace Android.Widget
{
    /// <summary>
    /// A view that holds one child.
    /// </summary>
    public class FrameLayout : Android.Views.ViewGroup
    {
        public FrameLayout(Context context)
            : base(context)
        {
        }
    }

    /// <summary>
    /// A view showing text.
    /// </summary>
    public class TextView : Android.Views.View
    {
        public TextView(Context context)
            : base(context)
        {
        }

        public string Text { get; set; }

        public Android.Graphics.Color TextColor { get; private set; }

        public bool AllCaps { get; private set; }

        public Android.Graphics.Typeface Typeface { get; set; }

        public void SetTextColor(Android.Graphics.Color color)
        {
            this.TextColor = color;
        }

        public void SetAllCaps(bool allCaps)
        {
            this.AllCaps = allCaps;
        }
    }

    public class Button : TextView
    {
        public Button(Context context)
            : base(context)
        {
        }
    }

    /// <summary>
    /// A progress indicator; its drawable has the background, secondary progress and progress
    /// layers.
    /// </summary>
    public class ProgressBar : Android.Views.View
    {
        public ProgressBar(Context context, IAttributeSet attrs, int defStyleAttr)
            : base(context)
        {
            this.ProgressDrawable = new LayerDrawable(new[] { new Drawable(), new Drawable(), new Drawable() });
        }

        public Drawable ProgressDrawable { get; set; }
    }

    /// <summary>
    /// A row of stars; the user picks a rating by touching it.
    /// </summary>
    public class RatingBar : ProgressBar
    {
        private float rating;

        public RatingBar(Context context, IAttributeSet attrs, int defStyleAttr)
            : base(context, attrs, defStyleAttr)
        {
            this.Style = defStyleAttr;
        }

        /// <summary>
        /// Raised when the rating changes, by the user or by the app.
        /// </summary>
        public event EventHandler<RatingBarChangeEventArgs> RatingBarChange;

        /// <summary>
        /// The style attribute it was built with (e.g. Android.Resource.Attribute.RatingBarStyleSmall).
        /// </summary>
        public int Style { get; }

        public int NumStars { get; set; } = 5;

        public float StepSize { get; set; } = 0.5f;

        /// <summary>
        /// The rating, kept between 0 and NumStars in steps of StepSize.
        /// </summary>
        public float Rating
        {
            get => this.rating;
            set => this.Change(value, false);
        }

        /// <summary>
        /// The user touches the stars at the rating.
        /// </summary>
        public void Touch(float rating)
        {
            this.Change(rating, true);
        }

        private void Change(float value, bool fromUser)
        {
            var step = this.StepSize > 0 ? this.StepSize : 1;
            var snapped = (float)(Math.Round(Math.Max(0, Math.Min(this.NumStars, value)) / step) * step);
            if (snapped == this.rating)
            {
                return;
            }

            this.rating = snapped;
            this.RatingBarChange?.Invoke(this, new RatingBarChangeEventArgs(this, snapped, fromUser));
        }

        public class RatingBarChangeEventArgs : EventArgs
        {
            public RatingBarChangeEventArgs(RatingBar ratingBar, float rating, bool fromUser)
            {
                this.RatingBar = ratingBar;
                this.Rating = rating;
                this.FromUser = fromUser;
            }

            public RatingBar RatingBar { get; }

            public float Rating { get; }

            public bool FromUser { get; }
        }
    }
}

namespace Android.Locations
{
    /// <summary>
    /// Availability of a location provider.
    /// </summary>
    public enum Availability
    {
        OutOfService = 0,
        TemporarilyUnavailable = 1,
        Available = 2,
    }
}
