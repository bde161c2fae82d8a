using Rocket.Prinefen.API.Models.Annotations;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Rocket.Prinefen.API.Models.Admin
{
    public class Product
    {
        /// <summary>
        /// Unlike Feature and Subscription, this constructor leaves Attributes and Features null.
        /// GetAttributes and GetFeatures can therefore return null, so callers must check before
        /// iterating.
        /// </summary>
        public Product()
        {
        }

        [MappingPropertyName("ProductUniqueRowID")]
        public string ProductUniqueID { get; set; } // Required. Primary Key.

        /// <summary>
        /// CommunityID and Quantity have no mapping attribute. Each stays 0 unless it is set by its
        /// own name or by code.
        /// </summary>
        public int CommunityID { get; set; } // Required.

        public List<ProductAttribute> Attributes { get; set; }

        public List<Feature> Features { get; set; }

        public int Quantity { get; set; } // Optional.

        [MappingPropertyName("ProductNameValue")]
        public string Name { get; set; } // Required.

        [MappingPropertyName("ProductDescriptionValue")]
        public string Description { get; set; } // Optional

        [MappingPropertyName("ProductIDValue")]
        public int ProductID { get; set; }

        [MappingPropertyName("ProductPriceValue")]
        public double Price { get; set; }

        [MappingPropertyName("ProductUsageNameValue")]
        public string ProductUsageName { get; set; }

        [MappingPropertyName("SubscriptionLengthValue")]
        public int SubscriptionLength { get; set; }

        [MappingPropertyName("ProductTypeNameValue")]
        public string ProductTypeName { get; set; }

        [MappingPropertyName("PlatformNameValue")]
        public string PlatformName { get; set; }


        /// <summary>
        /// Returns the product's friendly name, or an identifier
        /// </summary>
        /// <returns></returns>
        public string GetName()
        {
            return Name;
        }

        /// <summary>
        /// Returns a friendly description of the product, or null.
        /// </summary>
        /// <returns></returns>
        public string GetDescription()
        {
            return Description;
        }

        /// <summary>
        /// Returns the cost of the product
        /// </summary>
        /// <returns></returns>
        public double GetPrice()
        {
            return Price;
        }

        /// <summary>
        /// Returns the list of ProductAttribute objects 
        /// </summary>
        /// <returns></returns>
        public List<ProductAttribute> GetAttributes()
        {
            return Attributes;
        }

        /// <summary>
        /// Returns a list of features allocated to this product.
        /// </summary>
        /// <returns></returns>
        public List<Feature> GetFeatures()
        {
            return Features;
        }

        /// <summary>
        /// Returns the quantity of the product, which can be 0 or more, and
        /// which works as a per product multiplier.
        /// </summary>
        /// <returns></returns>
        public int GetQuantity()
        {
            return Quantity;
        }

        /// <summary>
        /// These counts and the unlimited flags are taken as mapped. Nothing here ties
        /// AssignedUserCount and AvailableUserCount to MaxUsersAllowed, or checks the three flags
        /// against each other.
        /// </summary>
        [MappingPropertyName("AssignedUsers")]
        public int AssignedUserCount { get; set; }

        [MappingPropertyName("AvailableUsers")]
        public int AvailableUserCount { get; set; }


        [MappingPropertyName("MaxUsersAllowed")]
        public int MaxUsersAllowed { get; set; }

        [MappingPropertyName("UnLimitedLocAndUsersFlag")]
        public bool UnLimitedLocAndUsers { get; set; }

        [MappingPropertyName("UnLimitedUsersForLocFlag")]
        public bool UnLimitedUsersForLoc { get; set; }

        [MappingPropertyName("UnlimitedUsersFlag")]
        public bool UnlimitedUsersFlag { get; set; }
    }

}
