using System;
using Xamarin.Forms.Maps;

namespace GartaVan.Helpers
{
    /// <summary>
    /// Map tap event args.
    /// </summary>
    public class MapTapEventArgs : EventArgs
    {
        /// <summary>
        /// Gets or sets the position.
        /// </summary>
        /// <value>The position.</value>
        public Position Position { get; set; }
    }
}
