using System;
using System.Linq;
using System.Text;

namespace Brametra.DataAccess.Common.ConversionAlgorithms.vCardReader
{
    /// <summary>
    /// Reads one ";NAME=VALUE" parameter, starting just after the ';'. It stops on the next ';' or
    /// ':' without consuming it, so the caller sees that delimiter.
    /// </summary>
    internal class vCardParameterReader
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
        /// Returns the index of the terminating ';' or ':'.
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
                        // Parameter Name.
                        if (char.IsLetterOrDigit(text[index]) || text[index] == '-')
                        {
                            word.Append(text[index]);
                            index++;
                        }
                        else if (text[index] == '=')
                        {
                            state = State.sValue;
                            name_ = word.ToString();
                            word.Clear();
                            index++;
                        }
                        else if (text[index] == ':' || text[index] == ';')
                        {
                            // A bare parameter with no '=' (as in "TEL;HOME:") leaves Name null
                            // and stores the bare word in Value.
                            state = State.sCompleted;
                            value_ = word.ToString();
                            word.Clear();
                        }
                        else { throw new ArgumentException(String.Format("Cannot parse the text. '=' expected but '{0}' found.", text[index])); }
                        break;

                    case State.sValue:
                        // Parameter Value.
                        if (text[index] == '"')
                        {
                            int q = text.IndexOf('"', index + 1);
                            if (q != -1)
                            {
                                word.Append(text.Substring(index + 1, q - index - 1));
                                // This moves past the closing quote.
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
