/*
 * Reports whether the game's settings say Chinese. A settings manager that does not exist yet, is
 * null or throws reads as not Chinese, so the text falls back to English.
 */
using GameCore.HotUpdate;

namespace Exposure.Adapters;

internal static class GameLanguage
{
    /// <summary>
    /// Whether the game is set to Chinese.
    /// </summary>
    public static bool IsChinese()
    {
        try
        {
            return BaseSingleton<SettingManager>.IsInstanceCreated
                && BaseSingleton<SettingManager>.Instance?.IsChinese() == true;
        }
        catch (Exception)
        {
            // The toast text has a fallback, so a read that goes wrong is not an error
            // to report.
            return false;
        }
    }
}
