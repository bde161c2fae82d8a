/*
 * Holds one community's pairing of a user code with a supplier code: three strings, each kept in
 * its own backing field and tagged with a mapping name.
 */
using Newtonsoft.Json.Serialization;
using Rocket.Prinefen.API.Models.Admin;
using Rocket.Prinefen.API.Models.Annotations;
using System.ComponentModel.DataAnnotations;

namespace Rocket.Prinefen.API.Models.Admin
{
    public class SupplierCodeItem
    {
        private string _communityUniqueID;
        [MappingPropertyName("CommunityUniqueID")]
        public string CommunityUniqueID { get => _communityUniqueID; set => _communityUniqueID = value; }

        private string _userCode;
        /// <summary>
        /// UserCode is tagged with the name MailboxID, not with its own name.
        /// </summary>
        [MappingPropertyName("MailboxID")]
        public string UserCode { get => _userCode; set => _userCode = value; }

        private string _supplierCode;
        [MappingPropertyName("SupplierCode")]
        public string SupplierCode { get => _supplierCode; set => _supplierCode = value; }


    }

}
