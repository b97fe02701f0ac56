/*
 * Each instance logs only its first exception, under its fixed message. Every later Report on that
 * instance is dropped, whatever the exception.
 */
namespace Exposure.Adapters;

/// <summary>
/// Writes one failure to the game's log, then stays quiet: spelling one out every frame
/// would fill the log.
/// </summary>
internal sealed class FailureLog(string message)
{
    /// <summary>Reports the failure, once.</summary>
    public void Report(Exception ex)
    {
        if (_hasReported)
        {
            return;
        }

        _hasReported = true;
        Hooks.Log($"{message}: {ex.Message}");
    }

    private bool _hasReported;
}
