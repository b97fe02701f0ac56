/*
 * The start of a trip, as the first unlocked frame of a manager sees it: a manager not seen before
 * begins new accounting, and a trip that has not begun starts with its place and danger read once.
 */
using GameCore.HotUpdate.Battle.Logic;

namespace Exposure.Adapters;

internal static partial class ExposurePatch
{
    /// <summary>Starts the trip on the manager's first frame, once.</summary>
    private static void StartTripIfNew(ExploreManager manager)
    {
        // A manager Initialize's hook did not hand over is only noticed here.
        if (manager.Pointer != _tripManager)
        {
            UseManager(manager);
        }

        if (!Trip.TryStart(manager._hasEndProcessed))
        {
            return;
        }

        var place = new TripPlace(ReadDay(), manager._MapId_k__BackingField);
        _place = place;
        _danger = _settings.Danger.Multiplier(place.Day, place.MapId);
        Notify(ExposureFeed.RaiseTripStarted);
    }
}
