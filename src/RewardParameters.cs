/*
 * Holds end-of-run values (play time, average speed, score, energy saved and level id) on one
 * scene instance that other code reaches through Instance. Awake asserts that no other instance
 * exists. The properties store and return their fields without checks.
 */
using UnityEngine;
using DALTETEC.Core;
using DALTETEC.Math;

public class RewardParameters : MonoBehaviour {
	protected static RewardParameters instance;
	protected float gameplayTime;
	protected float avgSpeed;
	protected int score;
	protected int energySaved;
	
	/// <summary>
	/// Defaults to level 1 until it is set.
	/// </summary>
	protected int levelId = 1;
	
	
	public static RewardParameters Instance {
		get {
			return RewardParameters.instance;
		}
	}
	
 	private void Awake () {
		Asserts.Assert (null == RewardParameters.instance);
		RewardParameters.instance = this;
	}	
	
	public float GameplayTime {
		get {
			return gameplayTime;	
		} set {
			gameplayTime = value;	
		}
	}
 	public int EnergySaved {
		get {
			return energySaved;	
		} set {
			energySaved = value;	
		}
	}
 	public float AvgSpeed {
		get {
			return avgSpeed;	
		} set {
			avgSpeed = value;	
		}
	}
	public int Score {
		get {
			return score;	
		} set {
			score = value;	
		}		
	}
	public int LevelId {
		get {
			return levelId;	
		} set {
			levelId = value;	
		}		
	}
};
