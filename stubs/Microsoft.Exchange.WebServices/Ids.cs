// Stand-in for the ids of the EWS Managed API (ServiceId, FolderId, ItemId, Mailbox).
using System;

namespace Microsoft.Exchange.WebServices.Data
{
    /// <summary>
    /// Base of server ids. Two ids are equal when their unique ids are equal.
    /// </summary>
    public abstract class ServiceId
    {
        public string UniqueId { get; internal set; }

        public string ChangeKey { get; internal set; }

        internal ServiceId()
        {
        }

        /// <summary>
        /// In this stub a null or empty unique id is stored as given. The EWS Managed API throws
        /// for it.
        /// </summary>
        internal ServiceId(string uniqueId)
        {
            UniqueId = uniqueId;
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            ServiceId other = obj as ServiceId;
            if (other == null || other.GetType() != GetType())
            {
                return false;
            }

            return UniqueId != null && UniqueId == other.UniqueId;
        }

        public override int GetHashCode()
        {
            return UniqueId == null ? base.GetHashCode() : UniqueId.GetHashCode();
        }

        public override string ToString()
        {
            return UniqueId ?? "";
        }
    }

    public sealed class Mailbox
    {
        public string Address { get; set; }

        public string RoutingType { get; set; }

        public Mailbox()
        {
        }

        public Mailbox(string smtpAddress)
        {
            Address = smtpAddress;
        }

        public Mailbox(string address, string routingType)
        {
            Address = address;
            RoutingType = routingType;
        }

        public override string ToString()
        {
            return Address ?? "";
        }
    }

    public sealed class FolderId : ServiceId
    {
        public WellKnownFolderName? FolderName { get; private set; }

        public Mailbox Mailbox { get; private set; }

        public FolderId(string uniqueId) : base(uniqueId)
        {
        }

        public FolderId(WellKnownFolderName folderName)
        {
            FolderName = folderName;
        }

        public FolderId(WellKnownFolderName folderName, Mailbox mailbox)
        {
            FolderName = folderName;
            Mailbox = mailbox;
        }

        public static implicit operator FolderId(WellKnownFolderName folderName)
        {
            return new FolderId(folderName);
        }

        public static implicit operator FolderId(string uniqueId)
        {
            return new FolderId(uniqueId);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            FolderId other = obj as FolderId;
            if (other == null)
            {
                return false;
            }

            if (FolderName.HasValue)
            {
                string mailbox = Mailbox == null ? null : (Mailbox.Address ?? "").ToLowerInvariant();
                string otherMailbox = other.Mailbox == null ? null : (other.Mailbox.Address ?? "").ToLowerInvariant();
                return other.FolderName == FolderName && mailbox == otherMailbox;
            }

            return !other.FolderName.HasValue && base.Equals(other);
        }

        public override int GetHashCode()
        {
            if (FolderName.HasValue)
            {
                return FolderName.Value.GetHashCode() ^ (Mailbox == null ? 0 : (Mailbox.Address ?? "").ToLowerInvariant().GetHashCode());
            }

            return base.GetHashCode();
        }

        public override string ToString()
        {
            if (FolderName.HasValue)
            {
                return Mailbox == null ? FolderName.Value.ToString() : string.Format("{0} ({1})", FolderName.Value, Mailbox.Address);
            }

            return base.ToString();
        }
    }

    public sealed class ItemId : ServiceId
    {
        public ItemId(string uniqueId) : base(uniqueId)
        {
        }
    }
}
