namespace Rugs.XNet.Utility
{
    public static class Prediction
    {
        // Returns the index of the oldest tick in this array. If they are the same, will return
        // the lowest index.
        public static int OldestTickIndex(int[] ticks, int size)
        {
            // Returns int.MaxValue when size is 0. Strict < keeps the lowest index among equal
            // ticks.
            int oldestTick = int.MaxValue;
            int oldestIndex = int.MaxValue;
            for (int i = 0; i < size; ++i)
            {
                int tickNumber = ticks[i];
                if (tickNumber < oldestTick)
                {
                    oldestTick = tickNumber;
                    oldestIndex = i;
                }
            }
            return oldestIndex;
        }

        /// <summary>
        /// Predict the specified f based on time values of the float array.
        /// </summary>
        /// <param name="f">F.</param>
        /// <param name="ticks">Ticks.</param>
        /// <param name="size">The size of the arrays, should be the same</param>
        /// <param name="firstIndex">The index containing the oldest data in both arrays</param>
        public static float Predict(float[] f, int[] ticks, int size, int firstIndex)
        {
            // Walks the samples from oldest to newest and sums each value step times its tick gap.
            // The sum is divided by size and added to the newest sample. Example: f {1,2,3}, ticks
            // {10,11,12}, firstIndex 0 gives gradient 2 and result 3 + 2/3.
            float weightedGradient = 0;
            for (int i = 0; i < size - 1; ++i)
            {
                int idx1 = (firstIndex + i) % size;                
                int idx2 = (firstIndex + 1 + i) % size;
                weightedGradient += (f[idx2] - f[idx1]) * (ticks[idx2] - ticks[idx1]);
            }
            // In ring order, the slot just before the oldest holds the newest sample. Index 0
            // wraps to size - 1.
            --firstIndex;
            if (firstIndex < 0)
            {
                firstIndex = size - 1;
            }
            return f[firstIndex % size] + (weightedGradient / size);

        }

        /// <summary>
        /// Predict the specified int based on time values of the array.
        /// </summary>
        /// <param name="i">The value/s to predict</param>
        /// <param name="ticks">Ticks.</param>
        /// <param name="size">Size.</param>
        /// <param name="firstIndex">The index containing the oldest data in both arrays</param>
        public static int Predict(int[] i, int[] ticks, int size, int firstIndex)
        {
            int weightedGradient = 0;
            for (int idx = 0; idx < size - 1; ++idx)
            {
                int idx1 = (firstIndex + idx) % size;                
                int idx2 = (firstIndex + 1 + idx) % size;
                weightedGradient += (i[idx2] - i[idx1]) * (ticks[idx2] - ticks[idx1]);
            }
            int lastIndex = firstIndex - 1;
            if (lastIndex < 0)
            {
                lastIndex = size - 1;
            }
            // Integer division truncates toward zero, so with gradient 2 and size 3 nothing is
            // added.
            return i[lastIndex % size] + (weightedGradient / size);            
        }
    }
}
