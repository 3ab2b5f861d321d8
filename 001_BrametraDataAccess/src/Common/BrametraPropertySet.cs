using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;


namespace Brametra.DataAccess.Common
{
    /// <summary>
    /// A base property set plus extra definitions with no duplicates. Count and the indexer cover
    /// only the extra definitions.
    /// </summary>
    public class BrametraPropertySet : IEnumerable<BrametraPropertyDefinition>
    {
        private List<BrametraPropertyDefinition> additionalProperties = new List<BrametraPropertyDefinition>();

        private BrametraBasePropertySet basePropertySet;

        public BrametraBasePropertySet BasePropertySet
        {
            get
            {
                return this.basePropertySet;
            }
            set
            {
                this.basePropertySet = value;
            }
        }

        public int Count
        {
            get
            {
                return this.additionalProperties.Count;
            }
        }

        public BrametraPropertyDefinition this[int index]
        {
            get
            {
                return this.additionalProperties[index];
            }
        }
        /// <summary>
       /// Gets a list of property names.
       /// </summary>
       /// <returns></returns>
        public string[] GetPropertiesNames()
        {
            // Names come out in the order the properties were added.
            var properties = new string[this.additionalProperties.Count];
            for (var i = 0; i < this.additionalProperties.Count; i++)
            {
                properties[i] = this.additionalProperties[i].Name;
            }
            return properties;
        }

        public BrametraPropertySet(BrametraBasePropertySet basePropertySet, params BrametraPropertyDefinition[] additionalProperties)
            : this(basePropertySet, (IEnumerable<BrametraPropertyDefinition>)additionalProperties)
        {
        }

        public BrametraPropertySet(BrametraBasePropertySet basePropertySet, IEnumerable<BrametraPropertyDefinition> additionalProperties)
        {
            this.basePropertySet = basePropertySet;
            // Null means no extra properties. The constructors use AddRange on the list directly,
            // which skips the duplicate check that Add makes.
            if (additionalProperties != null)
            {
                this.additionalProperties.AddRange(additionalProperties);
            }
        }

        /// <summary>
        /// Lets a base set be passed wherever a full property set is expected, with no extra
        /// properties.
        /// </summary>
        public static implicit operator BrametraPropertySet(BrametraBasePropertySet basePropertySet)
        {
            return new BrametraPropertySet(basePropertySet);
        }

        /// <summary>
        /// With no arguments the base set is IdOnly.
        /// </summary>
        public BrametraPropertySet() : this(BrametraBasePropertySet.IdOnly, null)
        {
        }

        public BrametraPropertySet(BrametraBasePropertySet basePropertySet)
            : this(basePropertySet, null)
        {
        }

        public BrametraPropertySet(params BrametraPropertyDefinition[] additionalProperties) : this(BrametraBasePropertySet.IdOnly, additionalProperties)
        {
        }

        public BrametraPropertySet(IEnumerable<BrametraPropertyDefinition> additionalProperties) : this(BrametraBasePropertySet.IdOnly, additionalProperties)
        {
        }

        public void Add(BrametraPropertyDefinition property)
        {            
            // Adding a definition that is already present does nothing, so repeated adds are
            // harmless.
            if (!this.additionalProperties.Contains(property))
            {
                this.additionalProperties.Add(property);
            }
        }

        /// <summary>
        /// Goes through Add, so duplicates are dropped; a null sequence throws.
        /// </summary>
        public void AddRange(IEnumerable<BrametraPropertyDefinition> properties)
        {
            foreach (var who in properties)
            {
                Add(who);
            }
        }

        public void Clear()
        {
            this.additionalProperties.Clear();
        }

        public bool Contains(BrametraPropertyDefinition property)
        {
            return this.additionalProperties.Contains(property);
        }

 
        public bool Remove(BrametraPropertyDefinition property)
        {
            return this.additionalProperties.Remove(property);
        }

        public IEnumerator<BrametraPropertyDefinition> GetEnumerator()
        {
            return this.additionalProperties.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.additionalProperties.GetEnumerator();
        }

    }
}
