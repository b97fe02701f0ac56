/*
 * Binds the add-on's settings, starts its hooks and log helpers, and turns the current setting
 * values into one set of resolved exposure rules. Load binds thirteen entries across the Exposure
 * and Danger sections, each described in both languages. It then starts MeterPage,
 * TripSummaryAndWarnings and ExposurePatch, and all three share Write as their log sink. A
 * delegate reads every entry, resolves the values through ExposurePresets and hands the result to
 * ExposurePatch.UseSettings; it is passed to OptionalLive.Watch together with those same entries.
 * Describe writes the resolved values to the log as one line.
 */
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using BepInEx.Unity.IL2CPP;
using Exposure.Adapters;
using Exposure.Core;
using HarmonyLib;
using System;
using System.Linq;

namespace Exposure;

/// <summary>
/// Guid and Version feed this attribute, and the dependency line requires the named toolkit at the
/// stated minimum before this plugin loads.
/// </summary>
[BepInPlugin(Guid, "Exposure", Version)]
[BepInDependency(OptionalLive.ToolkitGuid, OptionalLive.ToolkitVersion)]
public sealed class Plugin : BasePlugin
{
    /// <summary>
    /// Serves as both the plugin id and the id of each Harmony instance created in Load.
    /// </summary>
    private const string Guid = "com.dev.survivallog.exposure";
    /// <summary>
    /// Also printed in the start line of the log.
    /// </summary>
    private const string Version = "0.3.1";

    // The text shown for each setting, in English and Simplified Chinese.
    private const string Range = "From 1 to 100, or from 0.25 when AllowFasterThanGame is on.";

    private const string RangeZh = "范围 1 到 100，开启「AllowFasterThanGame」时最低为 0.25。";

    /// <summary>
    /// The four per-kind settings below default to 0, the value this note describes as falling back
    /// to LootSlowdown.
    /// </summary>
    private const string OwnSlowdownNote = "0 uses LootSlowdown. " + Range;

    private const string OwnSlowdownNoteZh =
        "设为 0 时使用「LootSlowdown」。" + RangeZh;

    /// <summary>
    /// Appended to the Danger settings, because the Preset text says any preset other than Custom
    /// replaces them.
    /// </summary>
    private const string CustomOnly = "Used with the Custom preset only.";
    private const string CustomOnlyZh = "仅在「Custom」预设下生效。";

    public override void Load()
    {
        // The accepted list comes from ExposurePresets.Names, so the entry is limited to those
        // names, and the default Custom keeps the values below in force.
        ConfigEntry<string> preset = Config.Bind("Exposure", "Preset", "Custom",
            new ConfigDescription(
                "A ready-made set of exposure settings. Custom uses the " +
                "settings below as you set them. Vanilla is the game's own exposure. " +
                "Relaxed halves time and one-off exposure, and running adds none. " +
                "Tourist gives a fifth of the game's exposure, and running adds none. " +
                "Hardcore makes time and one-off exposure rise a third " +
                "faster than in the game, and running adds exposure at the game's rate. Any preset " +
                "other than Custom replaces every other setting here and in Danger." +
                "\n预设的暴露值方案。「Custom」使用下方各项设置。「Vanilla」为游戏原本的暴露值。" +
                "「Relaxed」随时间和一次性增加的暴露值减半，跑步不增加暴露值。" +
                "「Tourist」暴露值只有游戏的五分之一，跑步不增加暴露值。" +
                "「Hardcore」随时间和一次性增加的暴露值比游戏快三分之一，跑步按游戏原速增加暴露值。" +
                "选择「Custom」以外的预设时，会替换此处和「Danger」中的所有其他设置。",
                new AcceptableValueList<string>(ExposurePresets.Names.ToArray())));

        ConfigEntry<double> timeSlowdown = Config.Bind("Exposure", "TimeSlowdown", 2.0,
            "On an expedition, exposure from time spent out rises this " +
            "many times slower. 1 is the game's rate. " + Range +
            "\n探索时，随时间上涨的暴露值，上涨速度会除以这个数。1 为游戏原速。" + RangeZh);

        ConfigEntry<bool> isRunningExposed = Config.Bind("Exposure", "RunningAddsExposure", false,
            "When false, running on an expedition adds no " +
            "exposure. When true, running adds exposure as in the game." +
            "\n设为 false 时，探索时跑步不会增加暴露值。设为 true 时，跑步和游戏原本一样增加暴露值。");

        ConfigEntry<double> lootSlowdown = Config.Bind("Exposure", "LootSlowdown", 2.0,
            "Exposure added at once by searching, picking up, breaking " +
            "in and events is divided by this, unless that kind has its own setting below. 1 is the " +
            "game's amount. " + Range +
            "\n翻找、拾取、撬开和事件一次性增加的暴露值会除以这个数，除非该类在下方有单独设置。1 为游戏原量。" + RangeZh);

        ConfigEntry<double> searchSlowdown = Config.Bind("Exposure", "SearchSlowdown", 0.0,
            "Exposure added by searching and looking over furniture is " +
            "divided by this. " + OwnSlowdownNote +
            "\n搜索、翻找和查看家具增加的暴露值会除以这个数。" + OwnSlowdownNoteZh);

        ConfigEntry<double> pickupSlowdown = Config.Bind("Exposure", "PickupSlowdown", 0.0,
            "Exposure added by picking up and taking out supplies is " +
            "divided by this. " + OwnSlowdownNote +
            "\n拾取和取出物资增加的暴露值会除以这个数。" + OwnSlowdownNoteZh);

        ConfigEntry<double> breakInSlowdown = Config.Bind("Exposure", "BreakInSlowdown", 0.0,
            "Exposure added by prying and forcing doors and locks " +
            "open, unlocking, tearing down and swiping cards is divided by this. " + OwnSlowdownNote +
            "\n撬开、强行开启、解锁、拆除和刷卡增加的暴露值会除以这个数。" + OwnSlowdownNoteZh);

        ConfigEntry<double> eventSlowdown = Config.Bind("Exposure", "EventSlowdown", 0.0,
            "Exposure added by events and story rewards on an expedition " +
            "is divided by this. " + OwnSlowdownNote +
            "\n探索时事件和剧情奖励增加的暴露值会除以这个数。" + OwnSlowdownNoteZh);

        // This is the only switch that lets a slowdown under 1 speed exposure up, and its text
        // names 0.25 as the floor.
        ConfigEntry<bool> isFasterAllowed = Config.Bind("Exposure", "AllowFasterThanGame", false,
            "When true, a slowdown below 1 makes exposure rise faster " +
            "than in the game, down to 0.25" +
            ", which is four times as fast. When false, no setting makes exposure rise faster than in " +
            "the game. The Hardcore preset allows it by itself." +
            "\n设为 true 时，低于 1 的数值会让暴露值比游戏上涨更快，最低 0.25，即四倍速。" +
            "设为 false 时，任何设置都不会让暴露值比游戏上涨更快。「Hardcore」预设会自动允许。");

        // With the Danger defaults of start 1, end 1 and ramp 30, DangerRules gives a day
        // multiplier of exactly 1 on every day.
        ConfigEntry<double> dangerStart = Config.Bind("Danger", "StartMultiplier", 1.0,
            "How many times faster exposure rises on day 1, on top of the Exposure settings. " +
            "1 changes nothing, 2 is twice as fast, 0.5 is half as fast. From " +
            "0.1 to 10. " + CustomOnly +
            "\n第 1 天暴露值上涨的倍数，在「Exposure」设置之上再计算。1 不变，2 为两倍速，0.5 为一半。" +
            "范围 0.1 到 10。" + CustomOnlyZh);

        ConfigEntry<double> dangerEnd = Config.Bind("Danger", "EndMultiplier", 1.0,
            "How many times faster exposure rises from day RampDays" +
            " on. Between day 1 and that day it changes evenly from StartMultiplier" +
            " to this. From 0.1 to 10. " + CustomOnly +
            "\n从第「RampDays」天起暴露值上涨的倍数。第 1 天到那一天之间，从「StartMultiplier」均匀变化到这个数。" +
            "范围 0.1 到 10。" + CustomOnlyZh);

        // Day 1 is the starting point, so 30 spreads the change over 29 day steps in
        // DangerRules.DayMultiplier.
        ConfigEntry<int> rampDays = Config.Bind("Danger", "RampDays", 30,
            "The day on which EndMultiplier" +
            " is reached. 1 uses EndMultiplier from the first day. " + CustomOnly +
            "\n达到「EndMultiplier」的天数。设为 1 时从第一天起使用「EndMultiplier」。" + CustomOnlyZh);

        ConfigEntry<string> locations = Config.Bind("Danger", "Locations", "",
            "Extra multipliers for single locations, written as id=multiplier and separated by commas, " +
            "for example 1002=1.5, 1005=2. Ids: 1000 Community Maintenance Hut, 1001 Gas Station, " +
            "1002 Abandoned School, 1003 Tech Company, 1004 Deserted Supermarket, 1005 Abandoned Hospital. " +
            "Applied on top of the day multiplier. From 0.1 to 10. " + CustomOnly +
            "\n单个地点的额外倍数，格式为 编号=倍数，用英文逗号分隔，例如 1002=1.5, 1005=2。" +
            "编号：1000「社区检修小屋」，1001「加油站」，1002「废弃学校」，1003「科技公司」，1004「残破超市」，1005「废弃医院」。" +
            "在天数倍数之上再计算。范围 0.1 到 10。" + CustomOnlyZh);

        Log.LogInfo($"Exposure {Version} started");

        // MeterPage gets the config itself and Write, and each of the two calls after it receives
        // its own new Harmony built with the same Guid.
        MeterPage.Start(Config, Write);
        TripSummaryAndWarnings.Start(this, new Harmony(Guid), Write);
        ExposurePatch.Apply(new Harmony(Guid), Write);
        // The delegate reads each entry's Value at the moment it runs. The thirteen entries passed
        // after it are the same ones it reads, in the order of the ExposureChoices arguments.
        OptionalLive.Watch(() =>
        {
            // Resolve turns the raw choices into the settings in force, the preset name it settled
            // on and any location entries it could not read.
            ResolvedExposure resolved = ExposurePresets.Resolve(
                new ExposureChoices(preset.Value, timeSlowdown.Value, isRunningExposed.Value,
                    lootSlowdown.Value, searchSlowdown.Value, pickupSlowdown.Value, breakInSlowdown.Value,
                    eventSlowdown.Value, isFasterAllowed.Value, dangerStart.Value, dangerEnd.Value,
                    rampDays.Value, locations.Value));

            // Settings reach ExposurePatch only here, after Apply has already run above.
            ExposurePatch.UseSettings(resolved.Settings);
            Log.LogInfo(Describe(resolved));

            // A bad location entry only produces a warning, because the rest of the resolved
            // settings have already been handed over above.
            if (resolved.IgnoredLocations.Count > 0)
                Log.LogWarning("Danger Locations could not read " + string.Join(", ", resolved.IgnoredLocations) +
                    "; write each as id=multiplier, such as 1002=1.5");
        }, preset, timeSlowdown, isRunningExposed, lootSlowdown, searchSlowdown, pickupSlowdown, breakInSlowdown,
            eventSlowdown, isFasterAllowed, dangerStart, dangerEnd, rampDays, locations);
    }

    // What actually applies, readable in LogOutput.log.
    private static string Describe(ResolvedExposure resolved)
    {
        ExposureSettings settings = resolved.Settings;
        DangerRules danger = settings.Danger;

        // Danger values are printed as stored, while DangerRules clamps them only when computing,
        // so a stored 20 prints as x20 but acts as 10.
        return $"preset {resolved.Preset}: time /{settings.TimeSlowdown}, " +
            $"running {(settings.IsRunningExposed ? "on" : "off")}, loot /{settings.LootSlowdown}, " +
            $"search {Own(settings.SearchSlowdown)}, pickup {Own(settings.PickupSlowdown)}, " +
            $"break-in {Own(settings.BreakInSlowdown)}, event {Own(settings.EventSlowdown)}, " +
            $"faster than the game {(settings.IsFasterThanGameAllowed ? "allowed" : "off")}, " +
            $"danger x{danger.StartMultiplier} on day 1 to x{danger.EndMultiplier} " +
            $"on day {danger.RampDays}, {danger.Locations.Count} location(s)";
    }

    /// <summary>
    /// Null means the kind has no divisor of its own: 3 gives "/3", and null gives "as loot".
    /// </summary>
    private static string Own(double? slowdown) => slowdown is double divisor ? "/" + divisor : "as loot";

    // A line that reports a hook failure is written at error level. Every
    // other line is written at info level.
    private void Write(string message)
    {
        // HookFailure.Is decides the level from the message text alone.
        if (HookFailure.Is(message)) Log.LogError(message);
        else Log.LogInfo(message);
    }
}
