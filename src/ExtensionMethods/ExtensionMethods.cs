/*
 * Generic helpers written as extension methods. They split a list into chunks and check list
 * bounds, parse integers from a delimited string, join an array into one string, read a 4x4 matrix
 * as three axes plus a position, and do small vector and quaternion arithmetic. Each class stands
 * alone; the only shared use is that the matrix debug drawing calls the axis and position readers.
 * No method keeps state between calls.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Text;

namespace ExtensionMethods
{
    public static class ListExtension
    {
        /// <summary>
        /// Splits source into consecutive lists of chunkSize items, with the last list holding the
        /// rest. i counts the items in the current chunk. When it reaches chunkSize, the chunk is
        /// stored before the new item is added, and i restarts at 1 for that item. Example: [a,b,c]
        /// with size 2 gives [[a,b],[c]]. An empty source gives one empty chunk, because the final
        /// chunk is always added.
        /// </summary>
        public static List<List<T>> ChunkBy<T>(this List<T> source, int chunkSize)
        {
            List<List<T>> chunks = new List<List<T>>();
            int i = 0;
            List<T> chunk = new List<T>();

            foreach (var item in source)
            {
                if (i++ == chunkSize)
                {
                    chunks.Add(chunk);
                    chunk = new List<T>();
                    i = 1;
                }

                chunk.Add(item);
            }

            chunks.Add(chunk);

            return chunks;
        }

        /// <summary>
        /// Checks if a value for the provided index is available
        /// </summary>
        public static bool IsInRange<T>(this List<T> source, int index)
        {
            return index < source.Count && index >= 0;
        }
    }
    public static class StringExtension
    {
        ///<summary>
        ///Converts a string seperated by commas into an int[].
        ///</summary>
        ///<param name="curString">The string to convert</param>
        ///<param name="delimiter">The character used as a delimiter</param>
        ///<return>Integer array filled with the decoded values</return>
        ///<note>Will also parse spaces between commas.</note>
        public static int[] ToIntArray(this string curString, string delimiter)
        {
            if (string.IsNullOrEmpty(curString))
            {
                return new int[] { };
            }

            List<int> intVals = new List<int>();

            // All spaces are stripped before splitting, empty pieces are dropped and unparsable
            // pieces are skipped, so "1, 2,,x,3" with "," gives [1,2,3].
            curString = curString.Replace(" ", string.Empty);

            string[] curVals = curString.Split(new string[] { delimiter }, System.StringSplitOptions.RemoveEmptyEntries);
            for (int i = 0; i < curVals.Length; i++)
            {
                int value = 0;

                if (!int.TryParse(curVals[i], out value))
                {
                    continue;
                };

                intVals.Add(value);
            }

            return intVals.ToArray();
        }
    }
    public static class ArrayExtension
    {
        /// <summary>
        /// Join elements of an array together separated by a delimiter
        /// </summary>
        /// <param name="delimiter">char to be inserted between string elements</param>
        public static string ToStringNonLinq<T>(this T[] array, string delimiter)
        {
            if (array != null)
            {
                if (array.Length > 0)
                {
                    //Join the elements
                    StringBuilder sb = new StringBuilder();
                    // The first element goes in without a delimiter and every later element is
                    // preceded by one, so [1,2,3] with ", " gives "1, 2, 3". Elements are appended
                    // through their ToString.
                    sb.Append(array[0]);

                    for (int i = 1; i < array.Length; i++)
                    {
                        sb.Append(delimiter);
                        sb.Append(array[i]);
                    }

                    return sb.ToString();
                }
                else
                {
                    return string.Empty; //The array was empty, so return an empty string
                }

            }
            else
            {
                return null;
            }
        }
    }
    public static class MatrixExtension
    {
        /// Transformation tool extensions for 4x4 Matrices
        public static Vector3 Tangent(this Matrix4x4 m)
        {
            // Column 0 holds the transformed x axis; converting the Vector4 column to Vector3
            // drops its w.
            return m.GetColumn(0);
        }

        public static Vector3 Normal(this Matrix4x4 m)
        {
            return m.GetColumn(1);
        }

        public static Vector3 Bitangent(this Matrix4x4 m)
        {
            return m.GetColumn(2);
        }

        public static Vector3 Point(this Matrix4x4 m)
        {
            // Column 3 is the translation, and it is used as the origin of the drawn axes.
            return m.GetColumn(3);
        }

        //Debug draw the frame of a transformation
        public static void DebugDraw(this Matrix4x4 m, float size = 1f, float duration = 0f, bool depthTest = true)
        {
            // Each axis is drawn from the position and scaled by size, in red, green and blue for
            // columns 0, 1 and 2.
            Debug.DrawRay(m.Point(), m.Tangent() * size, Color.red, duration, depthTest);
            Debug.DrawRay(m.Point(), m.Normal() * size, Color.green, duration, depthTest);
            Debug.DrawRay(m.Point(), m.Bitangent() * size, Color.blue, duration, depthTest);
        }


        public static Matrix4x4 Lerp(this Matrix4x4 m, Matrix4x4 n, float t)
        {
            var q = Matrix4x4.zero;

            for (var i = 0; i < 16; i++)
            {
                // Blends all 16 elements independently through the matrix's flat index, so t = 0
                // returns m and t = 1 returns n. t is not clamped, so values outside 0 to 1
                // extrapolate.
                q[i] = n[i] * t + m[i] * (1 - t);
            }

            return q;
        }
    }
    public static class Vector3Extension
    {
        public static Vector3 Mul(this Vector3 a, Vector3 b)
        {
            return new Vector3(a.x * b.x, a.y * b.y, a.z * b.z);
        }

        public static Quaternion Quaternion(this Vector3 a)
        {
            return new Quaternion() { x = Mathf.Sin(a.x), y = Mathf.Sin(a.y), z = Mathf.Sin(a.z), w = Mathf.Cos(a.magnitude) };
        }
    }
    public static class QuaternionExtension
    {
        public static void Normalize(this ref Quaternion m)
        {
            // Divides each component by the four-component length in place through the ref
            // receiver, so the caller's quaternion changes. A length of zero leaves NaN
            // components.
            float nor = Mathf.Sqrt(m.x * m.x + m.y * m.y + m.z * m.z + m.w * m.w);
            m.x = m.x / nor;
            m.y = m.y / nor;
            m.z = m.z / nor;
            m.w = m.w / nor;
        }

        public static Vector3 AngularMomentum(this Quaternion m)
        {
            // Mathf.Asin returns NaN for inputs outside -1 to 1; the components of a unit
            // quaternion stay within that range.
            return new Vector3() { x = Mathf.Asin(m.x), y = Mathf.Asin(m.y), z = Mathf.Asin(m.z) };
        }


    }
}
