#pragma warning disable 1591

namespace GartaVan.Droid {
	
	
	/// <summary>
	///  Resource class
	/// </summary>
    public partial class Resource {

		public partial class Styleable {
			
			private Styleable() {
			}
		}
		
		public partial class Xml {
			// aapt resource value: 0x7f110000
			public const int image_share_filepaths = 2131820544;
			
			// aapt resource value: 0x7f110001
			public const int xamarin_essentials_fileprovider_file_paths = 2131820545;
			
			static Xml() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Xml() {
			}
		}
	}
}
