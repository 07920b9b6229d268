/// <summary>The mission scenes' opponents beyond the police and traffic pools (the helicopter and its missiles).</summary>
public static class Opponents
{
	public static void Build(MissionScene scene)
	{
		// Filled in with the helicopter.
		return;
	}
}
