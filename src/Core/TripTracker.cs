/*
 * One-shot trip state: Reset arms it, TryStart begins a trip only from waiting (or marks it ended
 * if the game already ended), and TryEnd succeeds once per running trip.
 */
namespace Exposure.Core;

public sealed class TripTracker
{
    private Stage _stage;

    public bool IsRunning => _stage == Stage.Running;

    public void Reset() => _stage = Stage.Waiting;

    public bool TryStart(bool hasGameEnded)
    {
        if (_stage != Stage.Waiting)
            return false;
        _stage = hasGameEnded ? Stage.Ended : Stage.Running;
        return IsRunning;
    }

    public bool TryEnd()
    {
        if (!IsRunning)
            return false;
        _stage = Stage.Ended;
        return true;
    }

    private enum Stage
    {
        Waiting,
        Running,
        Ended
    }
}
