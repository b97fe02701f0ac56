/*
 * The start: plays BepInEx's part (loads the mods named as arguments, then Exposure, through the
 * IL2CPP chainloader) and the game's (its world, frame loop and tables), driven by one command a
 * line on standard input. After each command it prints the exposure the game holds.
 */
using System.Globalization;
using BepInEx.Configuration;
using BepInEx.Unity.IL2CPP;
using GameCore.HotUpdate;
using GameCore.HotUpdate.Battle.Logic;
using GameCore.HotUpdate.ReduxUI;
using Il2CppInterop.Runtime;
using UnityEngine;

const float FrameSeconds = 0.1f;
var mods = new Dictionary<string, Type>(StringComparer.OrdinalIgnoreCase)
{
    ["Toolkit"] = typeof(ExiledToolkit.ToolkitPlugin),
    ["TimeControl"] = typeof(TimeControl.TimeControlPlugin),
};

foreach (var name in args)
{
    if (!mods.TryGetValue(name, out var mod))
    {
        Console.Error.WriteLine($"unknown mod {name}; the mods are {string.Join(", ", mods.Keys)}");
        return 2;
    }

    // Real BepInEx finds plugins by scanning its plugins folder. Here only the types in the table
    // above are loaded, in argument order. An unknown name ends the run with code 2, but any names
    // before it have already loaded.
    IL2CPPChainloader.Instance.Load(mod);
}

var exposure = IL2CPPChainloader.Instance.Load(typeof(Exposure.Plugin));

// The game as it stands at home on day 1, its UI loaded.
var world = BaseSingleton<BattleLogicWorld>.Instance;
_ = BaseSingleton<ReduxUISystem>.Instance;
var config = BaseSingleton<ConfigManager>.Instance;
ExploreManager? manager = null;

string? line;
while ((line = Console.ReadLine()) != null)
{
    var words = line.Trim().Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
    if (words.Length == 0 || words[0].StartsWith('#')) continue;
    Console.WriteLine("> " + line.Trim());
    var rest = words.Length > 1 ? words[1].Trim() : "";
    try
    {
        switch (words[0])
        {
            case "day":
                world._GameTimeManager!.Day = Number(rest) - 1;
                break;
            case "language":
                BaseSingleton<SettingManager>.Instance.Language = rest;
                break;
            case "explore":
                world.GameModeKey = GameMode.Battle;
                world._GameTimeManager!.IsGameStart = true;
                manager = new ExploreManager { _MapId_k__BackingField = Number(rest) };
                world.ExploreManager = manager;
                manager.Initialize(BaseSingleton<GameSaveManager>.Instance._gameSave_k__BackingField!, GameMode.Battle);
                break;
            case "wait":
                var wait = rest.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                // Unlike Unity, whose frames last as long as the machine takes, every frame here
                // is a fixed 0.1 s. So "wait 10" runs 100 frames and a wait under 0.05 s runs
                // none.
                var frames = (int)Math.Round(double.Parse(wait[0], CultureInfo.InvariantCulture) / FrameSeconds);
                for (var frame = 0; frame < frames; frame++)
                {
                    if (world.ExploreManager is { } exploring)
                    {
                        exploring._IsRunning_k__BackingField = wait.Length > 1 && wait[1] == "run";
                        exploring.Update(FrameSeconds * Time.timeScale, FrameSeconds);
                    }

                    FrameLoop.Frame(FrameSeconds);
                }

                break;
            case "search":
                new AE_AddExploreByConfig().Run(Effect(config._Config_Effect_Dict[Number(rest)]));
                break;
            case "open":
                var function = config._Config_FurnitureFunc_Dict[Number(rest)];
                foreach (var actionId in function.ActionIds!)
                {
                    var effect = config._Config_Effect_Dict[config._Config_Action_Dict[actionId].EffectConfigID];
                    // The bag panel's open step runs a tree with no exposure node in it.
                    if (effect.ConfigName != ConfigManager.OpenBagTree)
                        new AE_AddExploreByConfig().Run(Effect(effect));
                }

                BaseSingleton<ActionManager>.Instance.TryExecuteFurnitureFuncReward(
                    new AgentAction { _ActionId_k__BackingField = function.ActionIds[^1], FurnitureFuncId = function.ID });
                break;
            case "pickup":
                BaseSingleton<RewardSetManager>.Instance.ExecuteRewardSet(Number(rest));
                break;
            case "leave":
                world.ExploreManager?.OnExploreEnd();
                world.ExploreManager = null;
                GoHome();
                break;
            case "quit":
                world.ExploreManager = null;
                world.OnDestroy();
                break;
            case "home":
                GoHome();
                break;
            case "speed":
                Time.timeScale = float.Parse(rest, CultureInfo.InvariantCulture);
                break;
            case "set":
                var setting = rest.Split(' ', 2);
                var key = setting[0].Split('.', 2);
                var entry = exposure.Config[new ConfigDefinition(key[0], key.Length > 1 ? key[1] : "")];
                entry.BoxedValue = TomlTypeConverter.ConvertToValue(setting.Length > 1 ? setting[1].Trim() : "", entry.SettingType);
                break;
            default:
                Console.WriteLine($"unknown command {words[0]}");
                break;
        }
    }
    catch (Exception ex) when (ex is FormatException or KeyNotFoundException or IndexOutOfRangeException)
    {
        Console.WriteLine($"cannot {line.Trim()}: {ex.Message}");
    }

    Console.WriteLine(manager is null
        ? "exposure none: no expedition yet"
        : FormattableString.Invariant($"exposure {manager._CurExposure_k__BackingField:0.##} / {manager.MaxExposure}"));
}

return 0;

void GoHome()
{
    world.GameModeKey = GameMode.Home;
    world._GameTimeManager!.IsGameStart = true;
}

static int Number(string text) => int.Parse(text, CultureInfo.InvariantCulture);

static EffectBtArgs Effect(Config_Effect effect)
{
    var args = new EffectBtArgs();
    args.ChildArgsMap![Il2CppType.Of<EffectConfigArgs>()] = new EffectConfigArgs { Config = effect };
    return args;
}
