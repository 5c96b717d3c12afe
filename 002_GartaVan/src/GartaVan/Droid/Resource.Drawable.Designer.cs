#pragma warning disable 1591

namespace GartaVan.Droid {
	
	// Drawable and layout ids of the app's Resources folder, as aapt numbers them with the ids in
	// the other Resource files kept (bool 0x7f04xxxx, xml 0x7f11xxxx). Only the ids the code uses.
	public partial class Resource {
		
		public partial class Drawable {
			
			// aapt resource value: 0x7f02000a
			public const int destination_location_pin = 2130837514;
			
			// aapt resource value: 0x7f020022
			public const int logo = 2130837538;
			
			// aapt resource value: 0x7f020025
			public const int logoTransparent = 2130837541;
			
			// aapt resource value: 0x7f020038
			public const int warning = 2130837560;
			
			// aapt resource value: 0x7f020039
			public const int your_location_pin = 2130837561;
			
			static Drawable() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Drawable() {
			}
		}
		
		public partial class Layout {
			
			// aapt resource value: 0x7f030000
			public const int Tabbar = 2130903040;
			
			// aapt resource value: 0x7f030001
			public const int Toolbar = 2130903041;
			
			static Layout() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Layout() {
			}
		}
	}
}
#pragma warning restore 1591
