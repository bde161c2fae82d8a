/*
 * Integer result codes 10 to 18 for outcomes of adding trading partners, inviting users and
 * matching contacts.
 */
namespace Rocket.Prinefen.API.Models
{
    public class SuccessCodes
    {
        public const int TRADING_PARTNER_ADDED = 10;
        public const int TRADING_PARTNER_ADDED_AGAIN = 11;
        public const int TRADING_PARTNER_PENDING_APPROVAL = 12;
        public const int USER_ALREADY_REGISTERED_INVITED_AND_ADDED_TP = 13;
        public const int USER_ALREADY_REGISTERED_INVITED = 14;
        public const int USER_ALREADY_REGISTERED_ADDED_TP = 15;
        /// <summary>
        /// The last three names use mixed case, but their values continue the same run at 16, 17
        /// and 18.
        /// </summary>
        public const int Contact_Already_Exists = 16;
        public const int Contact_Already_AssignedSubscription = 17;
        public const int Multiple_Contact_Exist = 18;
    }
}
