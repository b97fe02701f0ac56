/*
 * The meter's reading of one frame: its clock moves on by the frame's real seconds, and the rise
 * of this expedition's exposure feeds the rate.
 */
using GameCore.HotUpdate.Battle.Logic;

namespace Exposure.Adapters;

internal static partial class MeterPage
{
    private static void Read(ExploreManager manager, float unscaledSeconds)
    {
        _clock += unscaledSeconds;

        // Another expedition's pace means nothing on this one.
        if (manager.Pointer != _manager)
        {
            Rate.Reset();
            _manager = manager.Pointer;
        }

        Rate.Add(unscaledSeconds, manager._CurExposure_k__BackingField);
    }
}
