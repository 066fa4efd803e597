using Rugs.XNet;

namespace Rugs.XNet.Utility
{
  public class MessageBuffer<T>
  {
    #region MessageIndex
    class MessageIndex
    {
      public uint sequence;
      public T message;

      public MessageIndex()
      {
      }

      public void Reset()
      {
        sequence = 0xFFFFFFFF; // Reserved
        message = default(T);
      }
    }
    #endregion MessageIndex

    public MessageBuffer( int poolSize )
    {
      messageList = new MessageIndex[ poolSize ];

      for( int i = 0; i < poolSize; ++i )
      {
        messageList[ i ] = new MessageIndex();
        messageList[ i ].Reset();
      }
    } // End of function MessageBuffer

    public void Add( ushort sequence, T value )
    {
      uint indexFree = FindFreeIndex();

      messageList[indexFree].sequence = sequence;
      messageList[indexFree].message = value;
    } // End of function Add

    public int GetFirstSequenceIndex()
    {
      return FindOldestSequenceIndex();
    }

    public int GetNextSequence(int lastSequenceIndex)
    {
      return FindOldestSequenceIndex( lastSequenceIndex );
    }

    public void GetMessage(int sequenceIndex, ref uint sequence, ref T message)
    {
      sequence = messageList[sequenceIndex].sequence;
      message =  messageList[sequenceIndex].message;
    }

    public int GetNumEntries()
    {
      int numMessages = 0;

      for( int i = 0; i < messageList.Length; ++i )
      {
        if( messageList[i].message != null ) { ++numMessages; }
      }

      return numMessages;
    }

    public void RemoveLast()
    {
      uint indexOldest = FindOldestValidIndex();

      messageList[indexOldest].Reset();
    }

    public void ClearAll()
    {
      for( int i = 0; i < messageList.Length; ++i )
      {
        messageList[i].Reset();
      }
    } // End of function ClearAll

    #region Protected Functions
    private uint FindFreeIndex()
    {
      uint oldestSequence = 0xFFFFFFFF; // Highest number - will be overwritten
      uint oldestIndex = 0;
      
      for( uint i = 0; i < messageList.Length; ++i )
      {
        // If there is a free block via sequence - use it
        if( messageList[i].sequence == 0xFFFFFFFF)
        {
          oldestIndex = i;
          break;
        }

        if( messageList[i].sequence < oldestSequence )
        {
          oldestSequence = messageList[i].sequence;
          oldestIndex = i;
        }
        
      }
      return oldestIndex;
    } // End of function FindFreeIndex

    // Find the oldest message to pop
    private uint FindOldestValidIndex()
    {
      uint oldestSequence = 0xFFFFFFFF; // Marker that we have found no packets yet
      uint oldestIndex = 0;

      for( uint i = 0; i < messageList.Length; ++i )
      {
        // Empty Sequence, ignore - always
        if( messageList[i].sequence == 0xFFFFFFFF )
        {
          continue;
        }

        if( messageList[i].sequence < oldestSequence )
        {
          oldestSequence = messageList[i].sequence;
          oldestIndex = i;
        }
      }
      return oldestIndex;
    } // End of function FindOldestValidIndex

    // Find the oldest sequence after the specified index
    private int FindOldestSequenceIndex(int lastSequenceIndex=-1)
    {
      uint oldestSequence = 0xFFFFFFFF; // Marker that we have found no packets yet
      int oldestIndex = 0;

      int lastSequence = (int) (lastSequenceIndex != -1 ? messageList[lastSequenceIndex].sequence : 0xFFFFFFFF);

      for( int i = 0; i < messageList.Length; ++i )
      {
        if (messageList[i] == null)
        {
          continue;
        }

        // Empty Sequence, ignore - always
        if( messageList[i].sequence > lastSequence && messageList[i].sequence < oldestSequence )
        {
          oldestSequence = messageList[i].sequence;
          
          oldestIndex = i;
        }
      }
      
      return oldestIndex;
    }
    #endregion Protected Functions

    MessageIndex[] messageList;
  } // End of class MessageBuffer
} // End of namespace Rugs.XNet.Utility
