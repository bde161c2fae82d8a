/*
 * Attribute that carries one or two name strings for a property. Both names start as empty
 * strings, so the one-argument constructor leaves PropertyName2 empty rather than null.
 */
using System;

namespace Rocket.Prinefen.API.Models.Annotations
{
    public class MappingPropertyNameAttribute : Attribute
    {
        private string propertyName1 = string.Empty;
        private string propertyName2 = string.Empty;

        public MappingPropertyNameAttribute(string name)
        {
            this.propertyName1 = name;
        }

        public MappingPropertyNameAttribute(string propertyName1, string propertyName2)
        {
            this.propertyName1 = propertyName1;
            this.propertyName2 = propertyName2;
        }

        /// <summary>
        /// Both names can be set after construction, and a null passed to either constructor is
        /// stored as given.
        /// </summary>
        public string PropertyName1 { get => propertyName1; set => propertyName1 = value; }
        public string PropertyName2 { get => propertyName2; set => propertyName2 = value; }

    }
}
