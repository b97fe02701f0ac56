/*
 * Stand-in for the game's expedition logic (GameCore.HotUpdate.Battle.Logic): the world and its
 * clock, the exploration manager that holds the exposure, and the three places that pay exposure
 * out: a scene effect, a furniture reward and a reward set. The hooked methods are never inlined,
 * so Harmony's hooks see every call.
 */
using System.Runtime.CompilerServices;
using Il2CppInterop.Runtime;
using Il2CppInterop.Runtime.InteropTypes;

namespace GameCore.HotUpdate.Battle.Logic
{
    public sealed class BattleLogicWorld : BaseSingleton<BattleLogicWorld>
    {
        public GameMode GameModeKey = GameMode.Home;
        public GameTimeManager? _GameTimeManager = new();

        /// <summary>The expedition under way, if any.</summary>
        public ExploreManager? ExploreManager;

        /// <summary>The world is torn down: its clock stops until a world is loaded again.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OnDestroy()
        {
            if (_GameTimeManager != null) _GameTimeManager.IsGameStart = false;
        }
    }

    public sealed class GameTimeManager
    {
        /// <summary>The day, counted from 0.</summary>
        public int Day;
        public bool IsGameStart = true;

        public int GetDay() => Day;
    }

    public sealed class ExploreManager : Il2CppObjectBase
    {
        public float _CurExposure_k__BackingField;
        public int MaxExposure = 100;
        /// <summary>Exposure a second from time spent out.</summary>
        public float TimeExposure = 1;
        /// <summary>Exposure a second from running, on top of time.</summary>
        public float MoveExposure = 1;
        public bool _IsRunning_k__BackingField;
        public bool _IsLocked_k__BackingField;
        public bool _hasEndProcessed;
        /// <summary>The map being explored.</summary>
        public int _MapId_k__BackingField;

        private readonly List<(int ItemId, int Count)> _reward = new();

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Initialize(GameSaveData save, GameMode mode)
        {
            _CurExposure_k__BackingField = 0;
            _hasEndProcessed = false;
            _reward.Clear();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Update(float deltaTime, float unscaledDeltaTime)
        {
            if (_IsLocked_k__BackingField) return;
            var added = TimeExposure * deltaTime + (_IsRunning_k__BackingField ? MoveExposure * deltaTime : 0);
            _CurExposure_k__BackingField = Math.Min(MaxExposure, _CurExposure_k__BackingField + added);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void AddExposure(int value) =>
            _CurExposure_k__BackingField = Math.Min(MaxExposure, _CurExposure_k__BackingField + value);

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OnExploreEnd()
        {
            if (_hasEndProcessed) return;
            CalculateAndSaveReward();
            _hasEndProcessed = true;
        }

        /// <summary>Pays the trip out: its items become the save's new stacks, one a kind.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void CalculateAndSaveReward()
        {
            var items = new Il2CppSystem.Collections.Generic.List<ItemStack>();
            foreach (var kind in _reward.GroupBy(item => item.ItemId))
                items.Add(new ItemStack { _ItemConfigId_k__BackingField = kind.Key, _ItemCount_k__BackingField = kind.Sum(item => item.Count) });
            var save = BaseSingleton<GameSaveManager>.Instance._gameSave_k__BackingField ??= new GameSaveData();
            save._ExploreReward_k__BackingField = new ExploreReward { _NewItems_k__BackingField = items };
        }

        /// <summary>The game's exposure alarm, the zombie roar.</summary>
        public void PlayExposureAlarm() => Console.WriteLine("[sound] exposure alarm: zombie roar");

        internal void NoteReward(int itemId, int count) => _reward.Add((itemId, count));

        internal static ExploreManager? Current => BaseSingleton<BattleLogicWorld>.Instance.ExploreManager;
    }

    public sealed class EffectConfigArgs : Il2CppObjectBase
    {
        public Config_Effect? Config;
    }

    public sealed class EffectBtArgs : Il2CppObjectBase
    {
        /// <summary>The effect's arguments, each under its own type.</summary>
        public Il2CppSystem.Collections.Generic.Dictionary<Il2CppSystem.Type, Il2CppObjectBase>? ChildArgsMap = new();
    }

    /// <summary>The behaviour-tree node that adds its effect's exposure.</summary>
    public sealed class AE_AddExploreByConfig : Il2CppObjectBase
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Run(EffectBtArgs args)
        {
            var config = (args.ChildArgsMap?[Il2CppType.Of<EffectConfigArgs>()] as EffectConfigArgs)?.Config;
            if (config != null) ExploreManager.Current?.AddExposure(config.ExposureValue);
        }
    }

    public sealed class AgentAction : Il2CppObjectBase
    {
        /// <summary>The action that ran the furniture function's chain: its last step.</summary>
        public int _ActionId_k__BackingField;
        public int FurnitureFuncId;
    }

    public sealed class ActionManager : BaseSingleton<ActionManager>
    {
        /// <summary>Pays the furniture function's reward set; false when it has none.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool TryExecuteFurnitureFuncReward(AgentAction action)
        {
            if (!BaseSingleton<ConfigManager>.Instance._Config_FurnitureFunc_Dict.TryGetValue(action.FurnitureFuncId, out var func)
                || func.RewardSetId <= 0)
                return false;
            BaseSingleton<RewardSetManager>.Instance.ExecuteRewardSet(func.RewardSetId);
            return true;
        }
    }

    public sealed class RewardSetManager : BaseSingleton<RewardSetManager>
    {
        /// <summary>Adds the set's exposure and notes its items for the trip's reward.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void ExecuteRewardSet(int rewardSetId)
        {
            if (ExploreManager.Current is not { } manager
                || !BaseSingleton<ConfigManager>.Instance._Config_RewardSet_Dict.TryGetValue(rewardSetId, out var set))
                return;
            manager.AddExposure(set.ExposureValue);
            foreach (var (itemId, count) in set.Items)
                manager.NoteReward(itemId, count);
        }
    }
}
