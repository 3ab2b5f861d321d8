using System;
using System.Linq;
using System.Text;
using System.Xml;

namespace Brametra.DataAccess.Common
{
  /// <summary>
  /// Represents a collection of Internet message headers.
  /// </summary>
  internal sealed class BrametraInternetMessageHeaderCollection : BrametraComplexPropertyCollection<BrametraInternetMessageHeader>, ICloneable
    {
    #region Internal methods

    /// <summary>
    /// Adds a new Internet message header to the collection.
    /// </summary>
    /// <param name="internetMessageHeader">The Internet message header.</param>
    public void Add(BrametraInternetMessageHeader internetMessageHeader)
		{
			this.InternalAdd(internetMessageHeader);
		}

		#endregion
    #region Public methods
    public BrametraInternetMessageHeaderCollection()
        {
        }

        // Summary:
        //     Returns the first BrametraInternetMessageHeader whose Name property is equal to the specified
        //     name.
        //
        // Parameters:
        //   name:
        //     Name of the header to find.
        //
        // Returns:
        //     The specified header if it is found in the collection, null otherwise.
        public BrametraInternetMessageHeader Find(string name)
    {
			foreach (BrametraInternetMessageHeader header in this)
			{
				// The name match is case-insensitive and ordinal, and the first match in insertion
				// order wins when names repeat.
				if (string.Compare(name, header.Name, StringComparison.OrdinalIgnoreCase) == 0)
				{
					return header;
				}
			}

			return null;
		}

        #endregion

        #region BrametraComplexProperty Members
        internal override void LoadFromXmlNode(XmlNode node)
        {
            // The whole header block arrives as a single text node and is split into pairs by
            // LoadFromString.
            string value = node.InnerText;

            // Collections are "self-serializing"
            LoadFromString(value);
        }

        public void LoadFromString(string fullHeader)
        {
            // EWS returns crlf pairs but we need to strip them
            string[] headerLines = fullHeader.Split(new string[] { "\r\n" }, StringSplitOptions.None);

            // Parsing stops at the first empty line, which ends the header block; anything after
            // it is ignored.
            bool firstLine = true;
            string name = "";
            StringBuilder sb = new StringBuilder(); //Keep a string builder around to reduce memory usage/fragmentation

            int lineIndex = 0;

            while (lineIndex < headerLines.Length)
            {
                string curLine = headerLines[lineIndex];

                //Defend against 0 length lines
                if (string.IsNullOrEmpty(curLine))
                {
                    break;
                }

                // Here firstLine means a new name/value pair is expected, not the literal first
                // line of the block.
                if (firstLine == true)
                {
                    //Parse name: value
                    int colonIndex = curLine.IndexOf(':');

                    // A line with no colon while a pair is expected is skipped, and the current
                    // name and value are kept.
                    if (colonIndex != -1)
                    {
                        //Set name
                        name = curLine.Substring(0, colonIndex);

                        sb.Clear();

                        //Check if there's a value
                        if (colonIndex + 2 < curLine.Length)
                        {
                            //Set value, skipping the initial :<space> characters
                            sb.Append(curLine.Substring(colonIndex + 2));
                        }

                        firstLine = false;
                    }

                    //Go to next line
                    lineIndex++;

                    //Add the name only, then start inspecting the next line to see if it's a multi-line thing
                    continue;
                }

                //Check whether line is multi-line or new name/value pair
                char c = curLine[0];
                // A line starting with a space or tab continues the previous value and is appended
                // as it is, leading whitespace and all.
                if (c == ' ' || c == '\t')
                {
                    sb.Append(curLine);
                    //Go to next line
                    lineIndex++;
                }
                else
                {
                    // The current line is not consumed here. The loop goes round again with
                    // firstLine set, so the same line is parsed as the next name.
                    Add(new BrametraInternetMessageHeader(name, sb.ToString()));

                    firstLine = true;

                }
            }

            // The final pair is always added, even when the input is empty. In that case a header
            // with an empty name and an empty value is added.
            Add(new BrametraInternetMessageHeader(name, sb.ToString()));
        }

        internal override string SaveToXml(string xmlElementName)
        {
            StringBuilder sb = new StringBuilder();

            // Collections are "self-serializing"
            foreach (BrametraComplexProperty prop in this.Items)
            {
                // Each header is written as "Name: Value" on its own line, the same shape that
                // LoadFromString reads back.
                sb.AppendLine(prop.ToString());
            }

            return BrametraWrappedStringPropertyDefinition.SaveToXml(xmlElementName, sb.ToString());
        }

        #endregion

        #region ICloneable Members

        public object Clone()
        {
            // Every header is cloned as well, so the copy shares no header objects with this
            // collection.
            BrametraInternetMessageHeaderCollection clone = new BrametraInternetMessageHeaderCollection();

            foreach (BrametraInternetMessageHeader hdr in this.Items)
            {
                clone.InternalAdd((BrametraInternetMessageHeader)hdr.Clone());
            }

            return clone;
        }
        #endregion
    }
}
