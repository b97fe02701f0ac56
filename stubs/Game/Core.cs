/*
 * Stand-in for the game's core (GameCore.HotUpdate): singletons, settings, the save and the
 * configuration tables, with a few entries for the host to play with. Plain: only what the add-on
 * and the host call.
 */
using Il2CppInterop.Runtime.InteropTypes;

namespace GameCore.HotUpdate
{
    public class BaseSingleton<T> : Il2CppObjectBase where T : BaseSingleton<T>, new()
    {
        private static T? _instance;

        public static bool IsInstanceCreated => _instance != null;

        /// <summary>Makes the one instance on first read.</summary>
        public static T Instance => _instance ??= new T();
    }

    public enum GameMode
    {
        Home,
        Battle,
    }

    public sealed class SettingManager : BaseSingleton<SettingManager>
    {
        /// <summary>The game's language: "zh" or "en".</summary>
        public string Language = "en";

        public bool IsChinese() => Language == "zh";
    }

    public sealed class GameSaveData
    {
        public ExploreReward? _ExploreReward_k__BackingField;
    }

    /// <summary>What the last expedition brought home.</summary>
    public sealed class ExploreReward
    {
        public Il2CppSystem.Collections.Generic.List<ItemStack>? _NewItems_k__BackingField;
    }

    public sealed class ItemStack
    {
        public int _ItemConfigId_k__BackingField;
        public int _ItemCount_k__BackingField;
    }

    public sealed class GameSaveManager : BaseSingleton<GameSaveManager>
    {
        public GameSaveData? _gameSave_k__BackingField = new();
    }

    public sealed class Config_FurnitureFunc
    {
        public int ID;
        public int RewardSetId;
        public Il2CppSystem.Collections.Generic.List<int>? ActionIds;
    }

    public sealed class Config_Action
    {
        public int ID;
        public int EffectConfigID;
    }

    public sealed class Config_Effect
    {
        public int _ID_k__BackingField;
        /// <summary>The behaviour tree the effect runs.</summary>
        public string? ConfigName;
        public int ExposureValue;

        public int ID => _ID_k__BackingField;
    }

    public sealed class Config_RewardSet
    {
        public int ID;
        public int ExposureValue;
        /// <summary>The items the set pays: item config id and count.</summary>
        public (int ItemId, int Count)[] Items = [];
    }

    public sealed class Config_Item
    {
        public int ID;
        public int price;
    }

    /// <summary>
    /// The game's tables. Effects: 1104 a search, 1101 a pickup, 1102 a break-in, 1105 the bag
    /// panel's open step. Reward sets: 9101 a search's, 9500 one ExposureSources does not list.
    /// Furniture functions: 1 search a cabinet, 2 break a door in, 3 take from a bag.
    /// </summary>
    public sealed class ConfigManager : BaseSingleton<ConfigManager>
    {
        public const string OpenBagTree = "Action/Default_OpenBag";

        public Il2CppSystem.Collections.Generic.Dictionary<int, Config_FurnitureFunc> _Config_FurnitureFunc_Dict = new();
        public Il2CppSystem.Collections.Generic.Dictionary<int, Config_Action> _Config_Action_Dict = new();
        public Il2CppSystem.Collections.Generic.Dictionary<int, Config_Effect> _Config_Effect_Dict = new();
        public Il2CppSystem.Collections.Generic.Dictionary<int, Config_RewardSet> _Config_RewardSet_Dict = new();
        public Il2CppSystem.Collections.Generic.Dictionary<int, Config_Item> _Config_Item_Dict = new();

        public ConfigManager()
        {
            Effect(1104, "Action/Default_Search", 10);
            Effect(1101, "Action/Default_Pickup", 5);
            Effect(1102, "Action/Default_BreakIn", 20);
            Effect(1105, OpenBagTree, 4);
            foreach (var (action, effect) in new[] { (1104, 1104), (1101, 1101), (1102, 1102), (1106, 1105) })
                _Config_Action_Dict[action] = new Config_Action { ID = action, EffectConfigID = effect };

            _Config_RewardSet_Dict[9101] = new Config_RewardSet { ID = 9101, ExposureValue = 10, Items = [(2001, 2)] };
            _Config_RewardSet_Dict[9500] = new Config_RewardSet { ID = 9500, ExposureValue = 6, Items = [(2002, 1), (2003, 3)] };

            Function(1, 9101, 1104);
            Function(2, 0, 1102);
            Function(3, 9500, 1106, 1101);

            foreach (var (item, price) in new[] { (2001, 15), (2002, 40), (2003, 5) })
                _Config_Item_Dict[item] = new Config_Item { ID = item, price = price };
        }

        public Config_Item? Get_Config_Item(int id) => _Config_Item_Dict.TryGetValue(id, out var item) ? item : null;

        private void Effect(int id, string tree, int exposure) =>
            _Config_Effect_Dict[id] = new Config_Effect { _ID_k__BackingField = id, ConfigName = tree, ExposureValue = exposure };

        private void Function(int id, int rewardSetId, params int[] actionIds)
        {
            var actions = new Il2CppSystem.Collections.Generic.List<int>();
            actions.AddRange(actionIds);
            _Config_FurnitureFunc_Dict[id] = new Config_FurnitureFunc { ID = id, RewardSetId = rewardSetId, ActionIds = actions };
        }
    }
}

namespace GameCore.HotUpdate.ReduxUI
{
    /// <summary>The game's web UI, and the notices it shows.</summary>
    public sealed class ReduxUISystem : BaseSingleton<ReduxUISystem>
    {
        private readonly WebUILayer _webUILayer = new();

        public WebUILayer GetWebUILayer() => _webUILayer;

        /// <summary>Shows a notice; one with the same key replaces the last.</summary>
        public void ShowNotice(string source, string key, string title, string? body, bool isWarning)
        {
            Console.WriteLine($"[notice {source}/{key}{(isWarning ? ", warning" : "")}] {title}");
            foreach (var line in (body ?? "").Split('\n', StringSplitOptions.RemoveEmptyEntries))
                Console.WriteLine("    " + line);
        }
    }

    public sealed class WebUILayer
    {
        public Vuplex.WebView.CanvasWebViewPrefab canvasWebViewPrefab = new();
    }
}
