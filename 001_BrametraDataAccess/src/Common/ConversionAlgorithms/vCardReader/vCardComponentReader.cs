using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Brametra.DataAccess.Common.ConversionAlgorithms.vCardReader
{
    /// <summary>
    /// Reads one BEGIN:...END: block of vCard text into a flat list of properties. Nested BEGIN
    /// lines are not turned into child components, so Components stays empty here.
    /// </summary>
    internal class vCardComponentReader
    {
        private enum State
        {
            sBegin,
            sName,
            sContent,
            sEndName,
            sCompleted
        };

        private string name_;
        private List<vCardComponentReader> components_ = new List<vCardComponentReader>();
        private List<vCardPropertyReader> properties_ = new List<vCardPropertyReader>();

        internal List<vCardComponentReader> Components { get { return components_; } }
        internal List<vCardPropertyReader> Properties { get { return properties_; } }

        internal void Clear() { components_.Clear(); properties_.Clear(); name_ = null; }

        internal void Read(string text)
        {
            Read(text, 0);
        }

        /// <summary>
        /// Returns the index just past the closing END line. The END name must match the BEGIN name
        /// exactly, including case, or an ArgumentException is thrown.
        /// </summary>
        private int Read(string text, int index)
        {
            State state = State.sBegin;
            StringBuilder word = new StringBuilder();
            while (index < text.Length)
            {
                switch (state)
                {
                    case State.sBegin:
                        // 先頭の 'BEGIN' の部分(大文字小文字は問わない).
                        if (Char.IsLetter(text[index])) { word.Append(text[index]); }
                        else if (text[index] == ':' && word.ToString().ToUpper() == "BEGIN") { word.Clear(); state = State.sName; }
                        else { throw new ArgumentException(String.Format("Cannot parse the text. 'BEGIN:' expected but '{0}' found.", word.ToString() + text[index].ToString())); }
                        // This advances in every branch, including the one that just switched to
                        // sName, so the ':' after BEGIN is consumed here.
                        index++;
                        break;

                    case State.sName:
                        // BEGIN:の後のコンポーネント名.
                        if (Char.IsLetter(text[index]))
                        {
                            word.Append(text[index]);
                            index++;
                        }
                        else
                        {
                            // Name checker.
                            index = ReadCRLF(text, index);
                            // The name is stored as written, with no case folding. Line 102
                            // compares against it case-sensitively.
                            name_ = word.ToString();
                            word.Clear();
                            state = State.sContent;
                        }
                        break;

                    case State.sContent:
                        // コンポーネントの値. 1文字ずつ処理する.
                        // CRLFに改行が来たときはCRLFを消費する.
                        if (Char.IsLetterOrDigit(text[index]) || text[index] == '-') { word.Append(text[index]); index++; }
                        else
                        {
                            // A bare line break between properties is consumed and the word is
                            // dropped. Any other character that is not handled below is skipped.
                            if (text[index] == '\r' || text[index] == '\n') { index = ReadCRLF(text, index); }
                            else if (text[index] == '.') { index++; }
                            else if (text[index] == ':')
                            {
                                // ':'検出. 今までの単語がENDならコンポーネント終了Handler, それ以外ならプロパティReader.
                                if (word.ToString().ToUpper() == "END") { state = State.sEndName; index++; }
                                else { index = ReadProperty(text, index - word.Length); }
                            }
                            else if (text[index] == ';') { index = ReadProperty(text, index - word.Length); }
                            else { index++; }

                            // 単語をクリア.
                            word.Clear();
                        }
                        break;

                    case State.sEndName:
                        // END:の後のコンポーネント名.
                        if (Char.IsLetter(text[index]))
                        {
                            word.Append(text[index]);
                            index++;
                        }
                        else
                        {
                            // Name checker.
                            index = ReadCRLF(text, index);
                            if (word.ToString() == name_) { state = State.sCompleted; return index; }
                            else { throw new ArgumentException(String.Format("Cannot parse the text. 'END:{0}' expected but 'END:{1}' found.", name_, word.ToString())); }
                        }
                        break;
                }
            }

            if (state != State.sCompleted)
            {
                // Text that ends right after the END name with no final line break is still
                // accepted, as long as the name matches.
                if (state != State.sEndName || word.ToString() != name_)
                {
                    throw new ArgumentException(String.Format("Cannot parse the text. Unexpected end of the text. Component: {0}, state: {1}, word: {2}", name_, state, word.ToString()));
                }
            }
            return index;
        }

        // プロパティを読む.
        private int ReadProperty(string text, int index)
        {
            // The property reader restarts at the beginning of the word, so it sees the whole
            // property name. For "TEL;TYPE=..." with ';' at index 10, it starts at 10 - 3 = 7.
            vCardPropertyReader property = new vCardPropertyReader();
            index = property.Read(text, index);
            properties_.Add(property);
            return index;
        }

        // CRLFを読む.
        private int ReadCRLF(string text, int index)
        {
            // A CR must be followed by LF, while a lone LF is also accepted. Anything else,
            // including end of text, throws.
            if (index < text.Length)
            {
                if (text[index] == '\r')
                {
                    if (index + 1 < text.Length)
                    {
                        if (text[index + 1] == '\n') return index = index + 2;
                        else { throw new ArgumentException(String.Format("Cannot parse the text. 'CRLF' expected but '{0}' found.", text[index + 1])); }
                    }
                    else { throw new ArgumentException("Cannot parse the text. 'CRLF' expected but the end of text found."); }
                }
                else if (text[index] == '\n') { return index = index + 1; }
                else { throw new ArgumentException(String.Format("Cannot parse the text. 'CRLF' expected but '{0}' found.", text[index])); }
            }
            else { throw new ArgumentException("Cannot parse the text. 'CRLF' expected but the end of text found."); }
        }
    }
}
