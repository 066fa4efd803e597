using Rugs.XNet;


namespace Rugs.XNet.Utility
{
  public class MessagePool : CircularPool<NetMessage>
  {
    private int numMessageWritten = 0;

    public MessagePool() {}

    public int GetNumMessagesWritten()
    {
      int numWritten = numMessageWritten;
      numMessageWritten = 0;
      return numWritten;
    }

    public bool PackData(PackedBitWriter pbw, bool keepPackets, bool freeMemory)
    {
      bool bufferFull = false;
      
      lock (messageList)
      {
        int tmp = start;
        int arrayLen = messageList.Length;

        int index2 = start;
        while (!bufferFull && index2 != index)
        {
          // Save current position (peek)
          pbw.Peek( true );

          // Skip Message stacking
          messageList[index2].SerialiseHeader( pbw );
          messageList[index2].Serialise( pbw );

          if (pbw.GetPositionInBits() >= pbw.GetLengthInBits(false))
          {
            pbw.Peek( false ); // Don't consume here
            bufferFull = true;
          }

          if (!bufferFull)
          {
            pbw.Peek( false ); // Don't consume here, message is already sent

            messageList[index2].SerialiseHeader(pbw);
            messageList[index2].Serialise(pbw);
            
            // By default MessagePool doesn't keep any packets.
            // We could pack all messages into one super-packets and
            // resend unconfirmed packets if we wanted to!
            if( keepPackets == false )
            {
              if (freeMemory)
              {
                MemoryPoolManager.Free(messageList[index2]);
              }

              messageList[index2] = null;
            }

            index2 = (index2 + 1) % arrayLen;
            ++numMessageWritten;
          }
        } // End of while

        if( keepPackets == false )
        {
          used = index2;
        }
      } // End of lock

      return !bufferFull;
    } // End of function PackData
  } // End of class MessagePool
} // End of namespace Rugs.XNet.Utility
