/*
 * One selectable value of a metadata field, tied to its field by MetaDataFieldID. Only Value
 * carries a mapping name.
 */
using Rocket.Prinefen.API.Models.Annotations;

namespace Rocket.Prinefen.API.Models.Admin
{
    public class MetaDataFieldValue
    {
        public int MetaDataFieldID { get; set; }

        public int FieldValueID { get; set; }

        [MappingPropertyName("MetadataFieldValue")]
        public string Value { get; set; }

        public bool IsDefault { get; set; }
    }
}
