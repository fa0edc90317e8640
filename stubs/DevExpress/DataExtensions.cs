// Stand-in for DevExpress's data extensions: FindIndex on any list, as List<T> has it.
using System;
using System.Collections.Generic;

namespace DevExpress.Data.Extensions
{
    public static class DataExtensions
    {
        /// <summary>
        /// Index of the first item that matches, or -1.
        /// </summary>
        public static int FindIndex<T>(this IList<T> source, Predicate<T> match)
        {
            for (int i = 0; i < source.Count; i++)
            {
                if (match(source[i]))
                {
                    return i;
                }
            }
            return -1;
        }
    }
}
