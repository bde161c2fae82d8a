/*
 * A model of one metadata field definition, with each property tagged by MappingPropertyName with
 * one or more source names. For example, Label lists both "MetaDataFieldName" and "Description",
 * and MetaDataTypeId lists "MetaDataTypeId" and "MDDataTypeID". The constructor sets FieldValues
 * to an empty list before any caller touches it. The Get and Is helper methods return the matching
 * properties unchanged. GetFieldType is the exception: it casts the stored int to
 * MetaDataFieldType. Communication and FieldValues carry no mapping attribute.
 */
using System.Collections.Generic;
using Rocket.Prinefen.API.Models.Annotations;

namespace Rocket.Prinefen.API.Models.Admin
{
    public class MetaDataField
    {
        public MetaDataField()
        {
            // Starting with an empty list lets GetFieldValues return an empty list for a field
            // with no choices, unless a caller later assigns null.
            FieldValues = new List<MetaDataFieldValue>();
        }

        #region Field Maping Properties

        [MappingPropertyName("ValidationExpression")]
        public string ValidationExpression { get; set; }

        [MappingPropertyName("ErrorMessage")]
        public string ErrorMessage { get; set; }

        [MappingPropertyName("MetaDataFieldId")]
        public int MetaDataFieldID { get; set; }

        /// <summary>
        /// Label takes whichever of its two source names applies. The property called Description
        /// is mapped from "Comment", not from "Description", so the two are easy to mix up when
        /// editing mappings.
        /// </summary>
        [MappingPropertyName("MetaDataFieldName", "Description")]
        public string Label { get; set; }

        [MappingPropertyName("Comment")]
        public string Description { get; set; }

        [MappingPropertyName("MetaDataTypeName")]
        public string MetaDataType { get; set; }

        /// <summary>
        /// This is kept as a raw int rather than the enum. GetFieldType turns it into
        /// MetaDataFieldType, so 2 reads as SingleSelect.
        /// </summary>
        [MappingPropertyName("MetaDataFieldTypeId")]
        public int FieldType { get; set; }

        public Communications Communication { get; set; }

        [MappingPropertyName("IsMendatory")]
        public bool Mandatory { get; set; }

        [MappingPropertyName("IsInternal")]
        public bool Internal { get; set; }

        [MappingPropertyName("VirtualNetworkID")]
        public int CommunityID { get; set; }

        public List<MetaDataFieldValue> FieldValues { get; set; }

        [MappingPropertyName("MetaDataMaxLength")]
        public int MaxLength { get; set; }

        [MappingPropertyName("DefaultValue")]
        public string DefaultValue { get; set; }

        /// <summary>
        /// EntryValue holds an entered value as a string, whatever the field's type, and accepts
        /// either listed source name.
        /// </summary>
        [MappingPropertyName("MetaDataFieldValue", "MetaDataValue")]
        public string EntryValue { get; set; }

        [MappingPropertyName("MetaDataTypeId", "MDDataTypeID")]
        public int MetaDataTypeId { get; set; }

        [MappingPropertyName("CommunityUniqueRowID")]
        public string CommunityUniqueID { get; set; }

        #endregion
        #region Helper Methods
        public string GetLabel()
        {
            return Label;
        }
        public string GetDescription()
        {
            return Description;
        }
        public string GetMetaDataType()
        {
            return MetaDataType;
        }
        public MetaDataFieldType GetFieldType()
        {
            // An enum cast does not check range: a stored 7 yields an unnamed MetaDataFieldType
            // value rather than an error, and an unset 0 yields Null.
            return (MetaDataFieldType)FieldType;
        }
        public bool IsMandatory()
        {
            return Mandatory;
        }
        public bool IsInternal()
        {
            return Internal;
        }
        public List<MetaDataFieldValue> GetFieldValues()
        {
            return FieldValues;
        }
        public int GetMaxLength()
        {
            return MaxLength;
        }
        public string GetDefaultValue()
        {
            return DefaultValue;
        }
        public string GetEntryValue()
        {
            return EntryValue;
        }
        #endregion
        [MappingPropertyName("IsCommentsVisible")]
        public bool IsDescriptionVisible { get; set; }

        [MappingPropertyName("OriginatorToOriginator")]
        public byte OriginatorToOriginator { get; set; }

        [MappingPropertyName("OriginatorToResponder")]
        public byte OriginatorToResponder { get; set; }

        [MappingPropertyName("ResponderToOriginator")]
        public byte ResponderToOriginator { get; set; }

        [MappingPropertyName("ResponderToResponder")]
        public byte ResponderToResponder { get; set; }

        [MappingPropertyName("VirtualNetworkName")]
        public string CommunityName { get; set; }
    }
}
