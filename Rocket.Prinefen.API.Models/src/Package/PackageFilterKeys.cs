/*
 * Holds the string keys for package filter criteria. Most keys match a property of PackageFilters,
 * e.g. ALL_COMPANY_PACKAGES maps to "ALLTRANSACTIONS" and COMMUNITY_UNIQUE_ID to "VNuniqueID". The
 * casing of the values varies ("userid", "TransactionType", "STATUSID"), so a case-sensitive
 * lookup needs the exact spelling.
 */
namespace Rocket.Prinefen.API.Models.Package
{
    public class PackageFilterKeys
    {
        public const string USER_ID = "userid";
        public const string ITEM_NAME = "itemname";
        /// <summary>
        /// ITEM_TYPE, COMPANY_ID, LOCATION_ID and PROJECT_ID all have the value "0". A lookup keyed
        /// by any of these four constants therefore hits the same entry and cannot tell them apart.
        /// </summary>
        public const string ITEM_TYPE = "0";
        public const string COMPANY_UNIQUE_ID = "companyuniqueid";
        public const string COMPANY_ID = "0";
        public const string LOCATION_UNIQUE_ID = "locationuniqueid";
        public const string LOCATION_ID = "0";
        public const string PROJECT_ID = "0";

        public const string TRANSACTION_TYPE = "TransactionType";
        public const string TRANSACTION_NUMBER = "TransactionNumber";
        public const string RECEIVER_OR_SENDER_COMPANY_NAME = "RecOrSendCompanyName";
        public const string RECEIVER_OR_SENDER_LOCATION_NAME = "RecOrSendLocationName";
        public const string RECEIVER_OR_SENDER_USER_NAME = "RecOrSendUserName";
        public const string START_DATE = "startDate";
        public const string END_DATE = "endDate";
        public const string RECEIVER_OR_SENDER_USER_FIRST_NAME = "RecOrSendUserFirstName";
        public const string RECEIVER_OR_SENDER_USER_LAST_NAME = "RecOrSendUserLastName";
        public const string TRANSACTION_MODE = "TransactionMode";
        public const string COMMUNITY_UNIQUE_ID = "VNuniqueID";
        public const string SORT_EXPRESSION = "sortexpression";
        public const string MAX_RECORDS = "maxRecords";
        public const string START_ROWINDEX = "startRowIndex";
        public const string STATUS = "status";
        public const string STATUS_ID = "STATUSID";
        public const string ALL_COMPANY_PACKAGES = "ALLTRANSACTIONS";
        public const string LAST_UPDATE_DATE = "LastUpdateDate";
    }
}
