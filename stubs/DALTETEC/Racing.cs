// Replaces the in-house framework's racing layer. PLACEHOLDER: bodies not written yet.
using System;
using System.Collections.Generic;
using DALTETEC.Math;
using UnityEngine;

namespace DALTETEC.Racing
{
	public interface IVehiclePhysics
	{
		float CurrentSpeed { get; }
		DALTETECVector3 Velocity { get; }
	}
	public class Track : MonoBehaviour
	{
		public float Length { get { throw new NotImplementedException(); } }
		public void Build() { throw new NotImplementedException(); }
		public float GetStartOffset() { throw new NotImplementedException(); }
		public TrackBranch GetRootBranch() { throw new NotImplementedException(); }
		public void EvaluateAt(TrackBranch branch, float trackPosition, float trasversal, int branchesMask, out DALTETECVector3 position, out DALTETECVector3 direction) { throw new NotImplementedException(); }
	}
	public class TrackBranch : IComparable<TrackBranch>
	{
		public float startLength;
		public int mask;
		public float Length { get { throw new NotImplementedException(); } }
		public float GetTrackPosition(Token token, float longitudinal) { throw new NotImplementedException(); }
		public int CompareTo(TrackBranch other) { return startLength.CompareTo(other.startLength); }
	}
	public class BranchNode : MonoBehaviour { public TrackBranch Branch { get { throw new NotImplementedException(); } } }
	public class VehicleAIBase : MonoBehaviour
	{
		public VehicleAISensor sensor;
		public float targetSpeed;
		public Vector3 targetPosition;
		public bool forceBrake;
	}
}
public class LevelRoot : MonoBehaviour { public static LevelRoot Instance { get { throw new NotImplementedException(); } } public Transform Root { get { throw new NotImplementedException(); } } public void Initialize() { throw new NotImplementedException(); } }
public class MovableLevelObject : MonoBehaviour { public void Initialize() { throw new NotImplementedException(); } }
public class RacingManager { public static RacingManager Instance { get { throw new NotImplementedException(); } } public DALTETEC.Racing.Track track; }
public class Token { public enum TokenType { Curve, Straight } public TokenType type; public float curveDir; public float width; public DALTETEC.Racing.TrackBranch TrackBranch { get { throw new NotImplementedException(); } } }
public class TokensManager { public struct TokenHit { public Token token; public float longitudinal; } public static TokensManager Instance { get { throw new NotImplementedException(); } } public bool GetToken(Vector3 position, Token hint, out TokenHit hit) { throw new NotImplementedException(); } }
public class VehicleTrackData : MonoBehaviour { public int branchesMask; public DALTETEC.Racing.TrackBranch TrackBranch { get { throw new NotImplementedException(); } } public float TrackPosition { get { throw new NotImplementedException(); } } public float Trasversal { get { throw new NotImplementedException(); } } public Token Token { get { throw new NotImplementedException(); } } public DALTETECVector3 TokenTangent { get { throw new NotImplementedException(); } } }
public class VehiclePhysics : MonoBehaviour, DALTETEC.Racing.IVehiclePhysics { public bool enablePhysics; public float limitSpeed; public FiniteStateMachine cameraFSM; public float Speed { get { throw new NotImplementedException(); } } public float CurrentSpeed { get { throw new NotImplementedException(); } } public DALTETECVector3 Velocity { get { throw new NotImplementedException(); } } public Vector3 PrevSpeed { get { throw new NotImplementedException(); } } public float EngineNitroPower { get; set; } public float DynamicStart { get; set; } public void resetWheels() { throw new NotImplementedException(); } }
public class VehiclePhysicsSimple : MonoBehaviour, DALTETEC.Racing.IVehiclePhysics { public float CurrentSpeed { get { throw new NotImplementedException(); } } public DALTETECVector3 Velocity { get { throw new NotImplementedException(); } } public Vector3 PrevSpeed { get { throw new NotImplementedException(); } } }
public static class VehicleUtils { public const float ToKmh = 3.6f; public const float ToMetersPerSecs = 1f / 3.6f; }
public class VehicleAISensor : MonoBehaviour { public enum Region { Front, Back, Left, Right, FrontLeft, FrontCenter, FrontRight } public GameObject GetNearestNeighbour(Region region) { throw new NotImplementedException(); } }
public class VehicleRestore : MonoBehaviour { }
public class VehicleRespawner : MonoBehaviour { public void OnEnabled() { throw new NotImplementedException(); } }
public class KeyboardInputs : MonoBehaviour { }
public class WheelGraphics : MonoBehaviour { public void ResetParticles() { throw new NotImplementedException(); } }
public class VehicleSounds : MonoBehaviour { public void ResetSounds() { throw new NotImplementedException(); } }
public class Turbo : MonoBehaviour { public int turboLevel; public float TurboPerc() { throw new NotImplementedException(); } public void AddTurbo(float amount) { throw new NotImplementedException(); } }
public class FiniteStateMachine : MonoBehaviour { public enum LH3CameraStates { IDLE = 0, TRAP_EXEC = 1 } public int State { get; set; } }
public static class CameraStates { public const int CAMERA_BACKWARD = 0; }
public class FollowVehicleClassic : MonoBehaviour { public void SetupCamInterp(DALTETECVector3 source, DALTETECVector3 target, float time, float timeLength) { throw new NotImplementedException(); } public void OnCrash(GameObject go, float time) { throw new NotImplementedException(); } public void StartNoise(float time, float amplitude, float length, bool flag) { throw new NotImplementedException(); } }
public class Explosion : MonoBehaviour { public float TimeLength { get; set; } public float ScaleFactor { get; set; } public void startExpl(float time) { throw new NotImplementedException(); } }
