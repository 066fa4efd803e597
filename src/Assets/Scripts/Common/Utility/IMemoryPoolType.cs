namespace Rugs.XNet.Utility
{
    // What a type kept in a MemoryPool gives the pool: new items, how many to make at first and per growth,
    // and a reset when an item is handed out.
    public interface IMemoryPoolType
    {
        object MemoryPoolNewItem();
        int MemoryPoolInitial();
        int MemoryPoolIncrement();
        /// <summary>
        /// Anything left on an item from its last use must be cleared here.
        /// </summary>
        void OnMemoryPoolAlloc();
    }
}
