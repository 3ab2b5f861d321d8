using System.Windows.Forms;
using System.IO;

namespace MarkupConverter
{
    /// <summary>
    /// Converts rich text to plain text by loading it into a Windows Forms RichTextBox and reading
    /// its Text.
    /// </summary>
    internal static class RtfToPlainTextConverter {
        public static string Convert(byte[] compressedRtf) {
            // The compressed body is decompressed first; the box only reads uncompressed rich
            // text.
            byte[] RTF = RtfDecompressor.Decompress(compressedRtf, true);
            using (var rtBox = new RichTextBox())
            using (var st = new MemoryStream(RTF)) {
                rtBox.LoadFile(st, RichTextBoxStreamType.RichText);
                return rtBox.Text;
            }
        }

        public static string Convert(string rtfString) {
            using (var rtBox = new RichTextBox { Rtf = rtfString }) {
                return rtBox.Text;
            }
        }
    }
}
