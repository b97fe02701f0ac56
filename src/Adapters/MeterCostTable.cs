/*
 * Copies, once, each furniture function's exposure parts out of the game's configuration tables.
 * The parts are the reward set's exposure plus the effect exposure of each action, combined by
 * MeterCosts.Parts. Preview then prices every stored function through MeterCosts.Preview and a
 * one-off preview such as ExposureFeed.PreviewOneOff, touching only the copied parts.
 */
using Exposure.Core;
using GameCore.HotUpdate;

namespace Exposure.Adapters;

/// <summary>
/// An addition's exposure from the game's own tables, read once and then free of them.
/// </summary>
/// <remarks>
/// A table that is not there reads as <see langword="null"/>.
/// </remarks>
internal sealed class MeterCostTable
{
    /// <summary>The exposure parts of each furniture function, by its ID.</summary>
    private readonly Dictionary<int, IReadOnlyList<CostPart>> _parts;

    private MeterCostTable(Dictionary<int, IReadOnlyList<CostPart>> parts) => _parts = parts;

    /// <summary>
    /// The table as the game's configuration holds it, or <see langword="null"/> when the
    /// game's tables are missing or hold no furniture function.
    /// </summary>
    public static MeterCostTable? Read(ConfigManager? config)
    {
        var functions = config?._Config_FurnitureFunc_Dict;
        var actions = config?._Config_Action_Dict;
        var effects = config?._Config_Effect_Dict;
        var rewardSets = config?._Config_RewardSet_Dict;

        // Any missing table, or no functions at all, gives null. Functions that all have no parts
        // still give a table, just an empty one.
        if (functions is null || actions is null || effects is null || rewardSets is null
            || functions.Count == 0)
        {
            return null;
        }

        var parts = new Dictionary<int, IReadOnlyList<CostPart>>();

        foreach (var func in functions.Values)
        {
            if (func is null)
            {
                continue;
            }

            // Reward exposure is 0 when the function's reward set ID is not above 0 or the set is
            // missing or null.
            var reward = func.RewardSetId > 0
                      && rewardSets.TryGetValue(func.RewardSetId, out var rewardSet)
                      && rewardSet is not null
                ? rewardSet.ExposureValue
                : 0;

            IReadOnlyList<CostPart> cost = MeterCosts.Parts(
                new RewardStep(func.RewardSetId, reward),
                Steps(func, actions, effects));

            // Functions with no parts are left out, so Preview has no entry for them.
            if (cost.Count > 0)
            {
                // A later function with the same ID replaces an earlier one.
                parts[func.ID] = cost;
            }
        }

        return new MeterCostTable(parts);
    }

    /// <summary>Prices every furniture function after the settings.</summary>
    /// <param name="previewOneOff">How a one-off's exposure is read after the settings, or the game's own figure.</param>
    public Dictionary<int, int> Preview(Func<ExposureSource, int, int> previewOneOff)
    {
        var result = new Dictionary<int, int>(_parts.Count);

        foreach (var (funcId, parts) in _parts)
        {
            result[funcId] = MeterCosts.Preview(parts, previewOneOff);
        }

        return result;
    }

    /// <summary>The actions a round consumes, in the order the game runs them.</summary>
    private static List<ActionStep> Steps(
        Config_FurnitureFunc func,
        Il2CppSystem.Collections.Generic.Dictionary<int, Config_Action> actions,
        Il2CppSystem.Collections.Generic.Dictionary<int, Config_Effect> effects)
    {
        var steps = new List<ActionStep>();
        var actionIds = func.ActionIds;

        // A null ActionIds gives no steps rather than a failure.
        if (actionIds is null)
        {
            return steps;
        }

        for (var i = 0; i < actionIds.Count; i++)
        {
            var effect = EffectOf(actionIds[i], actions, effects);
            // Actions whose action or effect entry is missing are skipped, so the remaining steps
            // keep the game's order without gaps.
            if (effect is not null)
            {
                steps.Add(new ActionStep(actionIds[i], effect.ID, effect.ConfigName ?? "", effect.ExposureValue));
            }
        }

        return steps;
    }

    /// <summary>
    /// Both lookups must succeed, first the action by ID and then its EffectConfigID in the effects
    /// table; otherwise the result is null.
    /// </summary>
    private static Config_Effect? EffectOf(
        int actionId,
        Il2CppSystem.Collections.Generic.Dictionary<int, Config_Action> actions,
        Il2CppSystem.Collections.Generic.Dictionary<int, Config_Effect> effects) =>
        actions.TryGetValue(actionId, out var action)
        && action is not null
        && effects.TryGetValue(action.EffectConfigID, out var effect)
            ? effect
            : null;
}
