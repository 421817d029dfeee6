/*
 * Turns SubRip subtitle text into an array of Subtitle objects. Parse uses one regex to find each
 * block made of an index line, a start --> end time line and the text, then passes each time
 * string to ParseTimeSpan. ParseTimeSpan reads hours, minutes, seconds and milliseconds into a
 * TimeSpan. Format or range errors there are logged and rethrown to the caller.
 */
using System;
using System.Text.RegularExpressions;
using UnityEngine;

namespace QuabeRex
{
	public static class SubRipParser
	{
		public static Subtitle[] Parse (string text)
		{
			if (text == null) {
				throw new ArgumentNullException ();
			}

			// The text is matched lazily up to the first blank line or the end of input. The Order
			// group is captured but never read.
			Regex subtitleRegex = new Regex(
				@"(?<Order>\d+)\r?\n(?<StartTime>(\d\d:){2}\d\d,\d{3}) --> (?<EndTime>(\d\d:){2}\d\d,\d{3})\r?\n(?<Text>(.|[\r?\n])+?(?=\r?\n\r?\n|$))");
			
			MatchCollection matchCollection = subtitleRegex.Matches (text);
			
			// There is one entry per match, so input with no matching blocks yields an empty
			// array.
			Subtitle[] subs = new Subtitle[matchCollection.Count];
			for (int i = 0; i < matchCollection.Count; i++) {
				Match match = matchCollection [i];
				subs [i] = new Subtitle();
				Subtitle sub = subs [i];
				if (match.Success) {
					sub.StartTime = ParseTimeSpan (match.Groups ["StartTime"].Value);
					sub.EndTime = ParseTimeSpan (match.Groups ["EndTime"].Value);
					sub.Text = match.Groups ["Text"].Value;
				}
			}
			return subs;
		}
		
		static TimeSpan ParseTimeSpan (string text)
		{
			try {
				Regex timeCodeRegex = new Regex(@"(?<Hours>\d\d):(?<Minutes>\d\d):(?<Seconds>\d\d),(?<Milliseconds>\d{3})");
				
				Match match = timeCodeRegex.Match (text);
				
				// Days are fixed at zero, so "01:02:03,450" gives 1 h 2 min 3.45 s.
				TimeSpan timeSpan = new TimeSpan (0,
                                  int.Parse (match.Groups ["Hours"].Value),
                                  int.Parse (match.Groups ["Minutes"].Value),
                                  int.Parse (match.Groups ["Seconds"].Value),
                                  int.Parse (match.Groups ["Milliseconds"].Value));
				
				return timeSpan;
			} catch (FormatException e) {
				Debug.LogError (string.Format (
					"SubRip Parse Error: \"{0}\" doesn't have valid format.\nDetails:\n{1}", text, e.Message));
				throw;
			} catch (OverflowException e) {
				Debug.LogError (string.Format (
					"SubRip Parse Error: \"{0}\" doesn't have valid range.\nDetails:\n{1}", text, e.Message));
				throw;
			}
		}
	}
}
