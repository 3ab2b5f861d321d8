using System;
using System.Collections.Generic;


namespace Brametra.DataAccess.Common
{
    /// <summary>
    /// Holds property values keyed by their definition. The indexer getter throws
    /// KeyNotFoundException for a missing key, so call Contains first.
    /// </summary>
    public class BrametraPropertyBag
    {
	private Dictionary<BrametraPropertyDefinition, object> properties_ = new Dictionary<BrametraPropertyDefinition, object>();

        internal Dictionary<BrametraPropertyDefinition, object> Properties
        {
            get
            {
                return this.properties_;
            }
        }

        internal object this[BrametraPropertyDefinition propertyDefinition]
        {
            get
            {
                return this.properties_[propertyDefinition];
            }
            set
            {
                this.properties_[propertyDefinition] = value;
            }
        }

        internal BrametraPropertyBag()
        {
        }
        /// <summary>
        /// Returns one XML fragment per property. A property whose SaveToXml throws is skipped
        /// silently, so the list can be shorter than the bag.
        /// </summary>
        internal List<string> SaveToXmlList()
        {
            List<string> xml = new List<string>();

            
            foreach (var prop in this.Properties)
            {
                try
                {
                    xml.Add(prop.Key.SaveToXml(prop.Value));
                }
                catch (Exception)
                {

                }
            }
            return xml;
        }
        /// <summary>
        /// Returns the definition keys in dictionary enumeration order.
        /// </summary>
        internal List<BrametraPropertyDefinition> SavePropertyDefinitionsToList()
        {
            var xml = new List<BrametraPropertyDefinition>();

            string errors = "";
            foreach (var prop in this.Properties)
            {
                try
                {
                    xml.Add(prop.Key);
                }
                catch (Exception)
                {
                    errors += prop.Key.ToString() + "\n";
                }
            }
            return xml;
        }

        internal bool Contains(BrametraPropertyDefinition propertyDefinition)
        {
            return this.properties_.ContainsKey(propertyDefinition);
        }
    }
}
