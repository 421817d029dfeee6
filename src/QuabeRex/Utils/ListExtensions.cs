using System.Collections.Generic;

namespace QuabeRex.Utils
{
    /// <summary>
    /// Shuffles for lists, called as list.ShuffleList() and list.RandomShuffle().
    /// </summary>
    public static class ListExtensions
    {
        /// <summary>
        /// The same shuffle as DataUtil.ShuffleList over the whole list.
        /// </summary>
        public static void ShuffleList<T>(this List<T> list)
        {
            DataUtil.ShuffleList(list);
        }

        /// <summary>
        /// Fisher-Yates shuffle: every order of the list is equally likely.
        /// </summary>
        public static void RandomShuffle<T>(this List<T> list)
        {
            if (list == null) return;
            for (int i = list.Count - 1; i > 0; i--)
            {
                int j = UnityEngine.Random.Range(0, i + 1);
                T tmp = list[i];
                list[i] = list[j];
                list[j] = tmp;
            }
        }
    }
}
