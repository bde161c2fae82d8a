/*
 * Models a package: a sender, its recipients, metadata fields, the payload files, status fields
 * and the community's keys and encryption type. Many properties carry MappingPropertyName with a
 * source name that differs from the property name, such as PackageID from TransactionId or
 * Duration from MaxTimeLimit. The constructor creates the three lists, and TotalSizeInBytes either
 * returns a stored total or sums the payload sizes.
 */
using Rocket.Prinefen.API.Models.Admin;
using Rocket.Prinefen.API.Models.Identity;
using System;
using System.Collections.Generic;

namespace Rocket.Prinefen.API.Models.Package
{
    public class Package
    {
        #region Users

        /// <summary>
        /// Sender and Payloads are public fields, not properties, so Type.GetProperties does not
        /// list them.
        /// </summary>
        public User Sender;

        #endregion

        #region Folder Subfolders and Files

        public List<Recipient> Recipients { get; set; }

        public List<MetaDataField> MetaData { get; set; }

        #endregion

        public string ServiceRequestID { get; set; }

        [Annotations.MappingPropertyName("TransactionReferenceNumber")]
        public string TransactionRefNumber { get; set; }

        [Annotations.MappingPropertyName("TransactionId")]
        public string PackageID { get; set; }

        public string FileStr { get; set; }

        [Annotations.MappingPropertyName("CommunityUniqueId")]
        public string CommunityUniqueID { get; set; }

        [Annotations.MappingPropertyName("MaxTimeLimit")]
        public int Duration { get; set; }

        [Annotations.MappingPropertyName("Notes")]
        public string Comments { get; set; }

        [Annotations.MappingPropertyName("TransactionStatusName")]
        public string StatusName { get; set; }

        public DateTime LastActivity { get; set; }

        [Annotations.MappingPropertyName("TransactionStatusId")]
        public int StatusID { get; set; }

        public DateTime CreatedDate { get; set; }

        [Annotations.MappingPropertyName("NoOfFiles")]
        public int NoOfFiles { get; set; }

        [Annotations.MappingPropertyName("CommunityCode")]
        public string CommunityCode { get; set; }

        [Annotations.MappingPropertyName("VNPublicKey")]
        public string CommunityPublicKey { get; set; }

        [Annotations.MappingPropertyName("VNPrivateKey")]
        public string CommunityPrivateKey { get; set; }

        public CommunityEncryptionType CommunityEncryptionType { get; set; }

        public List<PackagePayload> Payloads = new List<PackagePayload>();

        private long totalFileSize;
        /// <summary>
        /// Payloads already has a field initializer, and the constructor assigns it a second new
        /// list. After construction Recipients, MetaData and Payloads are all non-null.
        /// </summary>
        public Package()
        {
            Recipients = new List<Recipient>();
            MetaData = new List<MetaDataField>();
            Payloads = new List<PackagePayload>();
        }

        /// <summary>
        /// While the backing total is zero, the getter sums the payloads, treating FileSize as
        /// kilobytes. Each size is cast to long before the multiply, so the fraction is dropped:
        /// sizes 3 and 1.5 give 3072 + 1024 = 4096. A non-zero value set here is returned as it is
        /// and ignores later payload changes. Setting zero switches back to summing.
        /// </summary>
        public long TotalSizeInBytes
        {
            get
            {
                // a size that was not set is summed anew, so that payloads added later count
                if (totalFileSize == 0)
                {
                    long sum = 0;
                    foreach (PackagePayload file in Payloads)
                        sum += (long)(file.FileSize) * 1024;
                    return sum;
                }
                return totalFileSize;
            }
            set
            {
                totalFileSize = value;
            }
        }

        [Annotations.MappingPropertyName("MessageShortCut")]
        public string MessageShortCut { get; set; }

        public string ENGDATMessage { get; set; }

        [Annotations.MappingPropertyName("ClientApp")]
        public string ClientApp { get; set; }

        [Annotations.MappingPropertyName("ExternalTransID")]
        public string ExternalTransID { get; set; }

        [Annotations.MappingPropertyName("VirtualNetworkID")]
        public int CommunityID { get; set; }

        public string PackageType { get; set; }
        public string DownloadedByFirstName { get; set; }
        public string DownloadedByLastName { get; set; }

        [Annotations.MappingPropertyName("CreatedBy")]
        public int CreatedBy { get; set; }

        [Annotations.MappingPropertyName("AdhocTranEncReq")]
        public bool AdhocTranEncReq { get; set; }

        [Annotations.MappingPropertyName("CCEmails")]
        public string CCEmails { get; set; }
    }
}
