using System;
using System.Text;

namespace Brametra.UI.ConsoleApp
{
    /// <summary>
    /// Fixed-size grid of characters that is filled off-screen and then written in one go at the
    /// console position saved when it was created.
    /// </summary>
    class RenderBuffer
    {
        char[][] buffer_=null;

        int origCursorLeft;
        int origCursorTop;

        /// <summary>
        /// Initializes a new instance of the RenderBuffer class.
        /// </summary>
        public RenderBuffer(int height, int width)
        {
            // The cursor position is captured once here, so every redraw overwrites the same
            // region. Redirected output has no cursor.
            if (!Console.IsOutputRedirected)
            {
                origCursorLeft = Console.CursorLeft;
                origCursorTop = Console.CursorTop;
            }

            // Cells start as '\0' and not spaces until Clear is called.
            buffer_ = new char[height][];
            for( int i=0;i<height;i++)
            {
                buffer_[i] = new char[width];
            }
        }

        /// <summary>
        /// Cursor Left Position.
        /// </summary>
        public int CursorLeft { get; set; }

        /// <summary>
        /// Cursor Top Position.
        /// </summary>
        public int CursorTop { get; set; }

        /// <summary>
        /// Clear the buffer of any characters.
        /// </summary>
        public void Clear()
        {
            CursorTop = 0;
            CursorLeft = 0;
            for(int row=0;row<buffer_.Length;row++)
            {
                for(int col=0;col<buffer_[row].Length;col++)
                {
                    buffer_[row][col] = ' ';
                }
            }
        }

        /// <summary>
        /// Write a carriage return/line feed.
        /// </summary>
        public void WriteLine()
        {
            CursorTop++;
            CursorLeft = 0;
        }

        /// <summary>
        /// Write a text line, followed by a carriage return / line feed.
        /// </summary>
        /// <param name="text"></param>
        public void WriteLine(string text)
        {
            Write(text);
            CursorTop++;
            CursorLeft = 0;
        }

        /// <summary>
        /// Write text to the buffer
        /// </summary>
        /// <param name="text">The text to write.</param>
        public void Write(string text)
        {
            try
            {
                // A CursorTop past the last row throws IndexOutOfRangeException, which is logged
                // with the buffer size and cursor and then rethrown.
                foreach (char c in text.ToCharArray())
                {
                    // Text past the row width is dropped rather than wrapped.
                    if (CursorLeft >= buffer_[CursorTop].Length)
                    {
                        break;
                    }
                    buffer_[CursorTop][CursorLeft] = c;
                    CursorLeft++;
                }
            }
            catch(Exception ex)
            {
                Console.WriteLine( string.Format("{0} {1} {2} {3} {4} {5}", ex.ToString(), text, buffer_.Length, buffer_[0].Length, CursorTop, CursorLeft));
                throw;
            }
        }

        /// <summary>
        /// Draw the screen.
        /// </summary>
        public void DrawScreen()
        {

            // Only rows up to the cursor row are drawn, capped at the buffer height; with 10 rows
            // and CursorTop 3, rows 0 to 3 are drawn.
            int rows = CursorTop + 1 <= buffer_.Length ? CursorTop + 1 : buffer_.Length;

            if (Console.IsOutputRedirected)
            {
                // No cursor to go back to in a file or pipe: each redraw adds the rows as lines.
                for (int row = 0; row < rows; row++)
                {
                    Console.WriteLine(new string(buffer_[row]).TrimEnd(' ', '\0'));
                }
                return;
            }

            StringBuilder text = new StringBuilder();
            for( int row = 0; row < rows; row++)
            {
                // Rows are joined with no line breaks, so each row is expected to fill the console
                // width and wrap by itself.
                for(int col=0; col < buffer_[row].Length; col++)
                {
                    text.Append(buffer_[row][col]);
                }
            }

            Console.CursorLeft = origCursorLeft;
            Console.CursorTop = origCursorTop;

            Console.Write(text.ToString());
        }
    }
}
