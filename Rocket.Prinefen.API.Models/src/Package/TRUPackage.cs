/*
 * Defines TRUPackage, a package model parallel to Package, and BidPackage, which extends Package
 * with bid fields. TRUPackage has no MappingPropertyName attributes and holds a Community object
 * next to CommunityID and a User next to SenderID. It keeps DateTime values together with string
 * copies. The constructor creates the three lists, so they are non-null after construction.
 */
using Rocket.Prinefen.API.Models.Admin;
using Rocket.Prinefen.API.Models.Identity;
using System;
using System.Collections.Generic;

namespace Rocket.Prinefen.API.Models.Package
{
    public class TRUPackage
    {
        public TRUPackage()
        {
            Recipients = new List<Recipient>();
            MetaData = new List<MetaDataField>();
            Payloads = new List<PackagePayload>();
        }

        /// <summary>
        /// GUID for remote client
        /// </summary>
        public string TransactionID { get; set; }

        public string TransactionRefNumber { get; set; }
        /// <summary>
        /// SenderID and Sender are set on their own; nothing ties the ID to the object, and the
        /// same holds for CommunityID and Community.
        /// </summary>
        public int SenderID { get; set; }
        public User Sender { get; set; }
        public int CommunityID { get; set; }
        public Community Community { get; set; }
        public List<Recipient> Recipients { get; set; }
        public List<MetaDataField> MetaData { get; set; }
        public string Comments { get; set; }
        public int Duration { get; set; }
        public List<PackagePayload> Payloads { get; set; }
        //Represent file of FileCoverPage
        public string FileStr { get; set; }
        public int StatusID { get; set; }
        public string StatusName { get; set; }

        /// <summary>
        /// ServiceRequestId is the ID received from the contract program during Distriubute Contract Service.
        /// </summary>
        public string ServiceRequestID { get; set; }
        public DateTime LastActivity { get; set; }
        /// <summary>
        /// Each str-prefixed date is a separate string property and is not derived from its
        /// DateTime, so the two can differ unless the caller sets both.
        /// </summary>
        public string strLastActivity { get; set; }

        public DateTime CreatedDate { get; set; }
        public string strCreatedDate { get; set; }
        public DateTime UpdatedDate { get; set; }
        public string strUpdatedDate { get; set; }
        public string Scripts { get; set; }
        /// <summary>
        /// transactionStatusID and StatusID are both stored, and neither is computed from the
        /// other.
        /// </summary>
        public int transactionStatusID { get; set; }
        public string messageShortCut { get; set; }
        public string DownloadedByFirstName { get; set; }
        public string DownloadedByLastName { get; set; }
        public string ClientApp { get; set; }
        public string CCEmails { get; set; }
    }

    /// <summary>
    /// BidPackage inherits the Package constructor, so its lists are created and TotalSizeInBytes
    /// works the same. The four added bid properties have their own mapping names, e.g.
    /// BidTransactionType from "BidTransactionTypeId".
    /// </summary>
    public class BidPackage : Package
    {
        [Annotations.MappingPropertyName("BidID")]
        public int BidID { get; set; }

        [Annotations.MappingPropertyName("BidTransactionTypeId")]
        public int BidTransactionType { get; set; }

        [Annotations.MappingPropertyName("BidTransactionID")]
        public int BidTransactionID { get; set; }

        [Annotations.MappingPropertyName("BidIDUser")]
        public string BidIDUser { get; set; }
    }
}
