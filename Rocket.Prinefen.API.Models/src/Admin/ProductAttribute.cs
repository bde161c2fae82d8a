using Rocket.Prinefen.API.Models.Annotations;

namespace Rocket.Prinefen.API.Models.Admin
{
    /// <summary>
    /// Represents the list of features (and their attributes) 
    /// that are associated with a PRODUCT
    /// </summary>
    public class ProductAttribute
    {


        /// <summary>
        /// This value is mapped from "PlatformAttributeId".
        /// </summary>
        [MappingPropertyName("PlatformAttributeId")]
        public int ProductAttributeID { get; set; } // Required. Primary Key.


        [MappingPropertyName("PlatformAttributeName")]
        public string Name { get; set; }

        [MappingPropertyName("ProductPlatformAttributeMapValue")]
        public string Value { get; set; }

        /// <summary>
        /// ProductID is a string here but an int on Product. Matching an attribute to its product
        /// needs a conversion.
        /// </summary>
        public string ProductID { get; set; }

        public int GetProductAttributeID()
        {
            return ProductAttributeID;
        }

        public string GetName()
        {
            return Name;
        }

        public string GetValue()
        {
            return Value;
        }



    }

}
