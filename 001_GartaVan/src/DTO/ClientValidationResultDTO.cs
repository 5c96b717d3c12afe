/*
 * Outcome of client validation as independent flags: whether the user or device is disabled or
 * deleted, whether the application is available, which payment and sharing features are off, and
 * whether an update is forced or terms of service must be asked, plus one message and a message
 * list.
 */
using System.Collections.Generic;

namespace GartaVan.DTO
{
    public class ClientValidationResultDTO
    {
        public bool UserDisabled { get; set; }
        public bool UserDeleted { get; set; }
        public bool DeviceDisabled { get; set; }
        public bool DeviceDeleted { get; set; }
        public bool ApplicationAvailable { get; set; }
        public bool AppPaymentDisabled { get; set; }
        public bool TripSharingDisabled { get; set; }
        public bool ForceUpdate { get; set; }
        public string MessageToUser { get; set; }
        public bool PayAtTaxiDisabled { get; set; }
        public bool AskTermsOfService { get; set; }
        public List<string> MessageListToUser { get; set; }
    }
}
