// Replaces the in-house framework's track layer: a level root, a track built from its branch nodes
// (straight and curved tokens on a flat world), evaluation of a point from a track position and a
// lateral value -1..1 (right of the direction of travel is positive), and the projection of a
// vehicle onto the track.
using System;
using System.Collections.Generic;
using System.Linq;
using DALTETEC.Math;
using DALTETEC.Racing;
using UnityEngine;

namespace DALTETEC.Racing
{
	/// <summary>The level's road: branches in order, each a chain of tokens.</summary>
	public class Track : MonoBehaviour
	{
		public float sampleStep = 2f;

		readonly List<TrackBranch> branches = new List<TrackBranch>();
		readonly List<Token> tokens = new List<Token>();
		Vector3[] points;
		float length;

		public bool Built { get { return points != null; } }
		public float Length { get { return length; } }
		public float GetStartOffset() { return 0f; }
		public TrackBranch GetRootBranch() { return branches[0]; }

		/// <summary>Lays the tokens of every branch node end to end, from this object's pose.</summary>
		public void Build()
		{
			if (Built) return;
			Vector3 pos = transform.position;
			Vector3 f = transform.forward;
			float heading = (float)System.Math.Atan2(f.x, f.z);
			foreach (BranchNode node in gameObject.GetComponentsInChildren<BranchNode>())
			{
				TrackBranch branch = new TrackBranch { startLength = length, mask = node.mask };
				foreach (string spec in node.layout.Split((char[])null, StringSplitOptions.RemoveEmptyEntries))
				{
					float v = float.Parse(spec.Substring(1), System.Globalization.CultureInfo.InvariantCulture);
					Token t = new Token { width = node.width, origin = pos, heading = heading, start = length, branch = branch };
					if (spec[0] == 'S') { t.type = Token.TokenType.Straight; t.length = v; }
					else
					{
						t.type = Token.TokenType.Curve;
						t.curveDir = spec[0] == 'L' ? -1f : 1f;
						t.radius = node.radius;
						t.length = node.radius * v * Mathf.Deg2Rad;
					}
					t.Evaluate(t.length, out pos, out heading);
					length += t.length;
					tokens.Add(t);
					branch.tokens.Add(t);
				}
				node.branch = branch;
				branches.Add(branch);
			}
			points = new Vector3[(int)(length / sampleStep) + 1];
			for (int i = 0; i < points.Length; i++)
			{
				float h;
				TokenAt(i * sampleStep).Evaluate(i * sampleStep - TokenAt(i * sampleStep).start, out points[i], out h);
			}
		}

		public Token TokenAt(float trackPosition)
		{
			int lo = 0, hi = tokens.Count - 1;
			while (lo < hi)
			{
				int mid = (lo + hi + 1) / 2;
				if (tokens[mid].start <= trackPosition) lo = mid; else hi = mid - 1;
			}
			return tokens[lo];
		}

		/// <summary>Centre line point and heading at a track position; past either end the road runs straight on.</summary>
		internal void Center(float trackPosition, out Vector3 pos, out float heading)
		{
			Token t = TokenAt(trackPosition);
			t.Evaluate(trackPosition - t.start, out pos, out heading);
		}

		internal static Vector3 Forward(float heading) { return new Vector3((float)System.Math.Sin(heading), 0, (float)System.Math.Cos(heading)); }
		internal static Vector3 Right(float heading) { return new Vector3((float)System.Math.Cos(heading), 0, -(float)System.Math.Sin(heading)); }

		/// <summary>The point at a track position and lateral value (-1 left edge, 1 right edge), and the road's direction there.</summary>
		public void EvaluateAt(TrackBranch branch, float trackPosition, float trasversal, int branchesMask, out DALTETECVector3 position, out DALTETECVector3 direction)
		{
			Vector3 c;
			float h;
			Center(trackPosition, out c, out h);
			position = c + Right(h) * (trasversal * TokenAt(trackPosition).width * 0.5f);
			direction = Forward(h);
		}

		/// <summary>Track position of a world point, searched near the hint sample first; lateral in metres.</summary>
		internal float Project(Vector3 p, ref int hint, out float lateral)
		{
			int best = hint >= 0 && hint < points.Length ? Nearest(p, hint - 60, hint + 60) : -1;
			if (best < 0 || (points[best] - p).sqrMagnitude > 900f || best == System.Math.Max(0, hint - 60) || best == System.Math.Min(points.Length - 1, hint + 60))
				best = Nearest(p, 0, points.Length - 1);
			hint = best;
			Vector3 c;
			float h;
			Center(best * sampleStep, out c, out h);
			float s = best * sampleStep + Vector3.Dot(p - c, Forward(h));
			Center(s, out c, out h);
			Vector3 d = p - c;
			lateral = Vector3.Dot(d, Right(h));
			return s;
		}

		int Nearest(Vector3 p, int from, int to)
		{
			int best = -1;
			float bestD = float.MaxValue;
			for (int i = System.Math.Max(0, from); i <= System.Math.Min(points.Length - 1, to); i++)
			{
				float dx = points[i].x - p.x, dz = points[i].z - p.z, d = dx * dx + dz * dz;
				if (d < bestD) { bestD = d; best = i; }
			}
			return best;
		}
	}

	/// <summary>A run of tokens, ordered by where it starts on the track.</summary>
	public class TrackBranch : IComparable<TrackBranch>
	{
		public float startLength;
		public int mask;
		internal readonly List<Token> tokens = new List<Token>();

		public float Length { get { return tokens.Sum(t => t.length); } }
		public float GetTrackPosition(Token token, float longitudinal) { return token.start + longitudinal; }
		public int CompareTo(TrackBranch other) { return startLength.CompareTo(other.startLength); }
	}

	/// <summary>The layout of one branch: "S400" a straight of 400 m, "L30"/"R30" a curve of 30 degrees to the left/right.</summary>
	public class BranchNode : MonoBehaviour
	{
		public string layout = "S1000";
		public float width = 16f;
		public float radius = 300f;
		public int mask = 1 | 2 | 4;
		internal TrackBranch branch;
		public TrackBranch Branch { get { return branch; } }
	}
}

/// <summary>A piece of road: straight, or a curve to the left (curveDir -1) or right (1).</summary>
public class Token
{
	public enum TokenType { Curve = 0, Straight = 1 }

	public TokenType type;
	public float curveDir;
	public float width;
	internal float start, length, radius, heading;
	internal Vector3 origin;
	internal TrackBranch branch;

	public TrackBranch TrackBranch { get { return branch; } }

	/// <summary>Centre point and heading (radians, 0 along +z, growing to the right) at s metres into the token.</summary>
	internal void Evaluate(float s, out Vector3 pos, out float h)
	{
		if (type == TokenType.Straight) { h = heading; pos = origin + Track.Forward(heading) * s; return; }
		float along = System.Math.Min(System.Math.Max(s, 0), length);
		float k = curveDir / radius;
		h = heading + k * along;
		pos = origin + new Vector3(((float)System.Math.Cos(heading) - (float)System.Math.Cos(h)) / k, 0,
			((float)System.Math.Sin(h) - (float)System.Math.Sin(heading)) / k);
		pos += Track.Forward(h) * (s - along);
	}
}

/// <summary>Finds the token under a world position.</summary>
public class TokensManager
{
	public struct TokenHit
	{
		public Token token;
		public float longitudinal;
	}

	static TokensManager instance;
	public static TokensManager Instance { get { return instance ?? (instance = new TokensManager()); } }

	/// <summary>True when the position lies on the road (within its width), with the token and the distance along it.</summary>
	public bool GetToken(Vector3 position, Token hint, out TokenHit hit)
	{
		Track track = RacingManager.Instance.track;
		int index = hint == null ? -1 : (int)(hint.start / track.sampleStep);
		float lateral;
		float s = track.Project(position, ref index, out lateral);
		hit.token = track.TokenAt(s);
		hit.longitudinal = s - hit.token.start;
		return System.Math.Abs(lateral) <= hit.token.width;
	}
}

/// <summary>Holds the level's track.</summary>
public class RacingManager
{
	static RacingManager instance;
	public static RacingManager Instance { get { return instance ?? (instance = new RacingManager()); } }
	public Track track;
}

/// <summary>The root of a level: everything in it hangs under Root, and level-wide messages are broadcast from here.</summary>
public class LevelRoot : MonoBehaviour
{
	static LevelRoot instance;
	public static LevelRoot Instance { get { return instance; } }
	public Transform Root { get { return transform; } }

	void Awake() { instance = this; }
	void OnDestroy() { if (instance == this) instance = null; }

	/// <summary>Hands the level's track to the racing manager, before it is built.</summary>
	public void Initialize()
	{
		RacingManager.Instance.track = GetComponentInChildren<Track>();
	}
}

/// <summary>An object moved about the level at run time (a pooled car); it belongs under the level root.</summary>
public class MovableLevelObject : MonoBehaviour
{
	public void Initialize() { transform.parent = LevelRoot.Instance.Root; }
}

/// <summary>Where a vehicle (or marker) is on the track: position along it, lateral value, token and direction.</summary>
public class VehicleTrackData : MonoBehaviour
{
	public int branchesMask = 1 | 2 | 4;
	int hint = -1;
	Vector3 last = new Vector3(float.NaN, 0, 0);
	float trackPosition, trasversal;
	Token token;

	void Refresh()
	{
		Track track = RacingManager.Instance.track;
		if (track == null || !track.Built || transform.position == last) return;
		last = transform.position;
		float lateral;
		trackPosition = track.Project(last, ref hint, out lateral);
		token = track.TokenAt(trackPosition);
		trasversal = lateral / (token.width * 0.5f);
	}

	public float TrackPosition { get { Refresh(); return trackPosition; } }
	public float Trasversal { get { Refresh(); return trasversal; } }
	public Token Token { get { Refresh(); return token; } }
	public TrackBranch TrackBranch { get { Refresh(); return token == null ? null : token.branch; } }
	public DALTETECVector3 TokenTangent
	{
		get
		{
			Refresh();
			Vector3 c;
			float h;
			RacingManager.Instance.track.Center(trackPosition, out c, out h);
			return Track.Forward(h);
		}
	}
}
