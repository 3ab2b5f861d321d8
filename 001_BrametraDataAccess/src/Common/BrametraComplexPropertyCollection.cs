using System.Collections;
using System.Collections.Generic;

namespace Brametra.DataAccess.Common
{
    /// <summary>
    /// Represents a collection of properties that can be sent to and retrieved from a data service.
    /// Derived collections load and save themselves.
    /// </summary>
    /// <typeparam name="TComplexProperty">The complex property type.</typeparam>
    public abstract class BrametraComplexPropertyCollection<TComplexProperty> : BrametraComplexProperty, IEnumerable<TComplexProperty>
        where TComplexProperty : BrametraComplexProperty
    {
        private List<TComplexProperty> items_ = new List<TComplexProperty>();

        /// <summary>
        /// Initializes a new instance.
        /// </summary>
        internal BrametraComplexPropertyCollection()
        {
        }

        /// <summary>
        /// Gets the items of the collection, in the order they were added.
        /// </summary>
        internal List<TComplexProperty> Items
        {
            get { return this.items_; }
        }

        /// <summary>
        /// Gets the total number of properties in the collection.
        /// </summary>
        public int Count
        {
            get { return this.items_.Count; }
        }

        /// <summary>
        /// Gets the property at the specified index.
        /// </summary>
        /// <param name="index">The zero-based index of the property to get.</param>
        public TComplexProperty this[int index]
        {
            get { return this.items_[index]; }
        }

        /// <summary>
        /// Adds a property to the collection; null and repeated entries are added like any other.
        /// </summary>
        /// <param name="complexProperty">The complex property.</param>
        internal void InternalAdd(TComplexProperty complexProperty)
        {
            this.items_.Add(complexProperty);
        }

        /// <summary>
        /// Clears the collection.
        /// </summary>
        internal void InternalClear()
        {
            this.items_.Clear();
        }

        /// <summary>
        /// Removes the property at the specified index.
        /// </summary>
        /// <param name="index">The index.</param>
        internal void InternalRemoveAt(int index)
        {
            this.items_.RemoveAt(index);
        }

        /// <summary>
        /// Removes the first occurrence of the property.
        /// </summary>
        /// <param name="complexProperty">The complex property.</param>
        /// <returns>True if the property was removed.</returns>
        internal bool InternalRemove(TComplexProperty complexProperty)
        {
            return this.items_.Remove(complexProperty);
        }

        #region IEnumerable<TComplexProperty> Members

        public IEnumerator<TComplexProperty> GetEnumerator()
        {
            return this.items_.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.items_.GetEnumerator();
        }

        #endregion
    }
}
