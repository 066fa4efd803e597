/*
 * Records packet buffers with timestamps into a fixed ring of entries, plays them back by time
 * window, and saves or loads them as a file under the persistent data path. Init sizes the ring
 * and must come before Add, GetData and Save; Load calls it itself. Switching ModeStatus to
 * kRecording wipes the ring, Add only stores while recording, and the Get methods only return data
 * while playing. Recording wraps by overwriting the oldest slot, so at most maxEntries packets are
 * kept.
 */
using System;
using System.IO;
using UnityEngine;

using Rugs.XNet.Matchmaking;
using Rugs.XNet.Utility;


namespace Rugs.XNet.Utility
{
    public class PacketRecorder
    {
        public class RecordEntry
        {
            public float time;

            public byte[] buffer;
            public int bufSize;

            public RecordEntry() { }

            public void Reset()
            {
                time = 0;
                buffer = null;
                bufSize = 0;
            }

            /// <summary>
            /// Layout per entry is a 32-bit time, a 32-bit byte length (0 when buffer is null), the
            /// bytes themselves, then the 32-bit bufSize; Deserialise must read in exactly this
            /// order.
            /// </summary>
            public void Serialise( PackedBitWriter pbw )
            {
                pbw.Write( time, 32 );
                pbw.Write( (buffer == null) ? 0 : buffer.Length, 32 );
                if (buffer != null)
                {
                    pbw.Write( buffer, buffer.Length * 8 );
                }
                pbw.Write( bufSize, 32 );
            }

            public void Deserialise( PackedBitReader pbr )
            {
                time = pbr.ReadFloat( 32 );
                int bufLen = pbr.ReadInt( 32 );
                // A zero length leaves buffer untouched, so an entry written with a null buffer
                // loads back as whatever it held before, which is null straight after Init.
                if (bufLen > 0)
                {
                    buffer = pbr.ReadBytes( bufLen );
                }
                bufSize = pbr.ReadInt( 32 );
            }
        }

        public enum Mode
        {
            kNone = 0,
            kRecording,
            kPlaying
        }


        private Mode mode;
        private RecordEntry[] buffer = null;
        private int maxEntries;
        /// <summary>
        /// Next slot that Add writes; once the ring has wrapped it is also the oldest entry, which
        /// is where GetData starts its scan.
        /// </summary>
        private int current;

        private const int MAX_BUFFER = 1048576; // 1MB

        public PacketRecorder()
        {}

        public void Init( int maxPackets )
        {
            maxEntries = maxPackets;

            buffer = new RecordEntry[ maxEntries ];
            for (int i = 0; i < maxEntries; i++)
            {
                buffer[ i ] = new RecordEntry();
            }
        }


        public Mode ModeStatus
        {
            get => mode;
            set
            {
                if (mode != value)
                {
                    // Changed
                    mode = value;
                    if (mode == Mode.kRecording)
                    {
                        ClearAll();
                    }
                }
            }
        }


        public bool Add( float time, Player player, byte[] data, int size )
        {
            if (mode == Mode.kRecording)
            {
                buffer[ current ].time = time;
                // We ignore player.
                player = null;
                // Only the array reference is stored, so the caller must not reuse or change that
                // array while it is still needed for playback or saving.
                buffer[current].buffer = data;
                buffer[current].bufSize = size;

                // Example with maxEntries 4: writes go to slots 0, 1, 2, 3 and the fifth write
                // lands in slot 0 again.
                current = (current + 1) % maxEntries;

                return true;
            }

            return false;
        }


        /// <summary>
        /// Counts entries whose time lies in the half-open window (lastTime, newTime]. Slots never
        /// written keep time 0, so they are counted only when lastTime is below zero and newTime is
        /// at least zero.
        /// </summary>
        public int GetDataCount( float lastTime, float newTime )
        {
            int count = 0;

            if (mode == Mode.kPlaying)
            {
                for (int i = 0; i < buffer.Length; i++)
                {
                    if (buffer[ i ].time > lastTime && buffer[ i ].time <= newTime)
                    {
                        count++;
                    }
                }
            }

            return count;
        }


        /// <summary>
        /// Returns the index-th entry, in ring order starting from current, whose time is after
        /// lastTime; unlike GetDataCount it applies no upper time bound. Example: with 4 slots and
        /// current 2 the scan order is 2, 3, 0, 1. Returns false with all outputs cleared when not
        /// playing or when fewer than index+1 entries match.
        /// </summary>
        public bool GetData( float lastTime, uint index, ref Player player, ref byte[] data, ref int size )
        {
            player = null;
            data = null;
            size = 0;

            if (mode == Mode.kPlaying)
            {
                uint found = 0;
                for (int n = 0; n < buffer.Length; n++)
                {
                    int start = (current + n) % buffer.Length;
                    if (buffer[ start ].time > lastTime)
                    {
                        if (found == index)
                        {
                            player = null;
                            data = buffer[ start ].buffer;
                            size = buffer[ start ].bufSize;

                            return true;
                        }
                        found++;
                    }
                }
            }

            return false;
        }


        public void ClearAll()
        {
            current = 0;

            for (int i = 0; i < maxEntries; i++)
            {
                buffer[ i ].Reset();
            }
        }


        public bool Save( string filename )
        {
            try
            {
                // The name is concatenated directly onto the persistent data path, so it needs its
                // own leading separator.
                FileStream fs = new FileStream( Application.persistentDataPath + filename, FileMode.Create );
                if (fs == null) return false;

                PackedBitWriter pbw = new PackedBitWriter( MAX_BUFFER );

                pbw.Write( maxEntries, 32 );
                for (int i = 0; i < maxEntries; i++)
                {
                    buffer[ i ].Serialise( pbw );
                }

                byte[] outputBuffer = pbw.GetBuffer();
                fs.Write( outputBuffer, 0, outputBuffer.Length );
                fs.Close();
            }
            catch (Exception)
            {
                return false;
            }

            return true;
        }


        public bool Load( string filename )
        {
            try
            {
                FileStream fs = new FileStream( Application.persistentDataPath + filename, FileMode.Open );
                if (fs == null) return false;

                // The whole file is read into a fixed 1 MB array with a single Read call, so the
                // file has to fit in it. This local array hides the field, which is why the loop
                // below uses this.buffer.
                byte[] buffer = new byte[ MAX_BUFFER ];
                fs.Read( buffer, 0, buffer.Length );
                fs.Close();

                PackedBitReader pbr = new PackedBitReader( buffer );

                maxEntries = pbr.ReadInt( 32 );

                // Init replaces every entry with a fresh one before the entries are deserialised
                // into.
                Init( maxEntries );

                for (int i = 0; i < maxEntries; i++)
                {
                    this.buffer[ i ].Deserialise( pbr );
                }
            }
            catch (Exception)
            {
                return false;
            }

            return true;
        }
    }
}
