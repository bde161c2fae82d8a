/*
 * Carries a request to apply one ShareActions action to a package, with the recipients, sender,
 * client app and notes. The constructor creates an empty Recipients list and a new User for
 * Sender, but Payloads stays null until it is assigned.
 */
using Rocket.Prinefen.API.Models.Identity;
using System.Collections.Generic;

namespace Rocket.Prinefen.API.Models.Package
{
    public class PackageActionsDetail
    {
        public PackageActionsDetail()
        {
            Recipients = new List<Recipient>();
            Sender = new User();
        }
        public string PackageID { get; set; }
        public ShareActions Action { get; set; }
        public List<Recipient> Recipients { get; set; }
        public string ClientApp { get; set; }
        public User Sender { get; set; }
        public bool IsOFTPTransactionToLocAdmin { get; set; }
        public string Notes { get; set; }
        public List<PackagePayload> Payloads { get; set; }
    }
}
