using UnityEngine;
using System.Text;
using System.Collections.Generic;

public class TimeToStringUtil : MonoBehaviour 
{
	/// <summary>
	/// Fixed templates. The separators never change, only the digit slots are overwritten, and
	/// ToString copies the result out.
	/// </summary>
	static StringBuilder timeStringBuilderHHMMSS = new StringBuilder("00:00:00");
	static StringBuilder timeStringBuilderMMSS = new StringBuilder("00:00");
	static StringBuilder timeStringBuilderMMSSZZ = new StringBuilder("00:00.00");
	static char[] numbers = new char[] { '0', '1', '2', '3', '4', '5', '6', '7', '8', '9' };

	/// <summary>
	/// Keyed on the exact float value. Each distinct input is formatted once, and its entry is
	/// never removed.
	/// </summary>
	private static Dictionary<float, string> MMSSCache = new Dictionary<float, string>();
	private static Dictionary<float, string> MMSSZZCache = new Dictionary<float, string>();
	private static Dictionary<float, string> HHMMSSCache = new Dictionary<float, string>();

	private static string cachedHoursString;
	private static string cachedMinutesString;
	private static string cachedSecondsString;

	/// <summary>
	/// Shared by all three methods. Each method refreshes a digit string whenever its value
	/// differs, so the cached strings always match these values. -1 forces formatting on the first
	/// call.
	/// </summary>
	private static int previousHours = -1;
	private static int previousMinutes = -1;
	private static int previousSeconds = -1;

	/// <summary>
	/// At least two digits, zero-padded, so 5 becomes "05".
	/// </summary>
	const string D2 = "D2";

	///<summary>
	///Converts seconds to a string representing minutes and seconds.
	///</summary>
	///<param name="timeInSeconds">Time in seconds to convert to a string.</param>
	///<returns>The string version of the time in seconds in minutes, seconds.</returns>
	public static string SecondsToStringMMSS(float timeInSeconds)
	{
		if(timeInSeconds < 0)
		{
			// negative times are not accounted for in this string conversion code
			timeInSeconds = 0;
		}

		string time = string.Empty;

		if(MMSSCache.TryGetValue(timeInSeconds, out time))
		{
			return time;
		}

		// For example, 125.9 gives minutes 2 and seconds 5, so "02:05". Fractions are dropped, not
		// rounded.
		int minutes = (int)(timeInSeconds / 60f);
		int seconds = (int)timeInSeconds % 60;

		if(previousSeconds != seconds)
		{
			previousSeconds = seconds;
			cachedSecondsString = previousSeconds.ToString (D2);
		}

		if(previousMinutes != minutes)
		{
			previousMinutes = minutes;
			cachedMinutesString = previousMinutes.ToString (D2);
		}

		timeStringBuilderMMSS [0] = cachedMinutesString [0];
		timeStringBuilderMMSS [1] = cachedMinutesString [1];
		timeStringBuilderMMSS [3] = cachedSecondsString [0];
		timeStringBuilderMMSS [4] = cachedSecondsString [1];
		time = timeStringBuilderMMSS.ToString ();
		MMSSCache.Add (timeInSeconds, time);

		return time;
	}

	///<summary>
	///Converts seconds to a string representing minutes, seconds and hundredths.
	///</summary>
	///<param name="timeInSeconds">Time in seconds to convert to a string.</param>
	///<returns>The string version of the time in seconds in minutes, seconds, hundredths.</returns>
	public static string SecondsToStringMMSSZZ(float timeInSeconds)
	{
		if(timeInSeconds < 0)
		{
			// negative times are not accounted for in this string conversion code
			timeInSeconds = 0;
		}

		string time = string.Empty;

		if (MMSSZZCache.TryGetValue (timeInSeconds, out time))
		{
			return time;
		}

		int minutes = (int)(timeInSeconds / 60f);
		int seconds = (int)timeInSeconds % 60;
		// For example, 65.25 gives 6525 % 100 = 25, so the result is "01:05.25".
		int hundredths = (int)(timeInSeconds * 100f) % 100; // trim off seconds only leave fraction, shift up 2

		if (hundredths < 0)
		{
			hundredths = 0;
		}

		int singleTens = hundredths / 10;
		int singleOnes = hundredths % 10;

		if(previousSeconds != seconds)
		{
			previousSeconds = seconds;
			cachedSecondsString = previousSeconds.ToString(D2);
		}

		if(previousMinutes != minutes)
		{
			previousMinutes = minutes;
			cachedMinutesString = previousMinutes.ToString (D2);
		}

		timeStringBuilderMMSSZZ [0] = cachedMinutesString [0];
		timeStringBuilderMMSSZZ [1] = cachedMinutesString [1];
		timeStringBuilderMMSSZZ [3] = cachedSecondsString [0];
		timeStringBuilderMMSSZZ [4] = cachedSecondsString [1];
		// Digits are taken from the table, so no ToString call is needed for the hundredths.
		timeStringBuilderMMSSZZ [6] = numbers[singleTens];
		timeStringBuilderMMSSZZ [7] = numbers[singleOnes];

		time = timeStringBuilderMMSSZZ.ToString ();
		MMSSZZCache.Add (timeInSeconds, time);

		return time;
	}

	///<summary>
	///Converts seconds to a string representing hours, minutes, and seconds.
	///</summary>
	///<param name="timeInSeconds">Time in seconds to convert to a string.</param>
	///<returns>The string version of the time in seconds in hours, minutes, seconds.</returns>
	public static string SecondsToStringHHMMSS(float timeInSeconds)
	{
		if(timeInSeconds < 0)
		{
			// negative times are not accounted for in this string conversion code
			timeInSeconds = 0;
		}

		string time = string.Empty;

		if(HHMMSSCache.TryGetValue(timeInSeconds, out time))
		{
			return time;
		}

		// For example, 3725 gives seconds 5 and minutes 62, which becomes hours 1 and minutes 2,
		// so "01:02:05".
		int seconds = (int)timeInSeconds % 60;
		int minutes = (int)(timeInSeconds / 60f);
		int hours = (int)(minutes / 60f);
		minutes = minutes % 60;

		if(previousSeconds != seconds)
		{
			previousSeconds = seconds;
			cachedSecondsString = previousSeconds.ToString(D2);
		}

		if(previousMinutes != minutes)
		{
			previousMinutes = minutes;
			cachedMinutesString = previousMinutes.ToString (D2);
		}

		if(previousHours != hours)
		{
			previousHours = hours;
			cachedHoursString = previousHours.ToString (D2);
		}

		timeStringBuilderHHMMSS [0] = cachedHoursString [0];
		timeStringBuilderHHMMSS [1] = cachedHoursString [1];
		timeStringBuilderHHMMSS [3] = cachedMinutesString [0];
		timeStringBuilderHHMMSS [4] = cachedMinutesString [1];
		timeStringBuilderHHMMSS [6] = cachedSecondsString [0];
		timeStringBuilderHHMMSS [7] = cachedSecondsString [1];

		time = timeStringBuilderHHMMSS.ToString ();

		HHMMSSCache.Add (timeInSeconds, time);

		return time;
	}
}
