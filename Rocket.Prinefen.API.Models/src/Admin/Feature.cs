/*
 * Describes one feature of a subscribed product. Feature gathers its own ids, the product and
 * subscription it comes under with that subscription's dates, the community, and the expiry and
 * payment values. FeatureAttribute holds one named value in Feature's Attributes list. Each
 * property carries a MappingPropertyName tag, and both classes have a FeatureID property. All
 * members are plain stored values; no method checks one against another or derives one from
 * another.
 */
using Rocket.Prinefen.API.Models.Annotations;
using System;
using System.Collections.Generic;

namespace Rocket.Prinefen.API.Models.Admin
{
    public class Feature
    {
        public Feature()
        {
            // Starts as an empty list so attributes can be added to a new Feature at once; the
            // public setter can still replace it with null.
            Attributes = new List<FeatureAttribute>();
        }

        [MappingPropertyName("FeatureId")]
        public int FeatureID { get; set; }

        [MappingPropertyName("FeatureUniqueID")]
        public string FeatureUniqueID { get; set; }

        [MappingPropertyName("FeatureName")]
        public string Name { get; set; }

        [MappingPropertyName("ProductID")]
        public int ProductID { get; set; }

        [MappingPropertyName("ProductUniqueID")]
        public string ProductUniqueID { get; set; }

        [MappingPropertyName("ProductName")]
        public string ProductName { get; set; }

        [MappingPropertyName("SubscriptionId")]
        public int SubscriptionID { get; set; }

        [MappingPropertyName("SubscriptionUniqueRowID")]
        public string SubscriptionUniqueID { get; set; }

        /// <summary>
        /// Not nullable, so a feature whose dates are never set holds DateTime.MinValue in both
        /// SubscriptionStartDate and SubscriptionEndDate.
        /// </summary>
        [MappingPropertyName("SubscriptionStartDate")]
        public DateTime SubscriptionStartDate { get; set; }

        [MappingPropertyName("SubscriptionEndDate")]
        public DateTime SubscriptionEndDate { get; set; }

        [MappingPropertyName("VirutalNetworkId")]
        public int CommunityID { get; set; }

        [MappingPropertyName("VirutalNetworkName")]
        public string CommunityName { get; set; }

        [MappingPropertyName("virtualnetworkuniqueid")]
        public string CommunityUniqueID { get; set; }

        public List<FeatureAttribute> Attributes { get; set; }

        /// <summary>
        /// Returns the name of the feature
        /// </summary>
        /// <returns></returns>
        public string GetName()
        {
            return Name;
        }

        /// <summary>
        /// Stored as given; nothing here computes it from SubscriptionEndDate, so the two can
        /// disagree.
        /// </summary>
        [MappingPropertyName("RemainingDays")]
        public int RemainingDays { get; set; }

        [MappingPropertyName("ShowSubscriptionExpiryNotification")]
        public bool ShowSubscriptionExpiryNotification { get; set; }

        [MappingPropertyName("RenewURL")]
        public string RenewURL { get; set; }

        [MappingPropertyName("ShowSubscriptionExpirySplashWarning")]
        public bool ShowSubscriptionExpirySplashWarning { get; set; }

        /// <summary>
        /// The payment status name and its numeric id are set independently and are not kept in
        /// step.
        /// </summary>
        [MappingPropertyName("PaymentStatus")]
        public string PaymentStatus { get; set; }

        [MappingPropertyName("PaymentStatusID")]
        public int PaymentStatusID { get; set; }
    }
    public class FeatureAttribute
    {

        [MappingPropertyName("FeatureAttributeID")]
        public int FeatureAttributeID { get; set; }

        [MappingPropertyName("FeatureAttributeName")]
        public string Name { get; set; }

        [MappingPropertyName("ProductFeatureAttributeMapValue")]
        public string Value { get; set; }

        /// <summary>
        /// Shares its name with Feature.FeatureID, but no code here checks that it matches the
        /// Feature whose Attributes list holds this item.
        /// </summary>
        [MappingPropertyName("FeatureID")]
        public int FeatureID { get; set; }

        public int GetFeatureAttributeID()
        {
            return FeatureAttributeID;
        }

        public string GetName()
        {
            return Name;
        }

        public string GetValue()
        {
            return Value;
        }

        public int GetFeatureID()
        {
            return FeatureID;
        }

    }

}
