using System;
using System.Xml;
using System.Text;

namespace Brametra.DataAccess.Common
{
    /// <summary>
    /// Message body in up to three forms (plain text, HTML, compressed RTF), each optional; null
    /// means that form is absent.
    /// </summary>
    public class BrametraMessageBody : BrametraComplexProperty, ICloneable
    {
        public string PlainText { get; set; }
        public string Html { get; set; }
        public byte[] RtfCompressed { get; set; }

        public int? InternetCodepage { get; set; }
        public int? NativeBody { get; set; }


        public BrametraMessageBody()
        {
        }

        public BrametraMessageBody(string plainText, string html, byte[] rtfCompressed)
        {
            PlainText = plainText;
            Html = html;
            RtfCompressed = rtfCompressed;
        }

        public BrametraMessageBody(string plainText, string html)
            : this(plainText, html, null)
        {
        }

        /// <summary>
        /// Unknown child element names throw, so any new element in stored XML must get a case
        /// here. Codepage values that are not integers fail in Int32.Parse.
        /// </summary>
        internal override void LoadFromXmlNode(XmlNode node)
        {
            foreach (XmlNode childNode in node.ChildNodes)
            {
                switch (childNode.Name)
                {
                    case "PlainText": PlainText = childNode.InnerText; break;
                    case "Html": Html = childNode.InnerText; break;
                    case "RtfCompressed": RtfCompressed = Convert.FromBase64String(childNode.InnerText); break;
                    case "InternetCodepage": InternetCodepage = Int32.Parse(childNode.InnerText); break;
                    case "NativeBody": NativeBody = Int32.Parse(childNode.InnerText); break;
                    default: 
                        throw new NotImplementedException();
                }
            }
        }

        /// <summary>
        /// Only non-null bodies are written, so a null form stays null after a save and load.
        /// InternetCodepage and NativeBody are written when set.
        /// </summary>
        internal override string SaveToXml(string xmlElementName)
        {
            StringBuilder xml = new StringBuilder();

            xml.Append("<" + xmlElementName + ">");

            if (PlainText != null)
                xml.Append(BrametraWrappedStringPropertyDefinition.SaveToXml("PlainText", PlainText));
            if (Html != null)
                xml.Append(BrametraWrappedStringPropertyDefinition.SaveToXml("Html", Html));
            if (RtfCompressed != null)
                xml.Append(BrametraWrappedStringPropertyDefinition.SaveToXml("RtfCompressed", Convert.ToBase64String(RtfCompressed)));
            if (InternetCodepage != null)
                xml.Append(BrametraWrappedStringPropertyDefinition.SaveToXml("InternetCodepage", InternetCodepage.Value.ToString()));
            if (NativeBody != null)
                xml.Append(BrametraWrappedStringPropertyDefinition.SaveToXml("NativeBody", NativeBody.Value.ToString()));

            xml.Append("</" + xmlElementName + ">");

            return xml.ToString();
        }

        internal string ConvertRtfCompressedToHtml()
        {
            StringBuilder html = new StringBuilder();
            html.Append("<html><body>");
            html.Append("TODO: RTF to HTML");
            html.Append("</body></html>");
            return html.ToString();
        }

        internal string ConvertRtfCompressedToPlainText()
        {
            // A body with no RTF gives null rather than an empty string.
            if (RtfCompressed == null)
                return null;

            return MarkupConverter.RtfToPlainTextConverter.Convert(RtfCompressed);   
        }

        #region IClonable

        /// <summary>
        /// The RTF array is copied so the clone does not share the caller's bytes; strings are
        /// immutable and can be shared. InternetCodepage and NativeBody are not carried over.
        /// </summary>
        public object Clone()
        {
            return new BrametraMessageBody(PlainText, Html, RtfCompressed != null ? (byte[])RtfCompressed.Clone() : null);
        }

        #endregion

        #region Compare

        public override bool Equals(object obj)
        {
            if (obj == null)
                return false;

            return this.Equals(obj as BrametraMessageBody);
        }

        /// <summary>
        /// Equality compares the three body forms only; InternetCodepage and NativeBody are
        /// ignored.
        /// </summary>
        public bool Equals(BrametraMessageBody p)
        {
            // If parameter is null return false:
            if (p == null)
            { return false; }

            // Return true if the fields match:
            return (this.PlainText == p.PlainText &&
                this.Html == p.Html &&
                BinaryUtils.AreEqual(this.RtfCompressed, p.RtfCompressed));
        }

        /// <summary>
        /// The hash is built from PlainText and Html, so two bodies that are Equals hash
        /// the same in a dictionary or set.
        /// </summary>
        public override int GetHashCode()
        {
            unchecked
            {
                int hash = 17;
                hash = hash * 31 + (PlainText != null ? PlainText.GetHashCode() : 0);
                hash = hash * 31 + (Html != null ? Html.GetHashCode() : 0);
                return hash;
            }
        }

        #endregion
    }
}
