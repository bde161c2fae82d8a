using System.Collections.Generic;
using Newtonsoft.Json.Serialization;
using Rocket.Prinefen.API.Models;
using Rocket.Prinefen.API.Models.Admin;
using Rocket.Prinefen.API.Models.Annotations;
using System;

namespace Rocket.Prinefen.API.Models.Admin
{
    public class CommunityMembershipRequest
    {
        /// <summary>
        /// This is a public field, not a property, and it is created with the object, so it is not
        /// null unless reassigned. GetMetaDataForValidations returns this same instance, so a
        /// caller that edits the result changes this request.
        /// </summary>
        public Dictionary<string, string> SpecialMetaData = new Dictionary<string, string>();
        public CommunityMembershipRequest()
        {
        }
        #region Rocket.Prinefen.API

        /// <summary>
        /// The attribute text, not the property name, gives the name this value is mapped under.
        /// Renaming the property keeps the mapping, but editing the attribute string changes which
        /// value is read.
        /// </summary>
        [MappingPropertyName("VirtualNetworkRequestID")]
        public int RequestID { get; set; }
        [MappingPropertyName("VirtualNetworkRequestUniqueRowID")]
        public string CommunityMembershipRequestUniqueID { get; set; }  // Primary Key, Required.
        [MappingPropertyName("VirtualNetworkId")]
        public int CommunityId { get; set; }  // Required.
        [MappingPropertyName("StatusName")]
        public string StatusName { get; set; }
        [MappingPropertyName("StatusID")]
        public int StatusId { get; set; }  // Required.
        [MappingPropertyName("CreatedDate")]
        public DateTime InvitedDate { get; set; }  // Required.
        public string SubscriptionID { get; set; }  // Required.
        /// <summary>
        /// Unlike SpecialMetaData, this is not initialised, so it is null until something assigns a
        /// list.
        /// </summary>
        public System.Collections.Generic.List<MetaDataField> MetaDataFields { get; set; }
        public CommunityRequestType RequestType { get; set; }  // Required.
        [MappingPropertyName("VirtualNetworkName")]
        public string CommunityName { get; set; }
        [MappingPropertyName("UserName")]
        public string UserName { get; set; }
        [MappingPropertyName("UsermailId")]
        public string EmailId { get; set; }
        [MappingPropertyName("LocationName")]
        public string LocationName { get; set; }
        [MappingPropertyName("CompanyName")]
        public string CompanyName { get; set; }
        [MappingPropertyName("VirtualNetworkTypeName")]
        public string VirtualNetworkType { get; set; }
        /// <summary>
        /// All the IDs are held as one string, and nothing here splits or checks them.
        /// </summary>
        [MappingPropertyName("SubscriptionProductMapIDs")]
        public string SubscriptionProductMapIDs { get; set; }
        [MappingPropertyName("InvitedUserName")]
        public string InvitedUserName { get; set; }
        /// <summary>
        /// The inviter's name comes from "CreatedByName", so it is the creator of the request.
        /// </summary>
        [MappingPropertyName("CreatedByName")]
        public string InvitedByUserName { get; set; }
        [MappingPropertyName("UserID")]
        public int UserID { get; set; }
        [MappingPropertyName("UserUniqueID")]
        public string UserUniqueID { get; set; }
        [MappingPropertyName("CommunityUniqueID")]
        public string CommunityUniqueID { get; set; }
        [MappingPropertyName("CompanyUniqueID")]
        public string CompanyUniqueID { get; set; }
        [MappingPropertyName("CompanyID")]
        public int CompanyID { get; set; }
        [MappingPropertyName("LocationUniqueID")]
        public string LocationUniqueID { get; set; }
        [MappingPropertyName("LocationID")]
        public int LocationID { get; set; }
        [MappingPropertyName("RoleID")]
        public int RoleID { get; set; }

        // Returns user defined meta-data for the message
        public Dictionary<string, string> GetMetaDataForValidations()
        {
            return SpecialMetaData;
        }

        /// <summary>
        /// Returns the status of this instance of the community membership 
        /// request in a non-symbol format.
        /// </summary>
        /// <returns></returns>
        public string GetStatusName()
        {
            return StatusName;
        }

        /// <summary>
        /// Returns the internal or hard-coded identification number of the
        /// community membership status.
        /// </summary>
        /// <returns></returns>
        public int GetStatusId() { return StatusId; }

        /// <summary>
        /// Returns the type of community membership request.
        /// </summary>
        /// <returns></returns>
        public CommunityRequestType GetRequestType()
        {
            return RequestType;
        }

        /// <summary>
        /// Returns the name of the community that someone was invited to join.
        /// </summary>
        /// <returns></returns>
        public string GetCommunityName()
        {
            return CommunityName;
        }

        /// <summary>
        /// Returns the name of the person to whom the request to join the community was sent.
        /// </summary>
        /// <returns></returns>
        public string GetUserName()
        {
            return UserName;
        }

        /// <summary>
        /// Returns the email id of the person to whom the request to join the community was sent.
        /// </summary>
        /// <returns></returns>
        public string GetEmailId()
        {
            return EmailId;
        }

        /// <summary>
        /// Returns the location name of the person to whom the community invite/request was sent.
        /// </summary>
        /// <returns></returns>
        public string GetLocationName()
        {
            return LocationName;
        }

        /// <summary>
        /// Returns the Company Name of the person to whom the community invite/request was sent.
        /// </summary>
        /// <returns></returns>
        public string GetCompanyName()
        {
            return CompanyName;
        }

        /// <summary>
        /// Returns the virtual network type which can be INTERNAL(community membership request was sent within
        /// the scope of organization), OPEN(community membership request was sent internally and/or externally 
        /// depending upon Community.isExternal flag), FEDERATED(Any community membership request is sent, if member 
        /// doesnot already belong to other community member whom he wish to interact)
        /// </summary>
        /// <returns></returns>
        public string GetVirtualNetworkType()
        {
            return VirtualNetworkType;
        }

        /// <summary>
        /// Returns the Subscription Product Map IDs associated with community request
        /// </summary>
        /// <returns></returns>
        public string GetSubscriptionProductMapIDs()
        {
            return SubscriptionProductMapIDs;
        }
        #endregion
    }
}
