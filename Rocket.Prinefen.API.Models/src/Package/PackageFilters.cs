/*
 * Holds the criteria for a package query: the user, company and location, the counterpart names,
 * the date range, status, community and paging. The names follow the keys in PackageFilterKeys,
 * and ItewmType keeps its spelling. The int fields default to zero, so an unset ID reads the same
 * as an explicit zero.
 */
using System;

namespace Rocket.Prinefen.API.Models.Package
{
    public class PackageFilters
    {
        public PackageFilters() { }

        public int UserId { get; set; }

        public string ItemName { get; set; }

        public string ItewmType { get; set; }

        public string CompanyUniqueId { get; set; }

        public int CompanyId { get; set; }

        public string LocationUniqueId { get; set; }

        public int LocationId { get; set; }

        public string TransactionType { get; set; }

        public string TransactionNumber { get; set; }

        public string RecOrSendCompanyName { get; set; }

        public string RecOrSendLocationName { get; set; }

        public string RecOrSendUserName { get; set; }

        /// <summary>
        /// StartDate and EndDate are nullable, so a missing bound stays distinct from any real
        /// date.
        /// </summary>
        public DateTime? StartDate { get; set; }

        public DateTime? EndDate { get; set; }

        public string RecOrSendUserFirstName { get; set; }

        public string RecOrSendUserLastName { get; set; }

        public string TransactionMode { get; set; }

        public string CommunityUniqueId { get; set; }
        public int CommunityID { get; set; }

        public string Status { get; set; }
        public int StatusId { get; set; }

        public string ALLTRANSACTIONS { get; set; }

        public string LastUpdateDate { get; set; }

        /// <summary>
        /// MaxRecords and OffSet are the page size and the starting row; both are zero unless a
        /// caller sets them.
        /// </summary>
        public int MaxRecords { get; set; }

        public int Duration { get; set; }

        public int OffSet { get; set; }

        public string SortExpression { get; set; }

        public string FilterExpression { get; set; }

        public string RecOrSendEmail { get; set; }
    }
}
