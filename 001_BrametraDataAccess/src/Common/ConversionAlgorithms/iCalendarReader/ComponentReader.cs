using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Brametra.DataAccess.Common.ConversionAlgorithms.iCalendarReader
{
    /// <summary>
    /// Reads one iCalendar component with nested child components. Children and properties are
    /// keyed by upper-cased name, so a later duplicate replaces an earlier one.
    /// </summary>
    internal class ComponentReader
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
        private Dictionary<string, ComponentReader> components_ = new Dictionary<string, ComponentReader>();
        private Dictionary<string, PropertyReader> properties_ = new Dictionary<string, PropertyReader>();

        internal Dictionary<string, ComponentReader> Components { get { return components_; } }
        internal Dictionary<string, PropertyReader> Properties { get { return properties_; } }

        internal void Clear() { components_.Clear(); properties_.Clear(); name_ = null; }

        internal void Read(string text)
        {
            Read(text, 0);
        }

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
                            name_ = word.ToString();
                            word.Clear();
                            state = State.sContent;
                        }
                        break;

                    case State.sContent:
                        // コンポーネントの値. 1文字ずつ処理する.
                        if (Char.IsLetterOrDigit(text[index]) || text[index] == '-' || text[index] == '_') { word.Append(text[index]); index++; }
                        else
                        {
                            if (text[index] == ':')
                            {
                                string collected = word.ToString();

                                if (collected.ToUpper() == "BEGIN")
                                {
                                    // 'BEGIN'成功. BEGIN:のコンポーネントReaderに処理移譲する.
                                    ComponentReader component = new ComponentReader();
                                    // The child restarts at the 'B' of BEGIN so it parses its own
                                    // header, and it returns past its END line.
                                    index = component.Read(text, index - collected.Length);
                                    // Keyed by name, so only the last child of each type is kept.
                                    // For example, only one VEVENT survives.
                                    components_[component.name_.ToUpper()] = component;
                                }
                                else if (collected.ToUpper() == "END")
                                {
                                    // 'END'成功. ENDの次の文字列をチェックする.
                                    state = State.sEndName;
                                    index++;
                                }
                                else
                                {
                                    // 'BEGIN'と'END'でなければ単なるプロパティ.
                                    index = ReadProperty(text, index - word.Length);
                                }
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
                            // This check is case-sensitive, unlike the BEGIN and END keywords.
                            if (word.ToString() == name_) { state = State.sCompleted; return index; }
                            else { throw new ArgumentException(String.Format("Cannot parse the text. 'END:{0}' expected but 'END:{1}' found.", name_, word.ToString())); }
                        }
                        break;
                }
            }

            if (state != State.sCompleted)
            {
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
            PropertyReader p = new PropertyReader();
            index = p.Read(text, index);
            // Multiple values of the same property collapse to the last one.
            properties_[p.Name.ToUpper()] = p;
            return index;
        }

        // CRLFを読む.
        private int ReadCRLF(string text, int index)
        {
            if (index < text.Length)
            {
                if (text[index] == '\r')
                {
                    if (index + 1 < text.Length)
                    {
                        if (text[index + 1] == '\n') { return index = index + 2; }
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
