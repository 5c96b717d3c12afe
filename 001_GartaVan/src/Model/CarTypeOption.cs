/*
 * Holds one selectable car type: its CarType value, display name, description and icon. The
 * PropertyChanged attribute has Fody weave change notification into each setter, so bound views
 * see new values without hand-written event code.
 */
using PropertyChanged;

namespace GartaVan.Model
{
    [AddINotifyPropertyChangedInterface]
    public class CarTypeOption
    {
        private CarType carType;
        public CarType CarType
        {
            get
            {
                return carType;
            }
            set
            {
                // Returns early when the type is unchanged, which leaves the field untouched.
                if (carType == value)
                    return;
                carType = value;
            }
        }

        private string carTypeName;
        public string CarTypeName
        {
            get
            {
                return carTypeName;
            }
            set
            {
                // The ordinal comparison is case-sensitive, so changing "Van" to "van" counts as a
                // change, while two nulls count as equal.
                if (string.Equals(carTypeName, value, System.StringComparison.Ordinal))
                    return;
                carTypeName = value;
            }
        }

        private string description;
        public string Description
        {
            get
            {
                return description;
            }
            set
            {
                if (string.Equals(description, value, System.StringComparison.Ordinal))
                    return;
                description = value;
            }
        }

        private string icon;
        public string Icon
        {
            get
            {
                return icon;
            }
            set
            {
                if (string.Equals(icon, value, System.StringComparison.Ordinal))
                    return;
                icon = value;
            }
        }
    }
}
