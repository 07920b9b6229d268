/*
 * Drives the pages outside the race through the Play helpers. Each test seeds saved prefs with
 * Saved when it needs them, boots, and waits a second for the preload page to hand over. It then
 * clicks buttons by name or by bracketed text key and checks the described screen, the prefs file
 * and GameInterface. WinMission stands in for a won race, so the reward and final pages can be
 * reached without driving. Boot may be called again within one test; the new run reads whatever
 * the last run wrote to the prefs file.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;

/// <summary>The pages outside the race: main page, car choice, comics, help, nav bar, saved progress.</summary>
public class OffgameTests : Play
{
	/// <summary>
	/// This is the status line that starts with "music ". It holds the music state, the menu tune
	/// and any sound still playing, such as a click.
	/// </summary>
	string Playing { get { return Line("music "); } }

	/// <summary>What Gameplay does when a mission is won: the record for the reward page, then the reward page.</summary>
	void WinMission(int level)
	{
		// The record is filled before the state changes, so the reward page finds it when it
		// opens. The 0.1 s wait lets that page run.
		RewardParameters.Instance.LevelId = level;
		RewardParameters.Instance.Score = 1000;
		RewardParameters.Instance.AvgSpeed = 57.9f;
		RewardParameters.Instance.EnergySaved = 40;
		GameInterface.Instance.ExitCode = 1;
		InterfaceController.Instance.State = InterfaceController.RewardPage;
		Do("wait 0.1");
	}

	[Fact]
	public void PlayStartsANewGameSavedAtOnceAndOpensTheCarChoice()
	{
		// A game in progress is seeded so the test can see Play write level 1 and score 0 to the
		// file straight away, before any race.
		Saved("levelId int 4", "score int 500");
		Boot();
		Do("wait 1");
		Click("{btn_sp_play}");
		Assert.True(On(2, "ChoosePage"), Page);
		string[] file = File.ReadAllLines(prefs);
		Assert.Contains("levelId\tint\t1", file);
		Assert.Contains("score\tint\t0", file);
		Assert.Equal(1, GameInterface.Instance.LevelId);
	}

	[Fact]
	public void ArrowsToggleTheCarAndALockedCarHidesContinue()
	{
		Boot();
		Do("wait 1");
		Click("{btn_sp_play}");
		// The next arrow brings the second car. It is locked unless unlockCar is saved, so
		// Continue is hidden.
		Click("btn_arrow_next");
		Assert.Equal("car: car_special damage 0.00", Line("car: "));
		Assert.True(Shows("text \"{choosecar_carlocked}\"") && Shows("overlay Offgame/h_lockedCar"));
		Assert.False(Shows("{btn_sp_continue}"));
		Click("btn_arrow_prev");
		Assert.Equal("car: car_default damage 0.00", Line("car: "));
		Assert.False(Shows("{choosecar_carlocked}") || Shows("h_lockedCar"));
		Click("{btn_sp_continue}");
		// Continue from the car choice opens comic 1 on page 1.
		Assert.True(On(1, "ComicPage") && Shows("overlay Comics/comicPage1"), Page);
	}

	[Fact]
	public void ComicsLeadToTheMissionsLoadingPageAndComic8ToTheFinalPage()
	{
		Boot();
		Do("wait 1");
		Click("{btn_sp_play}");
		Click("{btn_sp_continue}");
		Click("{btn_sp_continue}");
		Assert.True(Shows("overlay Comics/comicPage2"));
		Click("{btn_sp_continue}");
		Assert.True(Shows("overlay Comics/comicPage3"));
		Click("{btn_sp_play}");
		// Play on the third comic opens the loading page for mission 1. The wait covers the load
		// until the text reads 100%.
		Do("wait 4.8");
		Assert.StartsWith("== level scene_start | page 10 LoadingPage", Page);
		Assert.True(Shows("text \"{mission_title} 1\"") && Shows("text \"{loading_text} 100%\""));

		// A saved level 2 enables Continue on the main page. Continue skips the car choice and
		// opens comic 4, and Play there loads mission 2.
		Saved("levelId int 2");
		Boot();
		Do("wait 1");
		Click("{btn_sp_continue}");
		Assert.True(Shows("overlay Comics/comicPage4"));
		Click("{btn_sp_play}");
		Do("wait 2");
		Assert.True(On(10, "LoadingPage") && Shows("text \"{mission_title} 2\""), Page);

		// The prefs now hold level 1. Winning mission 5 leads through comic 8 to the final page,
		// which announces the unlocked car.
		Boot();
		Do("wait 1");
		WinMission(5);
		Click("{btn_sp_continue}");
		Assert.True(Shows("overlay Comics/comicPage8"));
		Click("{btn_sp_continue}");
		Assert.True(On(5, "RewardFinalPage") && Shows("{reward_final_unlock_car}"), Page);
		Assert.Empty(UnityEngine.Engine.Errors);
	}

	[Fact]
	public void HelpOpensFromEachPageAndBackReturnsThere()
	{
		Boot();
		Do("wait 1");
		var from = new List<string>();
		System.Action help = () =>
		{
			// Field 1 of the header is the page number and name, such as " page 0 MainPage ".
			// Comparing only that field ignores the level and fullscreen fields.
			string page = Page.Split('|')[1];
			Click("btn_help");
			Assert.True(On(7, "HelpPage") && Shows("text \"{help_title}\""), Page);
			Click("{btn_back}");
			Assert.Equal(page, Page.Split('|')[1]);
			from.Add(page.Trim());
		};
		help();
		Click("{btn_sp_play}");
		help();
		Click("{btn_sp_continue}");
		help();
		WinMission(5);
		// The reward page has no help button, so no round trip is made there. The two Continues
		// then pass comic 8 to the final page.
		Assert.False(Shows("btn_help"));
		Click("{btn_sp_continue}");
		Click("{btn_sp_continue}");
		help();
		Assert.Equal(new[] { "page 0 MainPage", "page 2 ChoosePage", "page 1 ComicPage", "page 5 RewardFinalPage" }, from);
	}

	[Fact]
	public void NavBarSwitchesMusicSoundsAndFullscreen()
	{
		Boot();
		Do("wait 1");
		Click("btn_music_on");
		Assert.True(Shows("button btn_music_off") && !Shows("button btn_music_on"));
		// Muting drops the menu tune from the line, and unmuting brings it back.
		Assert.StartsWith("music off", Playing);
		Assert.DoesNotContain("music_menu", Playing);
		Click("btn_music_off");
		Assert.True(Shows("button btn_music_on") && Playing.StartsWith("music on") && Playing.Contains("music_menu"));

		Click("btn_sounds_on");
		Assert.True(Shows("button btn_sounds_off") && !Shows("button btn_sounds_on"));
		// The half-second wait lets the click from the sounds button fade. With sounds off, the
		// Play click must stay silent; after sounds are switched back on, the arrow clicks again.
		Do("wait 0.5");
		Click("{btn_sp_play}");
		Assert.Contains("sounds off", Playing);
		Assert.DoesNotContain("click", Playing);
		Click("btn_sounds_off");
		Do("wait 0.5");
		Click("btn_arrow_next");
		Assert.Contains("click", Playing);

		Click("btn_fullscreen_ico");
		Assert.True(Page.EndsWith("| fullscreen") && Shows("button btn_fullscreen_off_ico") && !Shows("button btn_fullscreen_ico"));
		// The F key toggles fullscreen back off, as shown by the header losing its fullscreen
		// field and the icon flipping back.
		Do("tap F");
		Assert.True(!Page.Contains("fullscreen") && Shows("button btn_fullscreen_ico") && !Shows("button btn_fullscreen_off_ico"));
	}

	[Fact]
	public void ProgressIsSavedOnTheRewardPageAndAtTheEndAndReadOnTheNextStart()
	{
		// Some keys, such as truckTutorial and _trapSign, are left unseeded, so the saves below
		// must write them from the game's own values.
		Saved("levelId int 2", "score int 300", "carId int 2", "unlockCar string true", "_trapGate string true");
		Boot();
		Do("wait 1");
		WinMission(2);
		// The reward page saves at once with the next level. Quitting saves everything again,
		// including the keys that were never seeded.
		Assert.Contains("levelId\tint\t3", File.ReadAllLines(prefs));
		Do("quit");
		string[] file = File.ReadAllLines(prefs);
		foreach (string kv in new[] { "levelId\tint\t3", "score\tint\t1970", "carId\tint\t2", "unlockCar\tstring\ttrue",
			"truckTutorial\tstring\ttrue", "_trapGate\tstring\ttrue", "_trapSign\tstring\tfalse" })
			Assert.Contains(kv, file);

		// The next start reads the saved car. With level 3 saved, Continue is enabled and opens
		// comic 5.
		Boot();
		Do("wait 1");
		Assert.Equal(2, GameInterface.Instance.CarId);
		Assert.DoesNotContain("[disabled]", Line("button btn_continue"));
		Click("{btn_sp_continue}");
		Assert.True(Shows("overlay Comics/comicPage5"), Page);
	}

	[Fact]
	public void StartSceneFlashesPoliceLightsAndEasesTheCameraOnTheChoicePage()
	{
		Boot();
		Do("wait 1");
		// This takes ten samples 0.1 s apart, so within a second both colours must show.
		System.Func<HashSet<string>> lights = () =>
		{
			var seen = new HashSet<string>();
			for (int i = 0; i < 10; i++) { Do("wait 0.1"); seen.Add(Line("police lights: ")); }
			return seen;
		};
		var both = new HashSet<string> { "police lights: red", "police lights: blue" };
		Assert.Equal(both, lights());
		Assert.Equal("car: car_default damage 0.00", Line("car: "));
		Click("{btn_sp_play}");
		// Three seconds on the car choice let the camera ease to a field of view near 45. The help
		// page eases it back toward 60 while the lights keep flashing.
		Do("wait 3");
		Assert.StartsWith("camera fov 45.", Line("camera fov"));
		Assert.Equal(both, lights());
		Click("btn_help");
		Assert.Equal(both, lights());
		Do("wait 2");
		Assert.StartsWith("camera fov 60.", Line("camera fov"));
		Click("{btn_back}");
		Click("{btn_sp_continue}");
		// The lights switch off once the comic pages begin.
		Assert.Equal(new HashSet<string> { "police lights: off" }, lights());
	}

	[Fact]
	public void MenuMusicPlaysFromBootAndEveryButtonClicks()
	{
		Boot();
		Do("wait 1");
		Assert.Contains("music_menu", Playing);
		foreach (string button in new[] { "btn_help", "{btn_back}", "{btn_sp_play}", "btn_arrow_next", "btn_arrow_prev",
			"{btn_sp_continue}", "{btn_sp_continue}", "{btn_sp_continue}", "btn_music_on", "btn_music_off" })
		{
			// Each 0.3 s pause lets the previous click end, so every listed button must start a
			// fresh click of its own.
			Do("wait 0.3");
			Assert.DoesNotContain("click", Playing);
			Click(button);
			Assert.True(Playing.Contains("click"), button);
		}
		Assert.Contains("music_menu", Playing);
	}

	[Theory]
	[InlineData(1, 0)]
	[InlineData(2, 4)]
	[InlineData(3, 5)]
	[InlineData(4, 6)]
	[InlineData(5, 7)]
	[InlineData(6, 0)]
	public void ContinueIsEnabledOnlyForSavedLevels2To5AndOpensTheirComic(int level, int comic)
	{
		// Level maps to comic as 2→4, 3→5, 4→6 and 5→7, with 0 meaning Continue is disabled. The
		// trailing space after the comic number keeps comicPage5 from matching a longer name.
		Saved("levelId int " + level);
		Boot();
		Do("wait 1");
		Assert.Equal(comic == 0, Line("button btn_continue").EndsWith("[disabled]"));
		Click("{btn_sp_continue}");
		if (comic == 0) Assert.True(On(0, "MainPage"), Page);
		else Assert.True(On(1, "ComicPage") && Shows("overlay Comics/comicPage" + comic + " "), Page);
	}

	[Theory]
	[InlineData(false)]
	[InlineData(true)]
	public void LeavingTheCarChoiceWithALockedCar2FallsBackToCar1(bool unlocked)
	{
		// With a locked second car, leaving by the help button puts CarId back to 1, and coming
		// back shows the default car. An unlocked car stays chosen.
		if (unlocked) Saved("unlockCar string true");
		Boot();
		Do("wait 1");
		Click("{btn_sp_play}");
		Click("btn_arrow_next");
		Assert.Equal(unlocked, Shows("{btn_sp_continue}"));
		Click("btn_help");
		Assert.Equal(unlocked ? 2 : 1, GameInterface.Instance.CarId);
		Click("{btn_back}");
		Assert.Equal(unlocked ? "car: car_special damage 0.00" : "car: car_default damage 0.00", Line("car: "));
	}

	[Fact]
	public void LoadPlayerPrefsKeepsDefaultsForMissingKeys()
	{
		// Only levelId is read here: score, car and unlockCar keep their defaults.
		Saved("levelId int 3", "truckTutorial string false");
		Boot();
		Do("wait 1");
		GameInterface g = GameInterface.Instance;
		Assert.Equal(new object[] { 3, 0, 1, false, true }, new object[] { g.LevelId, g.Score, g.CarId, g.UnlockCar, g.TruckTutorial });
		// Loading again with no unlockCar key leaves the value set in memory untouched.
		g.UnlockCar = true;
		g.LoadPlayerPrefs();
		Assert.True(g.UnlockCar);
		// The first ask for the gate trap shot answers yes. The flag it sets is what the save
		// writes as _trapGate true.
		Assert.True(g.ShowCinematicCam(TrapBehaviour.TrapType.Gate));
		g.SavePlayerPrefs();
		Assert.Contains("_trapGate\tstring\ttrue", File.ReadAllLines(prefs));

		// With no prefs file at all, every value starts from its default and the level is 1.
		File.Delete(prefs);
		Boot();
		Do("wait 1");
		g = GameInterface.Instance;
		Assert.Equal(new object[] { 1, 0, 1, false, true }, new object[] { g.LevelId, g.Score, g.CarId, g.UnlockCar, g.TruckTutorial });
	}
}
