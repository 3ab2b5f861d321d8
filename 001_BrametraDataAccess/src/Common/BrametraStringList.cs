using System;
using System.Collections.Generic;
using System.Xml;
using System.Text;
using System.Collections;
using System.Security;

namespace Brametra.DataAccess.Common
{
    /// <summary>
    /// Ordered list of strings. AddRange skips duplicates but Add and LoadFromXmlNode do not, so
    /// the list can still hold repeats.
    /// </summary>
    public sealed class BrametraStringList : BrametraComplexProperty, IEnumerable<string>, ICloneable
    {
	private List<string> items = new List<string>();

        public int Count
        {
            get
            {
                return this.items.Count;
            }
        }

        public string this[int index]
        {
            get
            {
                // Checked here so the error names the index with the library's own message.
                if (index < 0 || index >= Count)
                {
                    throw new ArgumentOutOfRangeException("index", "TODO: localize: IndexIsOutOfRange");
                }
                return this.items[index];
            }
            set
            {
                if (index < 0 || index >= Count)
                {
                    throw new ArgumentOutOfRangeException("index", "TODO: localize: IndexIsOutOfRange");
                }
                if (this.items[index] != value)
                {
                    this.items[index] = value;
                }
            }
        }

 
        public BrametraStringList()
        {
        }

        /// <summary>
        /// Duplicates in the input are dropped. For example, a, b, a gives a, b.
        /// </summary>
        public BrametraStringList(IEnumerable<string> strings)
        {
            AddRange(strings);
        }

        public void Add(string s)
        {
	        this.items.Add(s);
        }

        public void AddRange(IEnumerable<string> strings)
        {
	        foreach (var s in strings)
	        {
                // Without Duplicate ...
                if (!Contains(s))
                    this.items.Add(s);
	        }
        }

        public bool Contains(string s)
        {
            return this.items.Contains(s);
        }

        public bool Remove(string s)
        {
            bool b = this.items.Remove(s);
            return b;
        }

        public void RemoveAt(int index)
        {
            if (index < 0 || index >= Count)
            {
                throw new ArgumentOutOfRangeException("index", "TODO: localize: IndexIsOutOfRange");
            }
            this.items.RemoveAt(index);
        }

        public void Clear()
        {
            this.items.Clear();
        }

        /// <summary>
        /// Items joined by commas. For example, items a and b give "a,b".
        /// </summary>
        public override string ToString()
        {
            return String.Join(",", this.items.ToArray());
        }

        public IEnumerator<string> GetEnumerator()
        {
            return this.items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.items.GetEnumerator();
        }

        /// <summary>
        /// Compares the comma-joined text, so ["a,b"] equals ["a","b"]. Order matters.
        /// </summary>
        public override bool Equals(object obj)
        {
            BrametraStringList other = obj as BrametraStringList;
            return other != null && this.ToString().Equals(other.ToString());
        }

        /// <summary>
        /// Hash comes from the same joined text as Equals, so equal lists hash the same.
        /// </summary>
        public override int GetHashCode()
        {
            return this.ToString().GetHashCode();
        }

        /// <summary>
        /// Adds to the existing items rather than replacing them, and every child node becomes an
        /// item whatever its name.
        /// </summary>
        internal override void LoadFromXmlNode(XmlNode node)
        {
            foreach(XmlNode childNode in node.ChildNodes)
            {
                this.items.Add(childNode.InnerText);
            }
        }

        /// <summary>
        /// Each item is written as a String element with its text escaped for XML.
        /// </summary>
        internal override string SaveToXml(string xmlElementName)
        {
            StringBuilder xml = new StringBuilder();

            xml.Append("<" + xmlElementName + ">");
            foreach (var item in this.items)
            {
                xml.Append("<String>");
                xml.Append(SecurityElement.Escape(item));
                xml.Append("</String>");
            }
            xml.Append("</" + xmlElementName + ">");

            return xml.ToString();
        }

        #region IClonable

        /// <summary>
        /// The clone goes through AddRange, so any repeated items are dropped from the copy.
        /// </summary>
        public object Clone()
        {
            return new BrametraStringList(this);
        }

        #endregion
    }
}
