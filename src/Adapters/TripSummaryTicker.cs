/*
 * Calls TripSummary.Check at most every half second of real time from a Unity Update loop.
 */
using Exposure.Core;
using UnityEngine;

namespace Exposure.Adapters;

/// <summary>
/// The tick that shows the trip summary once home, on the plugin's own object so it
/// survives the scene changes between the expedition and home.
///
/// <para>
/// It checks twice a second at most; the check does nothing unless a summary is waiting.
/// </para>
/// </summary>
public sealed class TripSummaryTicker : MonoBehaviour
{
    private const float CheckSeconds = 0.5f;

    // Unscaled: the game can pause its clock.
    private float _nextCheckAt;

    /// <summary>
    /// Il2CppInterop creates the managed wrapper of a registered component through this pointer
    /// constructor.
    /// </summary>
    public TripSummaryTicker(nint pointer) : base(pointer)
    {
    }

    private void Update()
    {
        var now = Time.unscaledTime;
        // _nextCheckAt starts at 0, so the first Update checks at once.
        if (now < _nextCheckAt) { return; }

        _nextCheckAt = now + CheckSeconds;
        TripSummary.Check(now);
    }
}
