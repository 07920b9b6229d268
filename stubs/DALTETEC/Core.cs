// Replaces the in-house framework's core helpers (DALTETEC.Core: Asserts, StringUtils), the game
// outcome enum (DALTETEC.Game) and the framework namespaces the scripts import without using a type.
using System;

namespace DALTETEC.Core
{
	public static class Asserts
	{
		/// <summary>Fails loudly: a false condition throws.</summary>
		public static void Assert(bool condition)
		{
			if (!condition) throw new InvalidOperationException("Assertion failed");
		}
	}

	public static class StringUtils
	{
		/// <summary>Formats a time as m:ss; callers pass seconds.</summary>
		public static string MillisecondsToTime(float time)
		{
			int s = (int)System.Math.Ceiling(System.Math.Max(0f, time));
			return (s / 60) + ":" + (s % 60).ToString("00");
		}
	}
}

namespace DALTETEC.Game
{
	/// <summary>Values follow GameInterface.ExitCode.</summary>
	public enum GAMEOVER_RESULT
	{
		PERFECT_ESCAPE = 1,
		CAUGHT = 2,
		GOOD_ESCAPE = 5
	}
}

namespace DALTETEC { }
namespace DALTETEC.AI { }
namespace DALTETEC.Audio { }
namespace DALTETEC.Core.XMLSettings { }
namespace DALTETEC.Entities { }
namespace DALTETEC.Graphics { }
namespace DALTETEC.Gui { }
namespace DALTETEC.Native.Common { }
namespace DALTETEC.Physics { }
namespace DALTETEC.Racing.Async { }
namespace AiCore { }
namespace AssemblyCSharp { }
