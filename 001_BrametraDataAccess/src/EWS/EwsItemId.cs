using Brametra.DataAccess.Common;

namespace Brametra.DataAccess.EWS
{
    /// <summary>
    /// Keeps only the unique id string; the change key is not kept, so ItemID builds an id without
    /// one.
    /// </summary>
    internal class EwsItemId : BrametraItemId
    {
        private string uniqueId_;

        internal Microsoft.Exchange.WebServices.Data.ItemId ItemID
        {
            get
            {
                if (uniqueId_ == null)
                {
                    return null;
                }

                // Builds a new EWS id on every read.
                return new Microsoft.Exchange.WebServices.Data.ItemId(uniqueId_);
            }
        }

        internal EwsItemId(Microsoft.Exchange.WebServices.Data.ItemId itemId)
        {
            this.uniqueId_ = (itemId != null) ? itemId.UniqueId : null;

        }

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            EwsItemId id = obj as EwsItemId;
            if ((object)id == null)
            {
                return false;
            }

            // Two ids with null unique ids compare equal.
            return this.uniqueId_ == id.uniqueId_;
        }

        public static bool operator ==(EwsItemId a, EwsItemId b)
        {
            if (System.Object.ReferenceEquals(a, b))
            {
                return true;
            }

            // The casts to object avoid calling this operator again.
            if ((object)a == null || (object)b == null)
            {
                return false;
            }

            return a.uniqueId_ == b.uniqueId_;
        }

        public static bool operator !=(EwsItemId a, EwsItemId b)
        {
            return !(a == b);
        }

        public override int GetHashCode()
        {
            // A null unique id hashes to zero, matching Equals, which treats two null ids as
            // equal.
            return this.uniqueId_ == null ? 0 : this.uniqueId_.GetHashCode();
        }

        public override string ToString()
        {
            return this.uniqueId_;
        }
    }
}
