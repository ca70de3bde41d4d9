using UnityEngine;
using System;
using System.Security.Cryptography;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;


using CodeStage.AntiCheat.ObscuredTypes;

namespace StringExt
{
	/// <summary>
	/// Ordinal, character-by-character checks. A null str returns false, and an empty pattern
	/// returns true.
	/// </summary>
	public static class StringUtil
	{
		/// <summary>
		/// Checks if a string starts with another string.  Use this instead of string.StartsWith, which allocates memory to be its true self (unlike the important fact that this guy does not)
		/// Is Case Sensitive.
		/// </summary>
		/// <returns>True if string starts with "<paramref name="startsWith"/>", False if not</returns>
		/// <param name="str">String.</param>
		/// <param name="startsWith">Starts with.</param>
		public static bool StartsWithFast(this string str, string startsWith)
		{
			// validate null pointers
			if(str == null)
			{
				return false;
			}

			// if it's just plane impossible for it to be startsWith
			int startLength = startsWith.Length;
			// This also keeps every index used in the loop inside str.
			if(str.Length < startLength)
			{
				return false;
			}

			// if it contains a different letter at an index, it's not startsWith
			for(int i = 0; i < startLength; i++)
			{
				if(str[i] != startsWith[i])
				{
					return false;
				}
			}

			return true;
		}

		/// <summary>
		/// Checks if a string starts with another string.  Use this instead of string.StartsWith, which allocates memory to be its true self (unlike the important fact that this guy does not)
		/// </summary>
		/// <returns>True if string starts with "<paramref name="startsWith"/>", False if not</returns>
		/// <param name="str">String.</param>
		/// <param name="startsWith">Starts with.</param>
		/// <param name="ignoreCase">If ignoring case</param>
		public static bool StartsWithFast(this string str, string startsWith, bool ignoreCase)
		{
			// validate null pointers
			if(str == null)
			{
				return false;
			}

			int startLength = startsWith.Length;
			// if it's just plane impossible for it to be startsWith
			if(str.Length < startLength)
			{
				return false;
			}

			string strNew;
			if(ignoreCase)
			{
				// ToUpper uses the current culture and builds new strings for both sides before
				// the compare.
				strNew = str.ToUpper();
				startsWith = startsWith.ToUpper();
			}
			else
			{
				strNew = str;
			}
				
			// if it contains a different letter at an index, it's not startsWith
			for(int i = 0; i < startLength; i++)
			{
				if(strNew[i] != startsWith[i])
				{
					return false;
				}
			}

			return true;
		}

		/// <summary>
		/// Checks if a string ends with another string.  Use this instead of string.EndsWith, which allocates memory to be its true self (unlike the important fact that this guy does not)
		/// </summary>
		/// <returns>True if string ends with "<paramref name="endsWith"/>", False if not</returns>
		/// <param name="str">String.</param>
		/// <param name="endsWith">ends with.</param>
		public static bool EndsWithFast(this string str, string endsWith)
		{
			// validate null pointers
			if(str == null)
			{
				return false;
			}
				
			// if it's just plane impossible for it to be endsWith
			int endLength = endsWith.Length-1;
			int strLength = str.Length-1;
			// This works the same as comparing lengths. An empty endsWith gives -1 and skips the
			// loop.
			if(strLength < endLength)
			{
				return false;
			}

			// if it contains a different letter at an index, it's not endsWith
			while(endLength >= 0)
			{
				if(str[strLength] != endsWith[endLength])
				{
					return false;
				}

				strLength--;
				endLength--;
			}

			return true;
		}

		/// <summary>
		/// Checks if a string ends with another string.  Use this instead of string.EndsWith, which allocates memory to be its true self (unlike the important fact that this guy does not)
		/// </summary>
		/// <returns>True if string ends with "<paramref name="endsWith"/>", False if not</returns>
		/// <param name="str">String.</param>
		/// <param name="endsWith">Ends with.</param>
		/// <param name="ignoreCase">If ignoring case.</param>
		public static bool EndsWithFast(this string str, string endsWith, bool ignoreCase)
		{
			// validate null pointers
			if(str == null)
			{
				return false;
			}

			// These are last indices, as in the overload above.
			int endLength = endsWith.Length-1;
			int strLength = str.Length-1;

			// if it's just plane impossible for it to be endsWith
			if(strLength < endLength)
			{
				return false;
			}

			string strNew;
			if(ignoreCase)
			{
				// Both sides are uppercased with the current culture before the backward compare.
				strNew = str.ToUpper();
				endsWith = endsWith.ToUpper();
			}
			else
			{
				strNew = str;
			}

			// if it contains a different letter at an index, it's not endsWith
			while(endLength >= 0)
			{
				if(strNew[strLength] != endsWith[endLength])
				{
					return false;
				}

				strLength--;
				endLength--;
			}

			return true;
		}
	}

	public static class ObscuredStringUtil
	{
		/// <see cref="StringUtil.StartsWithFast(string, string)"/>
		public static bool StartsWithFast(this ObscuredString str, string startsWith)
		{
			// The implicit conversion yields the plain string, and the string overload does the
			// check.
			string stringVal = str;
			return StringUtil.StartsWithFast(stringVal, startsWith);
		}

		/// <see cref="StringUtil.StartsWithFast(string, string, bool)"/>
		public static bool StartsWithFast(this ObscuredString str, string startsWith, bool ignoreCase)
		{
			string stringVal = str;
			return StringUtil.StartsWithFast(stringVal, startsWith, ignoreCase);
		}

		/// <see cref="StringUtil.EndsWithFast(string, string)"/>
		public static bool EndsWithFast(this ObscuredString str, string endsWith)
		{
			string stringVal = str;
			return StringUtil.EndsWithFast(stringVal, endsWith);
		}

		/// <see cref="StringUtil.EndsWithFast(string, string, bool)"/>
		public static bool EndsWithFast(this ObscuredString str, string endsWith, bool ignoreCase)
		{
			string stringVal = str;
			return StringUtil.EndsWithFast(stringVal, endsWith, ignoreCase);
		}
	}
}
