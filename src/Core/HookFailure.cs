/*
 * Tells hook-failure messages apart by their exact, case-sensitive prefix.
 */
namespace Exposure.Core;

public static class HookFailure
{
	public const string Prefix = "could not hook";

	public static bool Is(string message)
	{
		return message.StartsWith(Prefix, System.StringComparison.Ordinal);
	}
}
