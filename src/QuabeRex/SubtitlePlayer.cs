/*
 * Shows parsed SubRip subtitles in a UI Text component, timed from the call to Play. Play parses
 * the Subtitle string and resets the cue index. While playing, Update then walks the cues in
 * order, showing each one after its start and clearing it after its end. Once every cue has
 * passed, the player stops itself.
 */
using UnityEngine;
using UnityEngine.UI;

namespace QuabeRex
{
	public class SubtitlePlayer : MonoBehaviour 
	{
		private enum State
		{
			Playing,
			Paused,
			Stopped
		}

		[Tooltip("Text component to display subtitle.")]
		[SerializeField]
		Text _text;

		State _state = State.Stopped;
		float _startTime;
		Subtitle[] _subs;
		int _cur;


		/// <summary>
		/// Raw SubRip text, which must be set before Play because Play parses it.
		/// </summary>
		public string Subtitle { get; set; }

		public void Play()
		{
			_text.text = string.Empty;
			_startTime = Time.time;
			_subs = SubRipParser.Parse (Subtitle);
			_cur = 0;
			_state = State.Playing;
		}

		public void Pause()
		{
			_state = State.Paused;
		}

		public void UnPause()
		{
			if (_state == State.Paused) {
				_state = State.Playing;
			}
		}

		public void Stop()
		{
			_state = State.Stopped;
		}

		void Update()
		{
			if (_state != State.Playing) {
				return;
			}
			
			float curTime = Time.time - _startTime;

			if (_cur < _subs.Length) {

				Subtitle sub = _subs [_cur];
				
				// Only the current cue is checked each frame. A cue from 1 s to 3 s shows at 1.2
				// s, and at 3.1 s it is cleared and the index moves to the next cue.
				if (curTime > sub.EndTime.TotalSeconds) {
					_text.text = string.Empty;
					_cur++;
				}
				else if (curTime > sub.StartTime.TotalSeconds) {
					_text.text = sub.Text;
				}

			}
			else {
				_state = State.Stopped;
			}
		}
	}
}
