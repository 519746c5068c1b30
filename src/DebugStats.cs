/*
 * Collects named timing samples and shows their averages on the debug console. Callers pair
 * StartTimer with AddPerformanceSample, which stops the pooled stopwatch, returns it to the pool
 * and adds its time to that name's running sum. Each Update also adds the unscaled frame time, and
 * once averagingPeriod seconds have passed it builds a report of FPS and per-name average
 * milliseconds, resets every sample and hands the text to DebugUtils.SetConsole.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;

public class DebugStats : MonoBehaviour
{
	public class PerfSample {
		public float timeSum;
		public int count;
	};

	[Range(0f, 10f)]
	public float averagingPeriod = 1.0f;
	[Range(0, 20)]
	public int tablePadding = 6;
	public Color32 colorNumbers = new Color32(255, 255, 0, 255);

	private float timeLastUpdate;

	private Dictionary<string, PerfSample> dictPerf = new Dictionary<string, PerfSample>();
	private List<Stopwatch> availableStopwatches = new List<Stopwatch>(32);

	public static DebugStats instance;
	private void Awake() {
		instance = this;
	}

	private void OnDestroy() {
		if (instance == this)
			instance = null;
	}

	public static Stopwatch StartTimer() {
		if (instance == null)
			return null;
		// Returns null when no instance exists, so AddPerformanceSample must also tolerate that
		// case.
		return instance.startTimer();
	}
	public Stopwatch startTimer() {
		Stopwatch stopwatch;
		int count = availableStopwatches.Count;
		if (count == 0)
			stopwatch = new Stopwatch();
		else {
			stopwatch =  availableStopwatches[count -1];
			availableStopwatches.RemoveAt(count - 1);
		}
		stopwatch.Reset();
		stopwatch.Start();
		return stopwatch;
	}

	public static PerfSample AddPerformanceSample(string name, Stopwatch sw) {
		if (instance == null)
			return null;
		// The stopwatch goes back into the pool here, so the caller must not use it again after
		// this call.
		sw.Stop();
		instance.availableStopwatches.Add(sw);
		// ElapsedMilliseconds is an integer, so samples have 1 ms resolution before being
		// converted to seconds.
		return instance.AddPerformanceSample(name, sw.ElapsedMilliseconds * 0.001f);
	}
	public PerfSample AddPerformanceSample(string name, float time) {
		PerfSample sample;
		dictPerf.TryGetValue(name, out sample);
		if (sample == null) {
			sample = new PerfSample();
			dictPerf.Add(name, sample);
		}

		sample.timeSum += time;
		sample.count++;
		return sample;
	}

	void Update() {
		// Re-claims the static instance each frame, so the most recently updated component becomes
		// the one that static calls use.
		instance = this;
		PerfSample frame = AddPerformanceSample("Overall Frame", Time.unscaledDeltaTime);

		if (Time.time < timeLastUpdate + averagingPeriod)
			return;

		string numColorTag = "<color=#" + colorNumbers.r.ToString("X2") + colorNumbers.g.ToString("X2") + colorNumbers.b.ToString("X2") + colorNumbers.a.ToString("X2") + ">";

		StringBuilder sb = new StringBuilder(256);

		// Frames counted over summed seconds; 60 frames totalling 1.0 s gives 60 FPS.
		float fps = frame.count/frame.timeSum;
		sb.Append(SystemInfo.deviceModel).Append("  ").Append(numColorTag).AppendFormat("{0,-3:0.}</color> FPS\n", fps);

		foreach (KeyValuePair<string, PerfSample> kvp in dictPerf) {
			string   name   = kvp.Key;
			PerfSample sample = kvp.Value;
			// A name with no samples in this period reports 0 rather than dividing by zero.
			float   avgtime = (sample.count == 0 ? 0f : sample.timeSum / sample.count);

			sb.Append(name).Append(numColorTag).AppendFormat("{0," + tablePadding + ":0.0} ms</color>\n", avgtime * 1000f);

			// Sums are reset so the next report covers only the next period.
			sample.timeSum = 0f;
			sample.count = 0;
		}

		timeLastUpdate = Time.time;

		// Drops the trailing newline of the last row.
		DebugUtils.SetConsole(sb.ToString(0, sb.Length - 1));
	}
}
