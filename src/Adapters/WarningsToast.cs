/*
 * Shows the add-on's notices through the game's own notice UI, under the add-on's name.
 */
using Exposure.Core;
using GameCore.HotUpdate;
using GameCore.HotUpdate.ReduxUI;

namespace Exposure.Adapters;

internal static class WarningsToast
{
    private static bool _hasReportedFailure;

    /// <summary>
    /// Shows a notice that replaces the last one with the same key; a null body shows the title
    /// alone. A failure is logged once and not passed on.
    /// </summary>
    public static void Show(string title, string? body, bool isWarning, string key, Action<string> log)
    {
        try
        {
            var ui = BaseSingleton<ReduxUISystem>.IsInstanceCreated
                ? BaseSingleton<ReduxUISystem>.Instance
                : throw new InvalidOperationException("the game's UI is not loaded");
            ui.ShowNotice(WarningText.Source, key, title, body, isWarning);
        }
        catch (Exception ex)
        {
            if (_hasReportedFailure)
            {
                return;
            }

            _hasReportedFailure = true;
            log($"could not show a notice, logged once: {ex.Message}");
        }
    }
}
