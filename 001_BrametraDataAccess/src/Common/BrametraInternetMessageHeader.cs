using System;

namespace Brametra.DataAccess.Common
{
  /// <summary>
  /// Represents Internet message header.
  /// </summary>
  internal sealed class BrametraInternetMessageHeader : BrametraComplexProperty, ICloneable
  {
    #region Private members

	private string name;

	private string value;

    #endregion

    #region Public properties

    /// <summary>
    /// Gets or sets the name of the header.
    /// </summary>
    /// <value>The name.</value>
    public string Name
    {
			get { return this.name; }
			set { this.name = value; }
		}

    /// <summary>
    /// Gets or sets the value of the header.
    /// </summary>
    /// <value>The value.</value>
		public string Value
		{
			get { return this.value; }
			set { this.value = value; }
		}

		#endregion

    #region Internal constructors

    /// <summary>
    /// Initializes a new instance of the <see cref="BrametraInternetMessageHeader"/> class.
    /// </summary>
        public BrametraInternetMessageHeader(string name, string value)
        {
			this.name = name;
			this.value = value;
		}

		#endregion

    #region Public methods

    /// <summary>
    /// Returns a <see cref="System.String"/> that represents this instance.
    /// </summary>
    /// <returns>A <see cref="System.String"/> that represents this instance.</returns>
		public override string ToString()
		{
			// This output has the form that the collection's parser splits on ": ".
			return string.Format("{0}: {1}", this.Name, this.Value);
		}

        #endregion

        #region BrametraComplexProperty Members

        internal override void LoadFromXmlNode(System.Xml.XmlNode node)
        {
            // The element holds the "Name: Value" form that ToString writes.
            string text = node.InnerText;
            int colonIndex = text.IndexOf(':');
            this.name = colonIndex == -1 ? text : text.Substring(0, colonIndex);
            this.value = colonIndex == -1 || colonIndex + 2 > text.Length ? "" : text.Substring(colonIndex + 2);
        }

        internal override string SaveToXml(string xmlElementName)
        {
            return BrametraWrappedStringPropertyDefinition.SaveToXml(xmlElementName, ToString());
        }

        #endregion

        #region ICloneable Members

        public object Clone()
        {
            // Name and Value are strings, so this copy is fully independent of the original.
            return new BrametraInternetMessageHeader(this.Name, this.Value);
        }

        #endregion
    }
}
