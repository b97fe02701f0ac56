/*
 * Turns the Locations text into a map from id to clamped multiplier, plus the entries it could not
 * read. Parse splits the text on the entry separators, skips blanks and hands each remaining entry
 * to TryParseEntry.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Exposure.Core;

// Parsing of "1002=1, 1005=0.5" into a map of location id and multiplier.
// Entries that cannot be read are kept in Ignored.
public sealed record LocationList(
    IReadOnlyDictionary<int, double> Multipliers,
    IReadOnlyList<string> Ignored)
{
    // Entries are separated by commas or semicolons, id and multiplier by = or :.
    private static readonly char[] EntrySeparators = { ',', ';' };
    private static readonly char[] ValueSeparators = { '=', ':' };

    public static LocationList Parse(string text)
    {
        var multipliers = new Dictionary<int, double>();
        var ignored = new List<string>();

        // Null reads as empty text. For example, "1002=1.5; 1005:50, x" gives 1002 mapped to 1.5,
        // 1005 mapped to 10 after clamping, and x placed in Ignored.
        foreach (string raw in (text ?? "").Split(EntrySeparators))
        {
            string entry = raw.Trim();
            if (entry.Length == 0) continue;

            // When an id appears more than once, the last value read replaces the earlier ones.
            if (TryParseEntry(entry, out int mapId, out double multiplier))
                multipliers[mapId] = DangerRules.ClampMultiplier(multiplier);
            else ignored.Add(entry);
        }

        return new LocationList(multipliers, ignored);
    }

    // Invariant culture, so "1.5" reads the same under a comma-decimal culture.
    private static bool TryParseEntry(string entry, out int mapId, out double multiplier)
    {
        string[] parts = entry.Split(ValueSeparators);
        mapId = 0;
        multiplier = 0;

        // A second separator, as in 1002=1=2, makes three parts, so the entry is ignored. A
        // multiplier that parses as NaN or infinity is also ignored, by the IsFinite check.
        return parts.Length == 2 &&
            int.TryParse(parts[0].Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out mapId) &&
            double.TryParse(parts[1].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out multiplier) &&
            double.IsFinite(multiplier);
    }
}
