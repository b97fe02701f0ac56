/*
 * Maps game effect, action and reward-set ids to the exposure band they are charged to. Unlisted
 * ids fall to Other; an unlisted reward set falls to the chain's action, or to Drop when there is
 * none.
 */
namespace Exposure.Core;

public enum ExposureSource { Time, Running, Search, Loot, Door, Event, Drop, Other }

public static class ExposureSources
{
	public static ExposureSource ForEffect(int effectId)
	{
		return effectId switch
		{
			1101 => ExposureSource.Loot,
			1104 or >= 1503 and <= 1506 or >= 1601 and <= 1606 or 1932 => ExposureSource.Search,
			1102 or 1103 or 1501 or 1502 => ExposureSource.Door,
			_ => ExposureSource.Other,
		};
	}

	/// <summary>
	/// Covers ids that ForEffect does not, such as 1107, 1925 and 1926 to 1930, so the same id can
	/// land in different bands here and there.
	/// </summary>
	public static ExposureSource ForAction(int actionId)
	{
		return actionId switch
		{
			1100 or 1104 or 1107 or >= 1503 and <= 1506 or >= 1601 and <= 1606 or 1925 or 1932 => ExposureSource.Search,
			1101 or 1106 or 1936 => ExposureSource.Loot,
			199 or 1102 or 1103 or 1501 or 1502 or >= 1926 and <= 1930 or 1943 or 1945 => ExposureSource.Door,
			_ => ExposureSource.Other,
		};
	}

	// The reward set the chain paid out of decides the band; a set that is not listed
	// falls through to the action that ran the chain.
	public static ExposureSource ForRewardSet(int rewardSetId, int? furnitureActionId)
	{
		return rewardSetId switch
		{
			>= 9101 and <= 9102 => ExposureSource.Search,
			9103 or 9104 or 9106 or >= 9211 and <= 9215 or >= 9217 and <= 9277 => ExposureSource.Door,
			_ => furnitureActionId is { } actionId ? ForAction(actionId) : ExposureSource.Drop,
		};
	}
}
