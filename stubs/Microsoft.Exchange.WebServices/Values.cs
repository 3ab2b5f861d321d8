// Stand-in for the complex property values of the EWS Managed API (addresses, bodies, lists, attachments).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.Exchange.WebServices.Data
{
    public class EmailAddress
    {
        public string Name { get; set; }

        public string Address { get; set; }

        public string RoutingType { get; set; }

        public EmailAddress()
        {
        }

        public EmailAddress(string smtpAddress)
        {
            Address = smtpAddress;
        }

        public EmailAddress(string name, string smtpAddress)
        {
            Name = name;
            Address = smtpAddress;
        }

        public EmailAddress(string name, string address, string routingType)
        {
            Name = name;
            Address = address;
            RoutingType = routingType;
        }

        public static implicit operator EmailAddress(string smtpAddress)
        {
            return new EmailAddress(smtpAddress);
        }

        /// <summary>
        /// Unlike the EWS Managed API, this ignores RoutingType, and with no Address it gives Name
        /// rather than an empty string. With both set, both give "Name &lt;Address&gt;".
        /// </summary>
        public override string ToString()
        {
            if (string.IsNullOrEmpty(Address))
            {
                return Name ?? "";
            }

            return string.IsNullOrEmpty(Name) ? Address : string.Format("{0} <{1}>", Name, Address);
        }
    }

    public sealed class EmailAddressCollection : IEnumerable<EmailAddress>
    {
        private readonly List<EmailAddress> items_ = new List<EmailAddress>();

        public int Count { get { return items_.Count; } }

        public EmailAddress this[int index] { get { return items_[index]; } }

        public void Add(EmailAddress emailAddress)
        {
            items_.Add(emailAddress);
        }

        public EmailAddress Add(string smtpAddress)
        {
            EmailAddress emailAddress = new EmailAddress(smtpAddress);
            items_.Add(emailAddress);
            return emailAddress;
        }

        public EmailAddress Add(string name, string smtpAddress)
        {
            EmailAddress emailAddress = new EmailAddress(name, smtpAddress);
            items_.Add(emailAddress);
            return emailAddress;
        }

        public void AddRange(IEnumerable<EmailAddress> emailAddresses)
        {
            items_.AddRange(emailAddresses);
        }

        public void Clear()
        {
            items_.Clear();
        }

        public IEnumerator<EmailAddress> GetEnumerator()
        {
            return items_.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public sealed class MessageBody
    {
        public BodyType BodyType { get; set; }

        public string Text { get; set; }

        public MessageBody()
        {
        }

        public MessageBody(string text)
        {
            BodyType = BodyType.HTML;
            Text = text;
        }

        public MessageBody(BodyType bodyType, string text)
        {
            BodyType = bodyType;
            Text = text;
        }

        public static implicit operator MessageBody(string textBody)
        {
            return new MessageBody(BodyType.HTML, textBody);
        }

        public static implicit operator string(MessageBody messageBody)
        {
            return messageBody == null ? null : messageBody.Text;
        }

        public override string ToString()
        {
            return Text ?? "";
        }
    }

    public sealed class StringList : IEnumerable<string>
    {
        private readonly List<string> items_ = new List<string>();

        public StringList()
        {
        }

        public StringList(IEnumerable<string> strings)
        {
            items_.AddRange(strings);
        }

        public int Count { get { return items_.Count; } }

        public string this[int index] { get { return items_[index]; } }

        public void Add(string s)
        {
            items_.Add(s);
        }

        public void AddRange(IEnumerable<string> strings)
        {
            items_.AddRange(strings);
        }

        public void Clear()
        {
            items_.Clear();
        }

        public IEnumerator<string> GetEnumerator()
        {
            return items_.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public override string ToString()
        {
            return string.Join(",", items_);
        }
    }

    public sealed class OccurrenceInfo
    {
        public ItemId ItemId { get; internal set; }

        public DateTime Start { get; internal set; }

        public DateTime End { get; internal set; }

        public DateTime OriginalStart { get; internal set; }

        internal OccurrenceInfo(ItemId itemId, DateTime start, DateTime end, DateTime originalStart)
        {
            ItemId = itemId;
            Start = start;
            End = end;
            OriginalStart = originalStart;
        }
    }

    public sealed class OccurrenceInfoCollection : IEnumerable<OccurrenceInfo>
    {
        private readonly List<OccurrenceInfo> items_ = new List<OccurrenceInfo>();

        internal OccurrenceInfoCollection(IEnumerable<OccurrenceInfo> items)
        {
            items_.AddRange(items);
        }

        public int Count { get { return items_.Count; } }

        public OccurrenceInfo this[int index] { get { return items_[index]; } }

        public IEnumerator<OccurrenceInfo> GetEnumerator()
        {
            return items_.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public sealed class DeletedOccurrenceInfo
    {
        public DateTime OriginalStart { get; internal set; }

        internal DeletedOccurrenceInfo(DateTime originalStart)
        {
            OriginalStart = originalStart;
        }
    }

    public sealed class DeletedOccurrenceInfoCollection : IEnumerable<DeletedOccurrenceInfo>
    {
        private readonly List<DeletedOccurrenceInfo> items_ = new List<DeletedOccurrenceInfo>();

        internal DeletedOccurrenceInfoCollection(IEnumerable<DeletedOccurrenceInfo> items)
        {
            items_.AddRange(items);
        }

        public int Count { get { return items_.Count; } }

        public DeletedOccurrenceInfo this[int index] { get { return items_[index]; } }

        public IEnumerator<DeletedOccurrenceInfo> GetEnumerator()
        {
            return items_.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public sealed class ExtendedProperty
    {
        public ExtendedPropertyDefinition PropertyDefinition { get; private set; }

        public object Value { get; internal set; }

        internal ExtendedProperty(ExtendedPropertyDefinition propertyDefinition, object value)
        {
            PropertyDefinition = propertyDefinition;
            Value = value;
        }
    }

    public sealed class ExtendedPropertyCollection : IEnumerable<ExtendedProperty>
    {
        private readonly List<ExtendedProperty> items_ = new List<ExtendedProperty>();

        public int Count { get { return items_.Count; } }

        public ExtendedProperty this[int index] { get { return items_[index]; } }

        internal void SetExtendedProperty(ExtendedPropertyDefinition propertyDefinition, object value)
        {
            ExtendedProperty existing = items_.FirstOrDefault(p => p.PropertyDefinition.Equals(propertyDefinition));
            if (existing != null)
            {
                existing.Value = value;
            }
            else
            {
                items_.Add(new ExtendedProperty(propertyDefinition, value));
            }
        }

        internal bool RemoveExtendedProperty(ExtendedPropertyDefinition propertyDefinition)
        {
            return items_.RemoveAll(p => p.PropertyDefinition.Equals(propertyDefinition)) > 0;
        }

        internal bool TryGetValue(ExtendedPropertyDefinition propertyDefinition, out object value)
        {
            ExtendedProperty existing = items_.FirstOrDefault(p => p.PropertyDefinition.Equals(propertyDefinition));
            value = existing == null ? null : existing.Value;
            return existing != null;
        }

        public IEnumerator<ExtendedProperty> GetEnumerator()
        {
            return items_.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public abstract class Attachment
    {
        public string Id { get; internal set; }

        public string Name { get; set; }

        public string ContentType { get; set; }

        public string ContentId { get; set; }

        public string ContentLocation { get; set; }

        public bool IsInline { get; set; }

        public int Size { get; internal set; }

        public DateTime LastModifiedTime { get; internal set; }

        internal Item Owner { get; set; }

        internal Attachment()
        {
        }
    }

    public sealed class FileAttachment : Attachment
    {
        public byte[] Content { get; internal set; }

        public string FileName { get; internal set; }

        public bool IsContactPhoto { get; set; }

        internal FileAttachment()
        {
        }
    }

    public class ItemAttachment : Attachment
    {
        public Item Item { get; internal set; }

        internal ItemAttachment()
        {
        }
    }

    public sealed class ItemAttachment<TItem> : ItemAttachment where TItem : Item
    {
        public new TItem Item
        {
            get { return (TItem)base.Item; }
        }

        internal ItemAttachment(TItem item)
        {
            base.Item = item;
        }
    }

    public sealed class AttachmentCollection : IEnumerable<Attachment>
    {
        private readonly List<Attachment> items_ = new List<Attachment>();

        internal Item Owner { get; set; }

        internal AttachmentCollection()
        {
        }

        public int Count { get { return items_.Count; } }

        public Attachment this[int index] { get { return items_[index]; } }

        public FileAttachment AddFileAttachment(string name, byte[] content)
        {
            FileAttachment attachment = new FileAttachment();
            attachment.Name = name;
            attachment.FileName = name;
            attachment.Content = content;
            attachment.Size = content == null ? 0 : content.Length;
            attachment.Owner = Owner;
            items_.Add(attachment);
            return attachment;
        }

        /// <summary>
        /// The whole file is read now, so a missing file throws here, and FileName holds only the
        /// bare name. The EWS Managed API keeps the path and reads the file when the item is saved.
        /// </summary>
        public FileAttachment AddFileAttachment(string fileName)
        {
            return AddFileAttachment(System.IO.Path.GetFileName(fileName), System.IO.File.ReadAllBytes(fileName));
        }

        public ItemAttachment<TItem> AddItemAttachment<TItem>() where TItem : Item
        {
            ExchangeService service = Owner == null ? null : Owner.Service;
            TItem item = (TItem)Activator.CreateInstance(typeof(TItem), new object[] { service });
            ItemAttachment<TItem> attachment = new ItemAttachment<TItem>(item);
            attachment.Owner = Owner;
            items_.Add(attachment);
            return attachment;
        }

        internal void InternalAdd(Attachment attachment)
        {
            attachment.Owner = Owner;
            items_.Add(attachment);
        }

        public bool Remove(Attachment attachment)
        {
            return items_.Remove(attachment);
        }

        public void Clear()
        {
            items_.Clear();
        }

        public IEnumerator<Attachment> GetEnumerator()
        {
            return items_.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
