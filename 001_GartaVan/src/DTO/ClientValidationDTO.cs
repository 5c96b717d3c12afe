/*
 * Details a client reports for validation: user id, a numeric client version and an app version
 * string, its position, the UseNewApns flag, a message list and agreement text.
 */
using System.Collections.Generic;

namespace GartaVan.DTO
{
    public class ClientValidationDTO
    {
        public string UserID { get; set; }
        public int ClientVersion { get; set; }
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public string AppVersion { get; set; }
        public bool UseNewApns { get; set; }
        public List<string> MessageListToUser { get; set; }
        public string Agreement { get; set; }
    }
}
