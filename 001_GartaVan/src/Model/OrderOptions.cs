/*
 * Supplies a fixed set of five order options as a new observable collection, so each caller gets
 * its own list that bound views can watch for additions and removals.
 */
using System.Collections.ObjectModel;

namespace GartaVan.Model
{
    public class OrderOptions
    {
        /// <summary>
        /// Builds fresh option objects and a fresh collection on every call, so edits one caller
        /// makes to an option or to the list never reach another caller's copy.
        /// </summary>
        public static ObservableCollection<OrderOption> AsList()
        {
            return new ObservableCollection<OrderOption>
            {
                new OrderOption
                {
                    // Only the COST entry sets Substring and Subvalue; the other four leave both
                    // at their defaults.
                    Key = "COST",
                    Title = "ESTIMATED COST",
                    Description = "Set destination to get estimation",
                    Substring = "EstimatedCost",
                    Subvalue = "42.60€",
                    Icon = "j"
                },
                new OrderOption
                {
                    Key = "PAYMENT",
                    Title = "PAYMENT",
                    Description = "Pay at taxi",
                    Icon = "q"
                },
                new OrderOption
                {
                    Key = "CAR",
                    Title = "CAR OPTIONS",
                    Description = "Any",
                    Icon = "f"
                },
                new OrderOption
                {
                    Key = "TIME",
                    Title = "BOOKED FOR",
                    Description = "Now",
                    Icon = "d"
                },
                new OrderOption
                {
                    Key = "NOTE",
                    Title = "NOTES",
                    Description = "Next to flowershop",
                    Icon = "v"
                }
            };
        }
    }
}
