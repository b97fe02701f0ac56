/*
 * Builds the JSON the meter page receives, tracks how fast exposure rises, and turns a reading
 * into count and time-to-full text. MeterRate is fed elapsed seconds and exposure on each update.
 * Its PointsPerSecond goes into a MeterReading, which MeterPageState.Json renders through
 * MeterText, writing null for any field that is hidden or missing.
 */
using System.Text;

namespace Exposure.Core;

public static class MeterPageState
{
	/// <summary>
	/// Every field is null: {"numbers":null,"full":null,"costs":null}.
	/// </summary>
	public static string Empty { get; } = Json(null, null, null);

	/// <summary>
	/// A null reading blanks both text fields even when they are shown; settings must not be null.
	/// </summary>
	public static string Json(MeterSettings settings, MeterReading? reading, IReadOnlyDictionary<int, int>? costs, bool isChinese)
	{
		return Json(
			settings.ShowNumbers && reading is { } numbers ? MeterText.Numbers(numbers.Current, numbers.Max) : null,
			settings.ShowTimeToFull && reading is { } full ? MeterText.TimeToFull(full.Current, full.Max, full.PointsPerSecond, isChinese) : null,
			settings.ShowCosts ? costs : null);
	}

	private static string Json(string? numbers, string? full, IReadOnlyDictionary<int, int>? costs)
	{
		var json = new StringBuilder("{\"numbers\":");
		AppendString(json, numbers);
		json.Append(",\"full\":");
		AppendString(json, full);
		json.Append(",\"costs\":");
		AppendCosts(json, costs);
		json.Append('}');
		return json.ToString();
	}

	// ASCII only: quotes and backslashes are escaped, anything else outside printable
	// ASCII is written as a \u escape.
	private static void AppendString(StringBuilder json, string? text)
	{
		if (text is null)
		{
			json.Append("null");
			return;
		}

		json.Append('"');
		foreach (var ch in text)
		{
			// A character outside the basic plane arrives as two UTF-16 halves, and each half is
			// escaped on its own.
			if (ch is '"' or '\\')
				json.Append('\\').Append(ch);
			else if (ch is < ' ' or > '~')
				json.Append("\\u").Append(((int)ch).ToString("x4"));
			else
				json.Append(ch);
		}
		json.Append('"');
	}

	private static void AppendCosts(StringBuilder json, IReadOnlyDictionary<int, int>? costs)
	{
		if (costs is null)
		{
			json.Append("null");
			return;
		}

		json.Append('{');
		// Keys ascend and both sides use the invariant culture, so the output is stable across
		// locales; an empty map gives {}.
		json.Append(string.Join(",", costs.OrderBy(cost => cost.Key).Select(cost =>
			"\"" + cost.Key.ToString(System.Globalization.CultureInfo.InvariantCulture) + "\":" +
			cost.Value.ToString(System.Globalization.CultureInfo.InvariantCulture))));
		json.Append('}');
	}
}

// Rises in exposure add up over the last window. The rate is only read while exposure
// is still rising and the samples span enough time to be a real rate.
public sealed class MeterRate
{
	public const double WindowSeconds = 8;
	public const double StillSeconds = 1;
	public const double MinSpanSeconds = 1;
	// A rise faster than this is a step, not a rate: its time is still counted, the rise
	// itself is not.
	public const double StepPointsPerSecond = 300;

	private readonly Queue<(double Seconds, double ExposureDelta)> _samples = new();
	private double? _lastExposure;
	private double _span;
	private double _risen;
	private double _sinceRise;

	/// <summary>
	/// The first call only records a baseline.
	/// </summary>
	public void Add(double seconds, double exposure)
	{
		if (_lastExposure is not { } last)
		{
			_lastExposure = exposure;
			return;
		}

		var delta = exposure - last;
		// Example: 10 points in 0.016 s is 625 per second, so it counts as a step.
		var step = delta > 0 && (seconds <= 0 || delta / seconds > StepPointsPerSecond);
		var risen = delta > 0 && !step ? delta : 0;
		_lastExposure = exposure;
		// Falls and steps add to the still time; only a counted rise resets it.
		_sinceRise = risen > 0 ? 0 : _sinceRise + seconds;
		// A zero-time update moves the baseline but queues no sample.
		if (seconds <= 0)
			return;

		_samples.Enqueue((seconds, risen));
		_span += seconds;
		_risen += risen;
		DropOld();
	}

	/// <summary>
	/// Example: 16 points over an 8 s span gives 2 per second; null if the span is under 1 s,
	/// nothing counted rose, or there was no rise for 1 s.
	/// </summary>
	public double? PointsPerSecond =>
		_span < MinSpanSeconds || _sinceRise >= StillSeconds || _risen <= 0
			? null
			: _risen / _span;

	public void Reset()
	{
		_samples.Clear();
		_lastExposure = null;
		_span = 0;
		_risen = 0;
		_sinceRise = 0;
	}

	private void DropOld()
	{
		// The oldest sample is dropped only while the others still span 8 s, and one sample always
		// stays.
		while (_samples.Count > 1 && _span - _samples.Peek().Seconds >= WindowSeconds)
		{
			var (seconds, risen) = _samples.Dequeue();
			_span -= seconds;
			_risen -= risen;
		}
	}
}

public static class MeterText
{
	public const double SecondsUpTo = 55;
	public const double MinutesUpTo = 100;

	public static string Numbers(double current, int max)
	{
		return $"{(int)Math.Floor(Math.Max(0, current))} / {max}";
	}

	public static string? TimeToFull(double current, int max, double? pointsPerSecond, bool isChinese)
	{
		if (pointsPerSecond is not > 0 || current >= max)
			return null;

		var seconds = (max - current) / pointsPerSecond.Value;
		if (seconds < SecondsUpTo)
		{
			// Rounds up to a multiple of 5, at least 5: 52 s shows 55.
			var rounded = Math.Max(5, (int)Math.Ceiling(seconds / 5) * 5);
			return isChinese ? $"约{rounded}秒后涨满" : $"full in about {rounded} s";
		}

		var minutes = seconds / 60;
		if (minutes < MinutesUpTo)
		{
			var rounded = Math.Max(1, (int)Math.Round(minutes));
			return isChinese ? $"约{rounded}分钟后涨满" : $"full in about {rounded} min";
		}

		// Example: 100 minutes is 1.67 h, which rounds to 2; the result is never below 2.
		var hours = Math.Max(2, (int)Math.Round(minutes / 60));
		return isChinese ? $"约{hours}小时后涨满" : $"full in about {hours} h";
	}
}
