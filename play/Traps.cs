/// <summary>The mission scenes' traps, bonuses and ramps.</summary>
public static class Traps
{
	public static void Build(MissionScene scene)
	{
		// Filled in with the traps, bonuses and ramps.
		return;
	}
}
