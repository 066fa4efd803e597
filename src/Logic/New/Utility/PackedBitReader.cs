/*
 * Reads values back out of a byte array laid out as a 4-byte bit count followed by a bit stream.
 * In packed mode each value takes exactly the requested number of bits; in byte mode each value
 * takes whole bytes. Every typed reader funnels into Read, which pulls bits least significant
 * first and advances one byte and bit cursor. A separate peek cursor can advance without touching
 * data, so callers can measure how far a run of reads would move. Values must be read in the
 * order, widths and mode PackedBitWriter wrote them.
 */
using System;
using System.Text;


namespace Rugs.XNet.Utility
{
    //=========================================================================
    public class PackedBitReader
    {
        //=========================================================================
        public static int FILE_SIZE_BYTES = 4;
        public static int FILE_SIZE_BITS = FILE_SIZE_BYTES * 8;



        //=========================================================================
        private byte[] buffer;
        private int byteOffset;
        private int bitOffset;
        private bool isPacked;
        private int lengthInBits;


        /// <summary>
        /// Returned by Read while peeking; 8 zero bytes are wide enough for every typed reader, so
        /// peeked values come out as zero.
        /// </summary>
        private byte[] emptyBytes = new byte[8];
        private int peekByteOffset;
        private int peekBitOffset;
        private bool peekEnabled;


        public PackedBitReader(byte[] data, bool packed = true)
        {
            Reset(data, packed);
        }

        public PackedBitReader(byte[] data, int length, bool packed = true)
        {
            Reset(data, packed);
        }


        //============================================================
        public void Peek(bool enable)
        {
            peekEnabled = enable;
        }

        public void SyncPeekToActual()
        {
            peekByteOffset = byteOffset;
            peekBitOffset = bitOffset;
        }

        private void RetrieveLength(byte[] data)
        {
            lengthInBits = 0;
            if (data != null && data.Length >= FILE_SIZE_BYTES) 
            {
                byte[] bytes = new byte[FILE_SIZE_BYTES];
                bytes[0] = data[0];
                bytes[1] = data[1];
                bytes[2] = data[2];
                bytes[3] = data[3];

                // Decoded in machine byte order, matching BitConverter.GetBytes in
                // PackedBitWriter.GetBuffer. The stored count includes the 32 header bits, so a
                // writer that wrote 10 bits stores 42, directly comparable with GetPositionInBits,
                // which also starts at 32.
                lengthInBits = BitConverter.ToInt32(bytes, 0);
            }
        }
       
        //============================================================
        ~PackedBitReader()
        {
            buffer = null;
        }

        public int GetPositionInBits()
        {
            if (peekEnabled)
            {
                return peekByteOffset * 8 + peekBitOffset;
            }
            return byteOffset * 8 + bitOffset;
        }

        public int GetLengthInBits()
        {
            return lengthInBits;
        }

        //============================================================
        public void Reset(byte[] data=null, bool packed=true)
        {
            buffer = data;
            RetrieveLength(data);

            isPacked = packed;

            byteOffset = FILE_SIZE_BYTES; // Skip first four bytes
            bitOffset = 0;

            peekByteOffset = FILE_SIZE_BYTES; // Skip first four bytes
            peekBitOffset = 0;
        }

        public bool ReadBool()
        {
            if (isPacked)
            {
                // Packed mode spends one bit on a bool, byte mode a whole byte; ToBoolean only
                // looks at the first byte either way.
                return BitConverter.ToBoolean(Read(1), 0);
            }
            else
            {
                return BitConverter.ToBoolean(Read(8), 0);
            }
        }


        public char ReadChar(int bits = 8)
        {
            // With the default 8 bits, Read returns one byte and ReadPadded widens it to the two
            // ToChar needs.
            return BitConverter.ToChar(ReadPadded(bits, 2), 0);
        }


        public char[] ReadChars(int count)
        {
            return Encoding.ASCII.GetChars(Read(8 * count));
        }


        public byte ReadByte(int bits = 8)
        {
            return Read(bits)[0];
        }


        public byte[] ReadBytes(int count)
        {
            return Read(8 * count);
        }


        public ushort ReadUShort(int bits = 16)
        {
            return BitConverter.ToUInt16(ReadPadded(bits, 2), 0);
        }


        public short ReadShort(int bits = 16)
        {
            return BitConverter.ToInt16(ReadPadded(bits, 2), 0);
        }


        public uint ReadUInt(int bits = 32)
        {
            return BitConverter.ToUInt32(ReadPadded(bits, 4), 0);
        }


        public int ReadInt(int bits = 32)
        {
            return BitConverter.ToInt32(ReadPadded(bits, 4), 0);
        }


        public float ReadFloat(int bits = 32)
        {
            return BitConverter.ToSingle(ReadPadded(bits, 4), 0);
        }

        public long ReadLong(int bits = 64)
        {
            return BitConverter.ToInt64(ReadPadded(bits, 8), 0); 
        }


        private byte[] ReadPadded(int bits, int size)
        {
            byte[] data = Read(bits);
            // Read returns ceil(bits / 8) bytes, e.g. 2 for 12 bits, and the missing bytes are
            // zero-filled. On little-endian machines this means a narrow value is never
            // sign-extended, so ReadInt(12) cannot come back negative.
            if (data.Length >= size)
            {
                return data;
            }
            byte[] padded = new byte[size];
            Array.Copy(data, padded, data.Length);
            return padded;
        }


        public string ReadString()
        {
            int length = ReadInt();
            // The upper bound keeps length * 8 from overflowing int before Read is asked for that
            // many bits.
            if (length < 0 || length > int.MaxValue / 8)
            {
                throw new IndexOutOfRangeException("String length " + length + " is out of range");
            }
            return Encoding.ASCII.GetString(Read(length * 8));
        }


        //============================================================
        private void CheckRemainingBits(int bits)
        {
            // Counts the bits from the cursor to the physical end of the array, not to the stored
            // header length; long arithmetic keeps large buffers from overflowing. A 0-bit read
            // always passes.
            long available = (long)(buffer == null ? 0 : buffer.Length) * 8 - ((long)byteOffset * 8 + bitOffset);
            if (bits < 0 || (bits > 0 && bits > available))
            {
                throw new IndexOutOfRangeException("Cannot read " + bits + " bits from the data buffer");
            }
        }


        //============================================================
        public byte[] Read(int bits)
        {
            // Peeking moves only the peek cursor, skips the bounds check and returns the shared
            // zero array, so the real cursor stays where it was.
            if (peekEnabled)
            {
                if (isPacked)
                {
                    // Example: peek cursor at byte 5 bit 6 reading 11 bits gives byte 6 bit 9,
                    // which the carry below turns into byte 7 bit 1.
                    peekByteOffset += bits / 8;
                    peekBitOffset += bits % 8;
                    
                    if (peekBitOffset >= 8)
                    {
                        peekBitOffset -= 8;
                        peekByteOffset++;
                    }
                }
                else
                {
                    // Byte mode rounds up, so a 12-bit peek advances two bytes, the same as a real
                    // byte-mode read.
                    peekByteOffset += (bits / 8) + ((bits % 8) > 0 ? 1 : 0);
                }
                return emptyBytes;
            }
            else
            {
                if (isPacked)
                {
                    CheckRemainingBits(bits);
                    byte[] result = new byte[(bits / 8) + (((bits % 8) > 0) ? 1 : 0)];

                    int readPos = 0;
                    int writePos = 0;
                    for (int i = 0; i < bits; i++)
                    {
                        // Copies bit bitOffset of the current source byte into bit readPos of the
                        // current result byte. Reading 3 bits from bit 6 takes bits 6 and 7 of one
                        // byte and bit 0 of the next, landing in result bits 0, 1 and 2.
                        result[writePos] |= (byte)(((buffer[byteOffset] & (1 << bitOffset)) >> bitOffset) << readPos);
                        readPos++;
                        if (readPos >= 8)
                        {
                            writePos++;
                            readPos = 0;
                        }

                        bitOffset++;
                        if (bitOffset >= 8)
                        {
                            bitOffset = 0;
                            byteOffset++;
                        }
                    }
                    return result;
                }
                else
                {
                    CheckRemainingBits(bits);
                    int byteCount = (bits / 8) + (((bits % 8) > 0) ? 1 : 0);
                    // Byte mode ignores bitOffset and copies whole bytes, so a 12-bit read
                    // consumes 16 bits; when byte-aligned, this re-checks against the rounded-up
                    // 16 so the copy below stays inside the array.
                    if (bitOffset == 0 && (long)byteCount * 8 > bits)
                    {
                        CheckRemainingBits(byteCount * 8);
                    }
                    byte[] result = new byte[byteCount];
                    for (int i = 0; i < result.Length; i++)
                    {
                        result[i] = buffer[byteOffset++];
                    }
                    return result;
                }
            }
        }
    }
}
