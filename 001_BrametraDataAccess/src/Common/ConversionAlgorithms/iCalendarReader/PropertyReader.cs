/*
 * Reads one iCalendar content line from a larger text, starting at a given index, and splits it
 * into a name, parameters and a value. Read first unfolds the physical lines into one logical line
 * through a small state machine. It then passes that line to Parse, which runs a second state
 * machine over the name, the parameters and the value. Each parameter is read by a ParameterReader
 * from just after its ';', and Parse resumes at the index that reader returns. Read returns the
 * index where the next content line begins, so a caller can chain calls over the whole text.
 */
using System.Collections.Generic;
using System.Text;

namespace Brametra.DataAccess.Common.ConversionAlgorithms.iCalendarReader
{
    // RFC 5545
    // 3.1.  Content Lines
    internal class PropertyReader
    {
        /// <summary>
        /// States of the unfolding loop in Read: sAppend copies characters, cCR and cLF track a
        /// line break in progress, and sCompleted ends the logical line.
        /// </summary>
        enum UnfoldingState
        {
            sAppend,
            cCR,
            cLF,
            sCompleted
        }

        /// <summary>
        /// States of Parse; the order only moves forward from the name to the parameters and then
        /// to the value.
        /// </summary>
        enum ParsingState
        {
            sName,
            sParameter,
            sValue,
            sCompleted
        }

        private string name_;
        internal string Name
        {
            get { return name_; }
        }
        private string value_;
        internal string Value
        {
            get { return value_; }
        }

        /// <summary>
        /// Keyed by parameter name, so a repeated parameter keeps only its last occurrence; it is
        /// never cleared, so reusing an instance keeps earlier parameters.
        /// </summary>
        private Dictionary<string, ParameterReader> parameters_ = new Dictionary<string, ParameterReader>();
        internal Dictionary<string, ParameterReader> Parameters
        {
            get { return parameters_; }
        }

        internal int Read(string text, int index)
        {
            // Example: "SUMMARY:Hi\r\n there\r\nEND" unfolds to "SUMMARY:Hithere", and Read
            // returns the index of 'E'.
            UnfoldingState state = UnfoldingState.sAppend;
            StringBuilder line = new StringBuilder();
            // read a line from the text
            while (index < text.Length)
            {
                switch (state)
                {
                    case UnfoldingState.sAppend:
                        {
                            // processing CR
                            if (text[index] == '\r')
                            {
                                state = UnfoldingState.cCR;
                            }
                            else if (text[index] == '\n')
                            {
                                // a bare LF ends the line as CRLF does, as the component reader
                                // accepts it
                                state = UnfoldingState.cLF;
                            }
                            else
                            {
                                line.Append(text[index]);
                            }
                            ++index;
                        }
                        break;
                    case UnfoldingState.cCR:
                        {
                            // processing LF
                            if (text[index] == '\n')
                            {
                                state = UnfoldingState.cLF;
                            }
                            else
                            {
                                // A CR not followed by LF is dropped and the following character
                                // is kept, so "A\rB" yields "AB".
                                line.Append(text[index]);
                                state = UnfoldingState.sAppend;
                            }
                            ++index;
                        }
                        break;
                    case UnfoldingState.cLF:
                        {
                            // content line may be folded, process CRLF
                            if ((text[index] == ' ') || (text[index] == '\t'))
                            {
                                // skip the single fold char, the rest belongs to the folded line
                                ++index;
                                // append folded line
                                state = UnfoldingState.sAppend;
                            }
                            else
                            {
                                // line is completed
                                state = UnfoldingState.sCompleted;
                            }
                        }
                        break;
                }
                if (state == UnfoldingState.sCompleted)
                {
                    break;
                }
            }
            // can finish at the end of text containing the following chars: CRLF
            if ((state != UnfoldingState.sCompleted) && (state != UnfoldingState.cLF))
            {
                throw new System.ArgumentException(string.Format("Cannot parse the text. Unexpected end of the text. Property: {0}, state: {1}, word: {2}", name_, state, line.ToString()));
            }
            Parse(line.ToString(), 0);
            return index;
        }
        private void Parse(string text, int index)
        {
            ParsingState state = ParsingState.sName;
            StringBuilder word = new StringBuilder();
            while (index < text.Length)
            {
                switch (state)
                {
                    // The name is the leading run of letters, digits, '-' and '_'; the first other
                    // character moves to sParameter without being consumed.
                    case ParsingState.sName:
                        {
                            if (char.IsLetterOrDigit(text[index]) || (text[index] == '-') || (text[index] == '_'))
                            {
                                word.Append(text[index]);
                                ++index;
                            }
                            else
                            {
                                // If the line ends before any ':' is seen, the loop exits with
                                // name_ unchanged and Value set to an empty string.
                                state = ParsingState.sParameter;
                            }
                        }
                        break;
                    case ParsingState.sParameter:
                        {
                            // parameters separated by ';' or end of parameters indicated by ':'
                            if (text[index] == ':')
                            {
                                state = ParsingState.sValue;
                                // The name is stored only when ':' is reached, so a line that
                                // throws in the parameter section leaves name_ untouched.
                                name_ = word.ToString();
                                word.Clear();
                                ++index;
                            }
                            else if (text[index] == ';')
                            {
                                ParameterReader param = new ParameterReader();
                                // ParameterReader gets the index just past ';' and decides how far
                                // the parameter extends; Parse resumes at the index it returns.
                                index = param.Read(text, index + 1);
                                parameters_[param.Name] = param;
                            }
                            else
                            {
                                throw new System.ArgumentException(string.Format("Cannot parse the text. ':' or ';' expected but '{0}' found.", text[index]));
                            }
                        }
                        break;
                    case ParsingState.sValue:
                        {
                            // Backslash escapes: "\n" becomes CRLF and any other escaped character
                            // is kept literally, so "a\,b" gives "a,b"; a backslash at the very
                            // end adds nothing.
                            if (text[index] == '\\')
                            {
                                ++index;
                                if (index < text.Length)
                                {
                                    if (text[index] == 'n')
                                    {
                                        word.Append("\r\n");
                                    }
                                    else
                                    {
                                        word.Append(text[index]);
                                    }
                                    ++index;
                                }
                            }
                            else
                            {
                                word.Append(text[index]);
                                ++index;
                            }
                        }
                        break;
                }
            }
            // Everything after the first ':' outside the parameters is the value, including any
            // further ':' characters.
            value_ = word.ToString();
        }
        private int SkipSpaces(string text, int index)
        {
            while (index < text.Length)
            {
                if ((text[index] == ' ') || (text[index] == '\t'))
                {
                    ++index;
                }
                else if (text[index] == '\r')
                {
                    // in some cases LF can be lost therefore CRLF becomes CR and folding doesn't work
                    if ((index + 1 < text.Length) && (text[index + 1] == '\n'))
                    {
                        index += 2;
                    }
                    else
                    {
                        ++index;
                    }
                }
                else
                {
                    break;
                }
            }
            return index;
        }
    }
}
