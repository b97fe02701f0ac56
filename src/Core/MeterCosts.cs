/*
 * Splits one click's exposure into banded parts: each charged action step first, then the reward
 * its chain paid. Preview turns those parts into a single total.
 */
namespace Exposure.Core;

public readonly record struct ActionStep(int ActionId, int EffectId, string Tree, int Exposure);
public readonly record struct RewardStep(int RewardSetId, int Exposure);
public readonly record struct CostPart(ExposureSource Source, int GameValue);

public static class MeterCosts
{
	// Steps run by the bag panel's open action are not counted.
	public const string OpenBagTree = "Action/Default_OpenBag";

	public static IReadOnlyList<CostPart> Parts(RewardStep reward, IReadOnlyList<ActionStep> actions)
	{
		var parts = new List<CostPart>();
		foreach (var action in actions)
		{
			// Steps with zero or negative exposure add no part.
			if (action.Exposure > 0 && action.Tree != OpenBagTree)
				parts.Add(new CostPart(ExposureSources.ForEffect(action.EffectId), action.Exposure));
		}

		// The last step of the click is the action that ran the chain.
		int? furnitureActionId = actions.Count > 0 ? actions[^1].ActionId : null;
		// The action id comes from the last step even when that step added no part, so it may be
		// an open-bag step.
		if (reward.Exposure > 0)
			parts.Add(new CostPart(ExposureSources.ForRewardSet(reward.RewardSetId, furnitureActionId), reward.Exposure));
		return parts;
	}

	/// <summary>
	/// The total is in whatever unit previewOneOff returns, not the raw game values.
	/// </summary>
	public static int Preview(IReadOnlyList<CostPart> parts, Func<ExposureSource, int, int> previewOneOff)
	{
		var total = 0;
		foreach (var part in parts)
			total += previewOneOff(part.Source, part.GameValue);
		return total;
	}
}
