using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Brametra.DataAccess.Common.ConversionAlgorithms.vCardReader
{
    /// <summary>
    /// Unfolds one logical property line and then splits it into name, parameters and a value with
    /// escapes decoded.
    /// </summary>
    internal class vCardPropertyReader
    {
        private enum UnfoldingState
        {
            sAppend,
            cCR,
            cLF,
            sCompleted,
        }

        private enum ParsingState
        {
            sName,
            sParameter,
            sValue,
            sCompleted,
        }

        private string name_;
        private string value_;
        private List<vCardParameterReader> parameters_ = new List<vCardParameterReader>();

        internal string Name { get { return name_; } }
        internal string Value { get { return value_; } }
        internal List<vCardParameterReader> Parameters { get { return parameters_; } }

        /// <summary>
        /// Returns the index of the first character of the next logical line. Reaching end of text
        /// right after a line break is also accepted.
        /// </summary>
        internal int Read(string text, int index)
        {
            // Read until EOL.
            UnfoldingState state = UnfoldingState.sAppend;
            StringBuilder word = new StringBuilder();
            while (index < text.Length)
            {
                switch (state)
                {
                    case UnfoldingState.sAppend:
                        // Collapse "CRLF SPACE(HTAB)".
                        if (text[index] == '\r') { state = UnfoldingState.cCR; index++; }
                        else if (text[index] == '\n') { state = UnfoldingState.cCR; }
                        else { word.Append(text[index]); index++; }
                        break;

                    case UnfoldingState.cCR:
                        if (text[index] == '\n') { state = UnfoldingState.cLF; }
                        // A CR not followed by LF is dropped along with the character after it.
                        index++;
                        break;

                    case UnfoldingState.cLF:
                        // A line starting with space or tab continues the previous one. SkipSpaces
                        // removes all leading blanks, not just the single fold character.
                        if (text[index] == ' ' || text[index] == '\t') { index = SkipSpaces(text, index); state = UnfoldingState.sAppend; }
                        else
                        {
                            state = UnfoldingState.sCompleted;

                            // Quoted-printable soft break followed by an indented line.
                            int qp = index - 9;
                            if (qp >= 0 && text.Substring(qp, 9) == "=0D=0A=\r\n") { index = SkipSpaces(text, index); state = UnfoldingState.sAppend; }
                        }
                        break;
                }

                if (state == UnfoldingState.sCompleted)
                {
                    break;
                }
            }

            if (state != UnfoldingState.sCompleted && state != UnfoldingState.cLF)
            {
                throw new ArgumentException(String.Format("Cannot parse the text. Unexpected end of the text. Property: {0}, state: {1}, word: {2}", name_, state, word.ToString()));
            }
            // Parsing works on the unfolded copy, so indices inside Parse are unrelated to the
            // returned index.
            Parse(word.ToString(), 0);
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
                    case ParsingState.sName:
                        // Property Name.
                        if (Char.IsLetterOrDigit(text[index]) || text[index] == '-')
                        {
                            word.Append(text[index]);
                            index++;
                        }
                        else
                        {
                            state = ParsingState.sParameter;
                        }
                        break;

                    case ParsingState.sParameter:
                        // Parameters.
                        if (text[index] == ':')
                        {
                            state = ParsingState.sValue;
                            // Only the property name is upper-cased. Parameter names keep their
                            // case in this reader.
                            name_ = word.ToString().ToUpper();
                            word.Clear();
                            index++;
                        }
                        else if (text[index] == ';')
                        {
                            vCardParameterReader p = new vCardParameterReader();
                            // index + 1 skips the ';'. The parameter reader returns positioned on
                            // the next ';' or ':', which this state then handles.
                            index = p.Read(text, index + 1);
                            parameters_.Add(p);
                        }
                        else { throw new ArgumentException(String.Format("Cannot parse the text. ':' or ';' expected but '{0}' found.", text[index])); }
                        break;

                    case ParsingState.sValue:
                        // Property Value.
                        // '\'の扱い. '\n'ならvCardのnewline(CRLF)にして消費. それ以外なら'\'を消費したあと次の文字を加える.
                        if (text[index] == '\\')
                        {
                            index++;
                            if (index < text.Length)
                            {
                                // '\n'.
                                if (text[index] == 'n') { word.Append("\r\n"); }
                                else { word.Append(text[index]); }
                                index++;
                            }
                        }
                        else
                        {
                            word.Append(text[index]);
                            index++;
                        }
                        break;
                }
            }

            value_ = word.ToString();
        }

        // Read SPACEs(HTABs).
        private int SkipSpaces(string text, int index)
        {
            // Also skips CRLF pairs, so consecutive folded blank continuation lines collapse too.
            while (index < text.Length)
            {
                if (text[index] == ' ' || text[index] == '\t') { index++; }
                else if (text[index] == '\r')
                {
                    if (index + 1 < text.Length && text[index + 1] == '\n') { index += 2; }
                    else { return index; }
                }
                else { return index; }
            }
            return index;
        }
    }
}
