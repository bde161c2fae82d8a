/*
 * Carries the two contact-sync flags to update for the community given by CommunityID.
 */
namespace Rocket.Prinefen.API.Models.ViewModel
{
    public class CommunitySyncFlagsUpdate
    {
        public int CommunityID { get; set; }
        public bool SyncOrgContactsForTRUEn { get; set; }
        public bool SyncResContactsForTRUEn { get; set; }
    }
}
