/*
 * Static helpers for enums and in-place shuffling. GetEnum scans the enum's names and returns the
 * boxed value or null on no match, while ParseEnum calls Enum.Parse with case ignored.
 * ShuffleArray and ShuffleList randomize an inclusive index range with UnityEngine.Random.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace QuabeRex.Utils {
    public class DataUtil {
        public DataUtil() {
        }

        public static object GetEnum(Type type, string value, bool ignoreCase = false) {
            int idx = -1;

            string[] strs = Enum.GetNames (type);
            for (int i = 0; i < strs.Length; i++) {
                // With ignoreCase both sides are lowered, so a null value throws here; without it
                // a null value matches nothing and null is returned.
                if (ignoreCase){
                    if (value.ToLower () == strs [i].ToLower ())
                    {
                        idx = i;
                        break;
                    }
                }
                else if (value == strs [i])
                {
                    idx = i;
                    break;
                }
            }

            if (idx >= 0){
                return Enum.Parse (type, strs [idx]);
            }

            return null;
        }

        public static void ShuffleArray<T>(T[] arr, int begin=0, int end=0xffffff) {
            if (arr == null || arr.Length < 2) { return; }
            if (begin >= arr.Length) { return; }
            // end is clamped to the last index; e.g. length 5 with begin 1 shuffles indices 1 to 4
            // and leaves index 0 in place.
            if (end >= arr.Length) { end = arr.Length-1; }

            for (int i = begin; i <= end; i++) {
                // The int overload of Random.Range excludes its upper bound, hence end + 1 so j
                // can equal end.
                int j = UnityEngine.Random.Range(i, end + 1);
                T tmp = arr[i];
                arr[i] = arr[j];
                arr[j] = tmp;
            }
        }

        public static void ShuffleList<T>(List<T> list, int begin=0, int end=0x7fffffff) {
            if (list == null || list.Count < 2) { return; }
            if (begin >= list.Count) { return; }
            if (end >= list.Count) { end = list.Count-1; }

            for (int i = begin; i <= end; i++) {
                int j = UnityEngine.Random.Range(i, end + 1);
                T tmp = list[i];
                list[i] = list[j];
                list[j] = tmp;
            }
        }

        public static T ParseEnum<T>(string value)
        {
            // Unknown names make Enum.Parse throw rather than return a default.
            return (T)Enum.Parse (typeof(T), value, true);
        }
    }
}
