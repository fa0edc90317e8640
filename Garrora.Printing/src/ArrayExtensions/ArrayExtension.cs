/*
 * Visits every element of an array of any rank, handing the array and the current index vector to
 * a callback; ArrayTraverse holds that vector and advances it by one element on each Step.
 */
using System;
using static ArrayExtensions.ArrayExtensions;

namespace ArrayExtensions
{
    public static class ArrayExtensions
    {
        public static void ForEach(this Array array, Action<Array, int[]> action)
        {
            if (array.LongLength == 0) return;
            ArrayTraverse walker = new ArrayTraverse(array);
            // Position is one shared array that is updated in place, so a callback must copy it to
            // keep an index beyond its own call.
            do action(array, walker.Position);
            while (walker.Step());
        }
    }

    internal class ArrayTraverse
    {
        public int[] Position;
        private int[] maxLengths;

        public ArrayTraverse(Array array)
        {
            maxLengths = new int[array.Rank];
            for (int i = 0; i < array.Rank; ++i)
            {
                maxLengths[i] = array.GetLength(i) - 1;
            }
            Position = new int[array.Rank];
        }

        public bool Step()
        {
            for (int i = 0; i < Position.Length; ++i)
            {
                // Dimension 0 varies fastest, so a 2x3 array yields
                // [0,0],[1,0],[0,1],[1,1],[0,2],[1,2].
                if (Position[i] < maxLengths[i])
                {
                    Position[i]++;
                    for (int j = 0; j < i; j++)
                    {
                        Position[j] = 0;
                    }
                    return true;
                }
            }
            return false;
        }
    }

}
