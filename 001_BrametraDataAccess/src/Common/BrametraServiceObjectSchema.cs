using System.Collections;
using System.Collections.Generic;

namespace Brametra.DataAccess.Common
{
    /// <summary>
    /// Represents the base class for all item and folder schemas.
    /// </summary>
    public abstract class BrametraServiceObjectSchema : IEnumerable<BrametraPropertyDefinition>
    {
        /// <summary>
        /// Registered properties by name, and the same properties in registration order.
        /// </summary>
        private Dictionary<string, BrametraPropertyDefinition> properties_ = new Dictionary<string, BrametraPropertyDefinition>();
        private List<BrametraPropertyDefinition> visibleProperties_ = new List<BrametraPropertyDefinition>();

        /// <summary>
        /// Initializes a new instance and registers the properties of the schema.
        /// </summary>
        internal BrametraServiceObjectSchema()
        {
            this.RegisterProperties();
        }

        /// <summary>
        /// Registers the properties. Derived schemas call the base first.
        /// </summary>
        internal virtual void RegisterProperties()
        {
        }

        /// <summary>
        /// Registers a property. Names are unique within a schema: registering a second definition
        /// under the same name throws ArgumentException.
        /// </summary>
        /// <param name="property">The property.</param>
        internal void RegisterProperty(BrametraPropertyDefinition property)
        {
            this.properties_.Add(property.Name, property);
            this.visibleProperties_.Add(property);
        }

        /// <summary>
        /// Tries to get the property definition registered under an XML element name.
        /// </summary>
        /// <param name="xmlElementName">Name of the XML element.</param>
        /// <param name="definition">The property definition.</param>
        /// <returns>True if the property definition exists.</returns>
        public bool TryGetPropertyDefinition(string xmlElementName, out BrametraPropertyDefinition definition)
        {
            return this.properties_.TryGetValue(xmlElementName, out definition);
        }

        #region IEnumerable<BrametraPropertyDefinition> Members

        public IEnumerator<BrametraPropertyDefinition> GetEnumerator()
        {
            return this.visibleProperties_.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.visibleProperties_.GetEnumerator();
        }

        #endregion
    }
}
