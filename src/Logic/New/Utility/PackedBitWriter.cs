/*
 * Builds the byte stream PackedBitReader consumes: four header bytes reserved for a bit count,
 * then values appended at a byte and bit cursor, either bit-packed or as whole bytes. Every typed
 * Write converts its value with BitConverter or ASCII and passes the bytes to Write(byte[], int,
 * int), which does the copy. Packed writes OR bits into place, so they need a zeroed buffer, which
 * the constructor and ClearAll provide. GetBuffer stamps the current bit count into the header and
 * must be called before the array is handed on. A peek mode advances a separate cursor to measure
 * output without writing.
 */
using System;
using System.Text;


namespace Rugs.XNet.Utility
{
    //=========================================================================
    public class PackedBitWriter 
    {
        private byte[] buffer;
        private int byteOffset;
        private int bitOffset;
        private bool isPacked;

        private int peekByteOffset;
        private int peekBitOffset;
        private bool peekEnabled;


        public PackedBitWriter(uint reservedBytes = 1024, bool packed=true)
        {
            // Capacity is fixed here, with the header bytes added on top of the requested size;
            // the array never grows.
            buffer = new byte[reservedBytes + PackedBitReader.FILE_SIZE_BYTES];

            isPacked = packed;

            peekByteOffset = PackedBitReader.FILE_SIZE_BYTES; // Skip first four bytes
            peekBitOffset = 0;

            byteOffset = PackedBitReader.FILE_SIZE_BYTES; // Skip first four bytes
            bitOffset = 0;
        }


        //============================================================
        ~PackedBitWriter()
        {
            buffer = null;
        }


        //============================================================
        public void Peek(bool enable)
        {
            peekEnabled = enable;
        }

        
        //============================================================
        public void ClearAll()
        {
            peekByteOffset = PackedBitReader.FILE_SIZE_BYTES; // Skip first four bytes
            peekBitOffset = 0;

            // Clear the buffer
            for (int i = 0; i < buffer.Length; i++)
            {
                buffer[i] = 0;
            }

            byteOffset = PackedBitReader.FILE_SIZE_BYTES; // Skip first four bytes
            bitOffset = 0;
        }


        //============================================================
        public byte[] GetBuffer()
        {
            // The count is header-inclusive: after the 4 header bytes and 13 written bits it is 4
            // * 8 + 13 = 45.
            byte[] length = BitConverter.GetBytes((byteOffset * 8) + bitOffset);
            buffer[0] = length[0];
            buffer[1] = length[1];
            buffer[2] = length[2];
            buffer[3] = length[3];

            // The internal array itself is returned, unused tail included, so later writes change
            // what the caller holds.
            return buffer;
        }

        public int GetPositionInBytes()
        {
            if (peekEnabled)
            {
                // A partial byte counts as a whole one: byte 6 plus 3 bits reports 7.
                return peekByteOffset + ((peekBitOffset > 0) ? 1 : 0);
            }
            else
            {
                return byteOffset + ((bitOffset > 0) ? 1 : 0);
            }
        }

        public int GetPositionInBits()
        {
            if (peekEnabled)
            {
                return peekByteOffset * 8 + peekBitOffset;
            }
            else
            {
                return byteOffset * 8 + bitOffset;
            }
        }

        public int GetLengthInBytes(bool includeSizeBytes = false)
        {
            if (includeSizeBytes)
            {
                // Both length methods report capacity, not how much has been written.
                return buffer.Length;
            }
            else
            {
                return buffer.Length - PackedBitReader.FILE_SIZE_BYTES;
            }
        }

        public int GetLengthInBits(bool includeSizeBytes = false)
        {
            if (includeSizeBytes)
            {
                return buffer.Length * 8;
            }
            else
            {
                return (buffer.Length - PackedBitReader.FILE_SIZE_BYTES) * 8;
            }
        }

        public void Write(bool b)
        {
            if (isPacked)
            {
                Write(BitConverter.GetBytes(b), 1, 0);
            }
            else
            {
                Write(BitConverter.GetBytes(b), 8, 0);
            }
        }

        public void Write(char c, int bits=8)
        {
            // Requests wider than 8 are clamped, so only the low byte of the char is stored.
            Write(BitConverter.GetBytes(c), (bits > 8) ? 8 : bits, 0);
        }

        public void Write(char[] c, int count)
        {
            Write(Encoding.ASCII.GetBytes(c), 8 * count, 0);
        }

        public void Write(byte b, int bits=8)
        {
            Write(BitConverter.GetBytes((short)b), (bits > 8) ? 8 : bits, 0);
        }

        
        public void Write(ushort s, int bits=16)
        {
            Write(BitConverter.GetBytes(s), (bits > 16) ? 16 : bits, 0);
        }
        public void Write(short s, int bits=16)
        {
            Write(BitConverter.GetBytes(s), (bits > 16) ? 16 : bits, 0);
        }

        public void Write(uint ui, int bits)
        {
            Write(BitConverter.GetBytes(ui), (bits > 32) ? 32 : bits, 0);
        }
        public void Write(uint ui)
        {
            Write(ui, 32);
        }
        public void Write(int i, int bits)
        {
            Write(BitConverter.GetBytes(i), bits, 0);
        }
        public void Write(int i)
        {
            Write(i, 32);
        }

        public void Write(float f, int bits=32)
        {
            Write(BitConverter.GetBytes(f), (bits > 32) ? 32 : bits, 0);
        }

        public void Write(long l, int bits)
        {
            Write(BitConverter.GetBytes(l), (bits > 64) ? 64 : bits, 0);
        }
        public void Write(long l)
        {
            Write(l, 64);
        }

        public void Write(string s)
        {
            // The length goes first as a full 32-bit int, then one ASCII byte per char, the layout
            // ReadString expects.
            Write(s.Length);
            Write(Encoding.ASCII.GetBytes(s), 8 * s.Length, 0);
        }


        public void Write(byte[] data, int bits, int dataBitOffset=0)
        {
            if (peekEnabled)
            {
                if (isPacked)
                {
                    int dataBytes = bits / 8;
                    int dataBits = bits % 8;

                    peekByteOffset += dataBytes;
                    peekBitOffset += dataBits;

                    if (peekBitOffset >= 8)
                    {
                        peekByteOffset++;
                        peekBitOffset -= 8;
                    }
                }
                else // not packed!!!
                {
                    // Byte mode counts whole bytes, never more than the source has left from its
                    // starting byte, matching what a real byte-mode write copies.
                    peekByteOffset += Math.Min((bits + 7) / 8, data.Length - dataBitOffset / 8);
                }
            }
            else
            {
                // Compares the header-inclusive cursor plus the request against capacity minus the
                // header width. A write that does not fit is logged and skipped entirely, leaving
                // the cursor unchanged.
                if ((byteOffset * 8 + bitOffset + bits) > ((buffer.Length * 8) - PackedBitReader.FILE_SIZE_BITS))
                {
                    Result.LogOutput(Result.eLogType.kError, "Ran out of PacketBitBuffer space!");
                    return;
                }

                if (isPacked)
                {
                    try
                    {
                        int readPos = dataBitOffset % 8;
                        int dataByteOffset = dataBitOffset / 8;

                        for (int i = 0; i < bits; i++)
                        {
                            // Takes bit readPos of the source byte and ORs it into bit bitOffset
                            // of the destination, least significant bit first on both sides, so
                            // source and destination can sit at different bit alignments, as Copy
                            // needs.
                            buffer[byteOffset] |= (byte)(((data[dataByteOffset] & (1 << readPos)) >> readPos) << bitOffset);
                            readPos++;
                            if (readPos >= 8)
                            {
                                dataByteOffset++;
                                readPos = 0;
                            }

                            bitOffset++;
                            if (bitOffset >= 8)
                            {
                                bitOffset = 0;
                                byteOffset++;
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        // If the source array runs out before the requested bits, the exception
                        // lands here; bits already copied stay written and the cursor stays where
                        // the loop reached.
                        Result.LogOutput(Result.eLogType.kError, "Error writing into the data buffer! " + e.ToString());
                        return;
                    }
                }
                else
                {
                    // Byte mode drops any sub-byte source offset and copies whole bytes at
                    // byteOffset, ignoring bitOffset.
                    int dataByteOffset = dataBitOffset / 8;
                    int dataByteCount = Math.Min((bits + 7) / 8, data.Length - dataByteOffset);
                    for (int i = 0; i < dataByteCount; i++)
                    {
                        buffer[byteOffset++] = data[dataByteOffset + i];
                    }
                }
            }
        }

        public void Copy(PackedBitWriter pbw)
        {
            // Appends only what pbw wrote after its header: a source at position 45 contributes 45
            // - 32 = 13 bits, read from its bit 32 onward. GetBuffer also stamps pbw's own header.
            Write(pbw.GetBuffer(), pbw.GetPositionInBits() - PackedBitReader.FILE_SIZE_BITS, PackedBitReader.FILE_SIZE_BITS);
        }
    }
}
