/*
 * Plays whole races through the Play harness. Each test boots from a fresh prefs file with
 * StartMission, often turns police off with NoPolice, then moves simulated time on with "wait"
 * commands. It checks both live game objects (Gameplay, Health, Turbo, PoliceManager) and the text
 * lines the harness renders as the screen. "wait 3.2" recurs because the first three seconds of
 * play are autopilot, and input only counts after that. StartMission can be called twice in one
 * test: it boots again over the same prefs file, so what the first run saved carries into the
 * second.
 */
using System.Linq;
using DALTETEC.Math;
using DALTETEC.Racing;
using UnityEngine;
using Xunit;

/// <summary>The race: start, driving and HUD, pause, the four outcomes and the pages after them.</summary>
public class RaceTests : Play
{
	/// <summary>
	/// Raw VehiclePhysics speed of the player's car, compared before and after throttle rather than
	/// against a fixed value.
	/// </summary>
	static float Speed { get { return Player.GetComponent<VehiclePhysics>().Speed; } }

	/// <summary>
	/// Returns one number from the rectangle at the end of the first screen line containing the
	/// fragment, split as in Play.Click: index 0 is x, 1 is y, 2 is width, 3 is height. A tail such
	/// as "(10,20,30x40)" splits to 10, 20, 30, 40, so index 1 gives 20. First throws if no line
	/// matches.
	/// </summary>
	float RectOf(string fragment, int index)
	{
		string line = Screen().First(l => l.Contains(fragment));
		return float.Parse(line.Substring(line.LastIndexOf('(') + 1).Split(' ', ',', 'x', ')')[index]);
	}

	[Fact]
	public void TheStartCameraFindsThePoliceThenTheAutopilotDrivesThreeSecondsBeforeTheArrows()
	{
		// Level 3 is reached by saving levelId 3 first, so StartMission clicks continue once
		// instead of going through the three opening comics.
		StartMission(3);
		Assert.True(On(6, "RacePage"), Page);
		Assert.StartsWith("== level scene_mission_3", Page);
		Assert.NotNull(PoliceManager.Instance.GetActiveCar());
		Assert.Equal(0.49f, Player.GetComponent<Health>().energyCoeff);
		// The full mission-3 limit, shown before the clock has moved.
		Assert.True(Shows("text \"3:00\""));
		Assert.True(Player.GetComponent<VehicleAIBase>().autopilot);
		// The banner is expected at 2.1 s. One more second puts play at 3.1 s, past the
		// three-second autopilot, so the driver has the wheel.
		Do("wait 2.1");
		Assert.True(Shows("text \"{ingame_losetheheat}\""));
		Do("wait 1");
		Assert.False(Player.GetComponent<VehicleAIBase>().autopilot);
		float before = Speed;
		// Up is held and not released, so two seconds of throttle must add more than 20 to Speed.
		Do("press Up", "wait 2");
		Assert.True(Speed > before + 20, Speed + " after " + before);
		// Any error logged by the engine during the run fails the test.
		Assert.Empty(Engine.Errors);
	}

	[Fact]
	public void TheHudShowsTimeEnergyCaptureBoostMapScoreAndTheTruckMeter()
	{
		StartMission(1);
		NoPolice();
		// The map marker's y and the truck meter are sampled once the car is under player control
		// and accelerating, as a baseline for the next two seconds.
		Do("wait 3.2", "press Up", "wait 1");
		float mapY = RectOf("overlay Ingame/h_playerCheck", 1), truck = G.BigBrotherValue;
		Do("wait 2");
		// Mission 1 starts at 240 s. Two readings are accepted because the exact second the clock
		// shows depends on where the countdown lands.
		Assert.True(Shows("text \"3:55\"") || Shows("text \"3:54\""));
		// A smaller y means the player's marker moved up the minimap as the car advanced.
		Assert.True(RectOf("overlay Ingame/h_playerCheck", 1) < mapY);
		// About 4 in 2 s, so the truck meter fills at roughly 2 per second while driving.
		Assert.InRange(G.BigBrotherValue - truck, 3.9f, 4.1f);
		float energyX = RectOf("overlay Ingame/h_damagebar", 0), captureX = RectOf("overlay Ingame/h_capturebar", 0);
		Player.GetComponent<Health>().ApplyDamage(40);
		G.IncrementCaptured(50, Now);
		G.Score += 300;
		// Space is held for boost, so the race line must show BOOST and about half the turbo bar
		// is left after a second.
		Do("press Space", "wait 1");
		// Losing energy moves the damage bar's left edge right, and filling capture moves the
		// capture bar's left edge left.
		Assert.True(RectOf("overlay Ingame/h_damagebar", 0) > energyX && RectOf("overlay Ingame/h_capturebar", 0) < captureX);
		Assert.True(Shows("text \"300\"") && Line("race: ").Contains("BOOST"));
		Assert.InRange(Player.GetComponent<Turbo>().TurboPerc(), 0.4f, 0.6f);
		Do("release Space");
	}

	[Fact]
	public void PauseStopsTimeAndItsButtonsResumeSwitchHelpAndQuit()
	{
		StartMission(2);
		Click("btn_pause_ico");
		// Now is the master time source's total. Pause must freeze it exactly, not just slow it.
		float t = Now;
		Do("wait 1");
		Assert.Equal(t, Now);
		Assert.True(Shows("popups main_holder: popup_pause") && Page.Contains("PAUSED"));
		// Turning music off swaps the button label, but the engine loop stays on the music line
		// until sound is turned off too.
		Click("{ingame_pop_musicon}");
		Assert.False(SoundsManager.Instance.MusicActive);
		Assert.True(Shows("{ingame_pop_musicoff}") && !Shows("{ingame_pop_musicon}"));
		Assert.Contains("engine", Line("music "));
		Click("{ingame_pop_soundon}");
		Assert.DoesNotContain("engine", Line("music "));
		Click("{ingame_pop_help}");
		Assert.True(Shows("popups main_holder: popup_help") && Shows("{help_drive}"));
		Click("{btn_back}");
		Assert.True(Shows("popups main_holder: popup_pause"));
		Click("{ingame_pop_resume}");
		Do("wait 1");
		Assert.True(Now > t + 0.9f && !Page.Contains("PAUSED"));
		// F opens the same pause popup as the icon.
		Do("tap F");
		Assert.True(Shows("popups main_holder: popup_pause"));
		// Quit asks for confirmation: No goes back to the pause popup, and only Yes leaves to the
		// main page with exit code 0.
		Click("{ingame_pop_quit}");
		Click("{btn_pop_no}");
		Assert.True(Shows("popups main_holder: popup_pause"));
		Click("{ingame_pop_quit}");
		Click("{btn_pop_yes}");
		Do("wait 0.5");
		Assert.StartsWith("== level scene_start | page 0 MainPage", Page);
		Assert.Equal(0, GameInterface.Instance.ExitCode);
	}

	/// <summary>
	/// Banner within 1 s, fade by 2.8 s, new scene by 4.1 s. Exit codes are 1 win, 2 destroyed, 3
	/// captured, 4 time's up. A win loads scene_start page 3, and every loss loads scene_end_2 page
	/// 4.
	/// </summary>
	[Theory]
	[InlineData("win", "{ingame_youwin}", 1, "scene_start", 3)]
	[InlineData("destroyed", "{ingame_destroyed}", 2, "scene_end_2", 4)]
	[InlineData("captured", "{ingame_captured}", 3, "scene_end_2", 4)]
	[InlineData("timesup", "{ingame_timesup}", 4, "scene_end_2", 4)]
	public void EachOutcomeShowsItsBannerFadesAndLoadsItsScene(string outcome, string banner, int exitCode, string scene, int page)
	{
		StartMission(2);
		NoPolice();
		Do("wait 3.2");
		// Five units past the finish, in lane 0.5, moving at 30, counts as crossing the line.
		if (outcome == "win") Teleport(G.FinishTrackPos + 5, 0.5f, 30);
		if (outcome == "destroyed") Player.GetComponent<Health>().ApplyDamage(1000);
		if (outcome == "captured") G.IncrementCaptured(100, Now);
		// Moving the race start 210 s into the past makes elapsed time exceed mission 2's limit on
		// the next frame.
		if (outcome == "timesup") G.startRaceTime -= 210;
		Do("wait 1");
		Assert.True(Shows("text \"" + banner + "\""));
		Do("wait 1.8");
		Assert.True(Shows("fade to black"));
		Do("wait 1.3");
		Assert.Equal(exitCode, GameInterface.Instance.ExitCode);
		Assert.StartsWith("== level " + scene + " | page " + page, Page);
	}

	/// <summary>
	/// All three conditions are set before a single 0.1 s step, so the status shows which check
	/// wins: crash before capture before finish.
	/// </summary>
	[Fact]
	public void OutcomesAreCheckedCrashFirstThenCaptureThenTheFinish()
	{
		StartMission(2);
		NoPolice();
		Do("wait 3.2");
		Teleport(G.FinishTrackPos + 5, 0.5f, 30);
		G.IncrementCaptured(100, Now);
		Player.GetComponent<Health>().ApplyDamage(1000);
		Do("wait 0.1");
		Assert.Equal(Gameplay.GameplayStatus.DESTROYED, G.Status);

		// Same setup without the damage: capture still beats the finish.
		StartMission(2);
		NoPolice();
		Do("wait 3.2");
		Teleport(G.FinishTrackPos + 5, 0.5f, 30);
		G.IncrementCaptured(100, Now);
		Do("wait 0.1");
		Assert.Equal(Gameplay.GameplayStatus.CAPTURED, G.Status);
	}

	/// <summary>
	/// Capture stays at exactly 50 for just under a second, then falls 10 in the following second
	/// (40 ± 1 at 2.0 s).
	/// </summary>
	[Fact]
	public void CaptureWaitsAGraceSecondThenDecaysTenPerSecond()
	{
		StartMission(2);
		NoPolice();
		Do("wait 3.2");
		G.IncrementCaptured(50, Now);
		Do("wait 0.9");
		Assert.Equal(50f, G.CapturedValue);
		Do("wait 1.1");
		Assert.InRange(G.CapturedValue, 39f, 41f);
	}

	[Fact]
	public void TheTruckReadyBannerShowsOnceEachTimeTheMeterRisesTo100()
	{
		StartMission(2);
		// Counts banner lines on the current screen, so repeat showings are only visible while an
		// earlier one is still drawn.
		int Banners() { return Screen().Count(l => l.Contains("{ingame_truck_ready}")); }
		// 120 is clamped to 100 within a frame. Setting 100 again afterwards is not a new rise and
		// must not add a second banner.
		G.BigBrotherValue = 120;
		Do("wait 0.1");
		Assert.Equal(100f, G.BigBrotherValue);
		G.BigBrotherValue = 100;
		Do("wait 0.1");
		Assert.Equal(1, Banners());
		// Dropping to 0 and back to 100 before any frame runs still counts as a fresh rise.
		G.BigBrotherValue = 0;
		G.BigBrotherValue = 100;
		Do("wait 0.1");
		Assert.Equal(2, Banners());
	}

	/// <summary>
	/// Limit in seconds and damage coefficient per mission. The expected clock text is formatted
	/// with the same StringUtils helper the test passes the seconds to.
	/// </summary>
	[Theory]
	[InlineData(1, 240f, 0.45f)]
	[InlineData(4, 165f, 0.5f)]
	[InlineData(5, 150f, 0.51f)]
	public void EachMissionHasItsTimeLimitAndDamageMultiplier(int level, float seconds, float coeff)
	{
		StartMission(level);
		Assert.Equal(coeff, Player.GetComponent<Health>().energyCoeff);
		Assert.True(Shows("text \"" + DALTETEC.Core.StringUtils.MillisecondsToTime(seconds) + "\""));
	}

	/// <summary>Stops a car of the level in the player's lane some metres ahead.</summary>
	static void BlockAhead(GameObject car, float metres)
	{
		// Samples the track the given distance beyond the player's track position, in the player's
		// own lateral slot, with the same argument 7 as Teleport, and parks the car there at rest.
		VehicleTrackData td = Player.GetComponent<VehicleTrackData>();
		DALTETECVector3 pos, dir;
		RacingManager.Instance.track.EvaluateAt(null, td.TrackPosition + metres, td.Trasversal, 7, out pos, out dir);
		car.rigidbody.position = pos;
		car.rigidbody.rotation = Quaternion.LookRotation(dir);
		car.rigidbody.velocity = Vector3.zero;
	}

	[Fact]
	public void PoliceSpawnNearTheSlowPlayerFillTheCaptureMeterAndHurtOnImpact()
	{
		StartMission(1);
		// Up is never pressed, so the car crawls for six seconds after the autopilot, and the
		// police are expected to close in.
		Do("wait 3.2", "wait 6");
		// Each comma-separated police entry is read from after its first '+' or '-' up to 'm', so
		// an entry ending "-12.5m" gives 12.5. At least one must be under 18 m away.
		Assert.True(Line("police: ").Split(',').Any(p => p.Contains("m") && System.Math.Abs(float.Parse(p.Split('+', '-')[1].Split('m')[0])) < 18), Line("police: "));
		Assert.True(G.CapturedValue > 0);
		float energy = Energy;
		Do("press Up", "wait 1");
		// The active police car is parked 15 m ahead of a player now accelerating, so a hit must
		// lower energy.
		BlockAhead(PoliceManager.Instance.GetActiveCar().gameObject, 15);
		Do("wait 1");
		Assert.True(Energy < energy);
	}

	[Fact]
	public void TrafficFillsTheLanesAheadRecyclesCarsLeftBehindAndHurtsOnImpact()
	{
		StartMission(1);
		NoPolice();
		TrafficCar[] cars = (TrafficCar[])Object.FindObjectsOfType(typeof(TrafficCar));
		// At least four traffic cars exist before driving starts.
		Assert.True(cars.Length >= 4);
		Do("wait 3.2", "press Up", "wait 8");
		float here = Player.GetComponent<VehicleTrackData>().TrackPosition;
		foreach (TrafficCar car in (TrafficCar[])Object.FindObjectsOfType(typeof(TrafficCar)))
			if (Now - car.spawnTime > 3.1f) Assert.InRange(car.TrackPosition - here, -12f, 45f);
		float energy = Energy;
		BlockAhead(((TrafficCar[])Object.FindObjectsOfType(typeof(TrafficCar)))[0].gameObject, 15);
		Do("wait 1");
		Assert.True(Energy < energy);
	}

	[Fact]
	public void WinningMission5ShowsTheRewardSavesTheTotalUnlocksCar2AndContinuesToComic8()
	{
		// Mission 5 is started from a saved levelId of 5, so winning it writes level 6.
		StartMission(5);
		NoPolice();
		Do("wait 3.2");
		G.Score = 1200;
		Teleport(G.FinishTrackPos + 5, 0.5f, 30);
		// 4.5 s covers banner, fade and scene load, which take about 4.1 s.
		Do("wait 4.5");
		Assert.True(On(3, "RewardPage"), Page);
		RewardParameters r = RewardParameters.Instance;
		// The cast binds before the multiply, so AvgSpeed 95.7 gives 95 km/h and 950 points. With
		// EnergySaved 8 (80 points) and score 1200, the total is 2230.
		int energy = r.EnergySaved * 10, speed = (int)r.AvgSpeed * 10;
		Assert.True(Shows("text \"{mission_title} 5\"") && Shows("text \"1200\"") && Shows("text \"" + energy + "\""));
		Assert.True(Shows("text \"" + (int)r.AvgSpeed + " kmh\"") && Shows("text \"" + speed + "\"") && Shows("text \"" + (1200 + energy + speed) + "\""));
		// Play.Saved writes tab-separated "key type value" lines, so saved entries are matched
		// with tabs.
		string[] saved = System.IO.File.ReadAllLines(prefs);
		Assert.Contains("levelId\tint\t6", saved);
		Assert.Contains("score\tint\t" + (1200 + energy + speed), saved);
		Assert.Contains("unlockCar\tstring\ttrue", saved);
		Click("{btn_sp_continue}");
		Assert.True(Shows("overlay Comics/comicPage8"));
	}

	[Fact]
	public void ADestroyedCarLeadsToTheFailurePageWithTheWreckAndTryAgainReplaysTheMission()
	{
		StartMission(2);
		NoPolice();
		Do("wait 3.2");
		G.Score = 700;
		Player.GetComponent<Health>().ApplyDamage(1000);
		Do("wait 4.5");
		Assert.StartsWith("== level scene_end_2 | page 4 RewardNegativePage", Page);
		Assert.True(Shows("text \"{ingame_destroyed}\"") && Shows("text \"700\""));
		Assert.True(Shows("wrecked car at mission 2's spot, smoking"));
		// The failure page must put the main camera exactly on the level-2 camera marker.
		Assert.Equal(GameObject.Find("cam_level_2").transform.position, Camera.mainCamera.transform.position);
		Click("{reward_neg_tryagain}");
		Assert.True(Shows("overlay Comics/comicPage4"));
	}

	[Fact]
	public void TheFinalPageCongratulatesShowsTheUnlockAndPlayAgainGoesToTheMainPage()
	{
		StartMission(5);
		NoPolice();
		Do("wait 3.2");
		Teleport(G.FinishTrackPos + 5, 0.5f, 30);
		Do("wait 4.5");
		// The first continue shows comic 8, the second the final page.
		Click("{btn_sp_continue}");
		Click("{btn_sp_continue}");
		Assert.True(On(5, "RewardFinalPage"), Page);
		Assert.True(Shows("text \"{reward_final_congrats}\"") && Shows("text \"{reward_final_unlock_car}\""));
		Assert.True(Shows("sky: final, light red") && Line("music ").Contains("music_final"));
		Click("{reward_final_playagain}");
		Assert.True(On(0, "MainPage") && Line("music ").Contains("music_menu"), Page);
	}

	/// <summary>
	/// Music changes are checked at each step: race at start, win right after the finish, menu on
	/// the reward page, and lose after a capture in a second run.
	/// </summary>
	[Fact]
	public void MusicFollowsTheGameRaceWinLossMenusAndTheFinalPage()
	{
		StartMission(2);
		NoPolice();
		Assert.Contains("music_race", Line("music "));
		Do("wait 3.2");
		Teleport(G.FinishTrackPos + 5, 0.5f, 30);
		Do("wait 1");
		Assert.Contains("music_win", Line("music "));
		Do("wait 3.5");
		Assert.Contains("music_menu", Line("music "));
		StartMission(2);
		NoPolice();
		Do("wait 3.2");
		G.IncrementCaptured(100, Now);
		Do("wait 1");
		Assert.Contains("music_lose", Line("music "));
	}
}
