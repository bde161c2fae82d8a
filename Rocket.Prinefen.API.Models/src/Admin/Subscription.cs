using Rocket.Prinefen.API.Models.Annotations;
using System;
using System.Collections.Generic;

namespace Rocket.Prinefen.API.Models.Admin
{
    public class Subscription
    {
        /// <summary>
        /// Products is created here, so a new Subscription has an empty list rather than null.
        /// </summary>
        public Subscription()
        {
            Products = new List<Product>();
        }


        [MappingPropertyName("SubscriptionIDValue")]
        public int SubscriptionID { get; set; } // Required. Primary Key.


        [MappingPropertyName("SubscriptionUniqueRowID")]
        public string SubscriptionUniqueID { get; set; } // Required. Primary Key.


        [MappingPropertyName("UserUniqueRowID")]
        public string UserUniqueRowID { get; set; }


        [MappingPropertyName("CompanyUniqueRowID")]
        public string CompanyUniqueRowID { get; set; }

        /// <summary>
        /// StartDate and EndDate are nullable here. GetStartDate and GetEndDate rely on a value
        /// being present.
        /// </summary>
        [MappingPropertyName("SubscriptionFullStartDate")]
        public DateTime? StartDate { get; set; }

        [MappingPropertyName("SubscriptionFullEndDate")]
        public DateTime? EndDate { get; set; }

        [MappingPropertyName("CompanyIDValue")]
        public int CompanyID { get; set; }

        [MappingPropertyName("VirtualNetworkIDValue")]
        public int CommunityID { get; set; }

        [MappingPropertyName("CommunityUniqueRowID")]
        public string CommunityUniqueRowID { get; set; }

        [MappingPropertyName("StatusNameValue")]
        public string Status { get; set; }

        public List<Product> Products { get; set; } // List of PRODUCT objects to define the subscription
        public int UserId { get; set; }
        public int BillingContactID { get; set; }
        /// <summary>
        /// Casting a null DateTime? throws InvalidOperationException, so check StartDate.HasValue
        /// first when the date may be missing.
        /// </summary>
        public DateTime GetStartDate()
        {
            return (DateTime)StartDate;
        }

        /// <summary>
        /// This throws InvalidOperationException in the same way when EndDate has no value.
        /// </summary>
        public DateTime GetEndDate()
        {
            return (DateTime)EndDate;
        }

        public int GetBillingContactID()
        {
            return BillingContactID;
        }

    }
}

namespace Rocket.Prinefen.API.Models.Admin
{

    /// <summary>
    /// In this context, a Subscription represents the relationship between a COMPANY you
    /// are managing, and COMMUNITY to which they belong. The subscription has a status,
    /// a start date and an expiry date. Furthermore, the subscription consists of
    /// a list of PRODUCT objects.
    /// </summary>
    public class SubscriptionFilter
    {
        /// <summary>
        /// Products is an untyped ArrayList, unlike Subscription.Products. Its items must be cast
        /// when read.
        /// </summary>
        public SubscriptionFilter() { Products = new System.Collections.ArrayList(); }

        [MappingPropertyName("SubscriptionIDValue")]
        public int SubscriptionID { get; set; } // Required. Primary Key.

        [MappingPropertyName("SubscriptionFullStartDate")]
        public System.Nullable<System.DateTime> StartDate { get; set; }

        [MappingPropertyName("SubscriptionFullEndDate")]
        public System.Nullable<System.DateTime> EndDate { get; set; }

        [MappingPropertyName("CompanyIDValue")]
        public int CompanyID { get; set; }

        [MappingPropertyName("VirtualNetworkIDValue")]
        public int CommunityID { get; set; }

        [MappingPropertyName("StatusNameValue")]
        public string Status { get; set; }

        [MappingPropertyName("AssignedUsers")]
        public int AssignedUserCount { get; set; }

        [MappingPropertyName("AvailableUsers")]
        public int AvailableUserCount { get; set; }


        [MappingPropertyName("MaxUsersAllowed")]
        public int MaxUsersAllowed { get; set; }

        /// <summary>
        /// This is mapped from "ProductsArr", not "Products".
        /// </summary>
        [MappingPropertyName("ProductsArr")]
        public System.Collections.ArrayList Products { get; set; } // List of PRODUCT objects to define the subscription
        /// <summary>
        /// MaxRows, StartRowIndex and PageSize have no mapping attribute and are not read anywhere
        /// in this class.
        /// </summary>
        public int MaxRows { get; set; }

        public int StartRowIndex { get; set; }

        public int PageSize { get; set; }

        public int UserId { get; set; }
        public int BillingContactID { get; set; }
    }
}
