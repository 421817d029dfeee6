/*
 * Debug-build overlay that refreshes a text field every half second. The text holds average FPS,
 * frame time, memory figures, the tracker id, user details and two public static diagnostics.
 * Start hides the object in non-debug builds, Update accumulates per-frame rates, and Show formats
 * the text.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Profiling;
using UnityEngine.UI;

public class DebugConsole : MonoBehaviour
{
	public static string iapStatus = string.Empty;

	public static List<string> currPopBox = new List<string>();

	[SerializeField]
	private Text fpsText;

	private float _accum;

	private int _frames;

	private float _timeLeft;

	private float _updateInterval = 0.5f;

	private void Start()
	{
		base.gameObject.SetActive(true && Debug.isDebugBuild);
		this._timeLeft = this._updateInterval;
	}

	private void Update()
	{
		this._timeLeft -= Time.deltaTime;
		// Each frame adds its instantaneous rate, and averaging these over the window gives FPS.
		// For example, at 60 fps with timeScale 1 each frame adds 60, so 30 frames give 1800 / 30
		// = 60 fps and 1000 / 60 ≈ 16.7 ms.
		this._accum += Time.timeScale / Time.deltaTime;
		this._frames++;
		bool flag = this._timeLeft <= 0f;
		if (flag)
		{
			float fps = this._accum / (float)this._frames;
			float frameTime = 1000f / fps;
			this.Show(fps, frameTime);
			this._timeLeft = this._updateInterval;
			this._accum = 0f;
			this._frames = 0;
		}
	}

	private void Show(float fps, float frameTime)
	{
		string text = string.Format("{0:0.0} ms ({1:0.} fps)", frameTime, fps);
		text += "\n";
		float totalMemory = (float)GC.GetTotalMemory(false);
		float num = (float)Profiler.usedHeapSize;
		// Managed GC memory as a percentage of the profiler's used heap, followed by both values
		// in MB.
		float num2 = totalMemory / num * 100f;
		string str = text;
		text = str + num2.ToString("F2") + "% (" + (totalMemory / 1024f / 1024f).ToString("F2") + "/" + (num / 1024f / 1024f).ToString("F2") + ")";
		text += "\n";
		text += Tracker.Instance.TrackId.id;
		GameManager instance = QuabeRex.Singleton<GameManager>.Instance;
		bool flag = instance != null && instance.User != null;
		if (flag)
		{
			text = text + "\ncurrMaxLevel = " + instance.User.CurrMaxLevel;
			str = text;
			text = str + "\nuid = " + instance.User.uid + ", devId= " + instance.User.devId;
		}
		bool flag2 = DebugConsole.iapStatus.Length > 0;
		if (flag2)
		{
			text += "\n";
			text = text + "IAP Result = " + DebugConsole.iapStatus;
		}
		bool flag3 = DebugConsole.currPopBox.Count > 0;
		if (flag3)
		{
			text += "\n";
			for (int i = 0; i < DebugConsole.currPopBox.Count; i++)
			{
				text = text + DebugConsole.currPopBox[i] + "; ";
			}
		}
		this.fpsText.text = text;
	}
}
