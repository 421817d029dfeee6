/*
 * Holds one subtitle cue: its text and the window, as start and end times, in which it is shown.
 */
using System;

namespace QuabeRex
{
	public class Subtitle
	{
		public TimeSpan StartTime { get; set; }

		public TimeSpan EndTime { get; set; }

		public string Text { get; set; }
	}
}
