using System;
using System.Linq;
using System.Text;

namespace Brametra.DataAccess.Common.ConversionAlgorithms.iCalendarReader
{
    /// <summary>
    /// Reads parameters in a text separated by semi-colons (';') with char by char.
    /// After calling Read() method, a Property object begins for example. So begin symbol such as a colon (':') must be passed at the last.
    /// </summary>
    internal class ParameterReader
    {
        private enum State
        {
            sName,
            sValue,
            sCompleted,
        }

        private string name_;
        private string value_;

        public string Name { get { return name_; } }
        public string Value { get { return value_; } }

        /// <summary>
        /// Starts at the parameter name, after the ';'. It returns the index of the terminating ';'
        /// or ':', which it does not consume.
        /// </summary>
        internal int Read(string text, int index)
        {
            State state = State.sName;
            StringBuilder word = new StringBuilder();
            while (index < text.Length)
            {
                switch (state)
                {
                    case State.sName:
                        if (Char.IsLetterOrDigit(text[index]) || text[index] == '-') { word.Append(text[index]); }
                        else if (text[index] == '=')
                        {
                            state = State.sValue;
                            name_ = word.ToString().ToUpper();
                            word.Clear();
                        }
                        else { throw new ArgumentException(String.Format("Cannot parse the text. '=' expected but '{0}' found.", text[index])); }
                        // This also consumes the '=' when switching to sValue.
                        index++;
                        break;

                    case State.sValue:
                        if (text[index] == '"')
                        {
                            int q = text.IndexOf('"', index + 1);
                            if (q != -1)
                            {
                                word.Append(text.Substring(index + 1, q - index - 1));
                                // This moves past the closing quote, whatever was gathered before it.
                                index = q + 1;
                            }
                            else { throw new ArgumentException("Cannot parse the text. '\"' expected but the end of text found."); }
                        }
                        else if (text[index] == ';' || text[index] == ':')
                        {
                            value_ = word.ToString();
                            word.Clear();
                            state = State.sCompleted;
                        }
                        else
                        {
                            word.Append(text[index]);
                            index++;
                        }
                        break;
                }

                if (state == State.sCompleted)
                {
                    break;
                }
            }

            if (state != State.sCompleted)
            {
                throw new ArgumentException(String.Format("Cannot parse the text. Unexpected end of the text. Property: {0}, state: {1}, word: {2}", name_, state, word.ToString()));
            }
            return index;
        }
    }
}
