/*
 * A car type option stored in Realm, with the CarType enum kept as an int.
 */
using Realms;

namespace GartaVan.Realms
{
    public class CarTypeOptionRealm : RealmObject
    {
        public int CarType { get; set; }
        public string CarTypeName { get; set; }        
        public string Description { get; set; }
        public string Icon { get; set; }
    }
}
