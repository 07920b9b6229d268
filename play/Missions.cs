using System;
using System.Collections.Generic;

/// <summary>The five mission scenes. PLACEHOLDER until the race is built.</summary>
public static class Missions
{
	public static void Build(int level) { throw new NotImplementedException(); }
	public static IEnumerable<string> Describe() { yield break; }
}
