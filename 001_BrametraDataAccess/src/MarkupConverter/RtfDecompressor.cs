using System;
using System.IO;
using System.Text;

namespace MarkupConverter
{
    /// <summary>
    /// Decompresses RTF stored in the compressed form of MS-OXRTFCP (PidTagRtfCompressed): a
    /// 16-byte header followed by LZFu data, or uncompressed data for the MELA type.
    /// </summary>
    internal static class RtfDecompressor
    {
        /// <summary>
        /// COMPTYPE of compressed data ("LZFu").
        /// </summary>
        private const uint COMPRESSED = 0x75465A4C;

        /// <summary>
        /// COMPTYPE of uncompressed data ("MELA").
        /// </summary>
        private const uint UNCOMPRESSED = 0x414C454D;

        private const int HEADER_SIZE = 16;
        private const int DICTIONARY_SIZE = 4096;

        /// <summary>
        /// The dictionary starts with this text; references to it let common RTF words be
        /// compressed from the first byte.
        /// </summary>
        private static readonly byte[] InitialDictionary = Encoding.ASCII.GetBytes(
            "{\\rtf1\\ansi\\mac\\deff0\\deftab720{\\fonttbl;}{\\f0\\fnil \\froman \\fswiss \\fmodern \\fscript \\fdecor MS Sans SerifSymbolArialTimes New RomanCourier{\\colortbl\\red0\\green0\\blue0\r\n\\par \\pard\\plain\\f0\\fs20\\b\\i\\u\\tab\\tx");

        private static readonly uint[] CrcTable = CreateCrcTable();

        /// <summary>
        /// Returns the RTF held by a compressed RTF stream.
        /// </summary>
        /// <param name="data">The stream: header (COMPSIZE, RAWSIZE, COMPTYPE, CRC, 4 bytes each, little-endian) and data.</param>
        /// <param name="enforceCrc">When true, compressed data whose CRC differs from the header's throws.</param>
        public static byte[] Decompress(byte[] data, bool enforceCrc)
        {
            if (data == null || data.Length < HEADER_SIZE)
            {
                throw new InvalidDataException("Compressed RTF is shorter than its header.");
            }

            // COMPSIZE counts the bytes after its own field.
            int compressedSize = (int)BitConverter.ToUInt32(data, 0);
            int rawSize = (int)BitConverter.ToUInt32(data, 4);
            uint compressionType = BitConverter.ToUInt32(data, 8);
            uint crc = BitConverter.ToUInt32(data, 12);
            int end = Math.Min(data.Length, compressedSize + 4);

            if (compressionType == UNCOMPRESSED)
            {
                byte[] raw = new byte[Math.Min(rawSize, data.Length - HEADER_SIZE)];
                Array.Copy(data, HEADER_SIZE, raw, 0, raw.Length);
                return raw;
            }

            if (compressionType != COMPRESSED)
            {
                throw new InvalidDataException(String.Format("Unknown compressed RTF type 0x{0:X8}.", compressionType));
            }

            if (enforceCrc && ComputeCrc(data, HEADER_SIZE, end) != crc)
            {
                throw new InvalidDataException("Compressed RTF fails its CRC check.");
            }

            byte[] dictionary = new byte[DICTIONARY_SIZE];
            Array.Copy(InitialDictionary, dictionary, InitialDictionary.Length);
            int writePosition = InitialDictionary.Length;

            MemoryStream output = new MemoryStream(rawSize);
            int index = HEADER_SIZE;
            while (index < end)
            {
                // Each control byte tells, from its lowest bit up, whether the next 8 tokens are
                // literal bytes (0) or dictionary references (1).
                int control = data[index++];
                for (int bit = 0; bit < 8 && index < end; bit++)
                {
                    if ((control & (1 << bit)) == 0)
                    {
                        byte literal = data[index++];
                        output.WriteByte(literal);
                        dictionary[writePosition] = literal;
                        writePosition = (writePosition + 1) % DICTIONARY_SIZE;
                        continue;
                    }

                    if (index + 1 >= end)
                    {
                        throw new InvalidDataException("Compressed RTF ends inside a dictionary reference.");
                    }

                    // A reference is big-endian: 12 bits of offset, 4 bits of length - 2. A
                    // reference to the write position itself marks the end of the data.
                    int reference = (data[index] << 8) | data[index + 1];
                    index += 2;
                    int offset = reference >> 4;
                    int length = (reference & 0x0F) + 2;
                    if (offset == writePosition)
                    {
                        return output.ToArray();
                    }

                    for (int i = 0; i < length; i++)
                    {
                        byte b = dictionary[(offset + i) % DICTIONARY_SIZE];
                        output.WriteByte(b);
                        dictionary[writePosition] = b;
                        writePosition = (writePosition + 1) % DICTIONARY_SIZE;
                    }
                }
            }

            return output.ToArray();
        }

        /// <summary>
        /// CRC-32 (polynomial 0xEDB88320) of the compressed data, starting from 0 and without the
        /// final inversion of the usual CRC-32.
        /// </summary>
        private static uint ComputeCrc(byte[] data, int start, int end)
        {
            uint crc = 0;
            for (int i = start; i < end; i++)
            {
                crc = CrcTable[(crc ^ data[i]) & 0xFF] ^ (crc >> 8);
            }
            return crc;
        }

        private static uint[] CreateCrcTable()
        {
            uint[] table = new uint[256];
            for (uint n = 0; n < 256; n++)
            {
                uint c = n;
                for (int k = 0; k < 8; k++)
                {
                    c = (c & 1) != 0 ? 0xEDB88320 ^ (c >> 1) : c >> 1;
                }
                table[n] = c;
            }
            return table;
        }
    }
}
