/*
 * Drives the out-of-game screens of a Unity game: main menu, car choice, comic pages, mission
 * reward and failure pages, final reward, help, preload and level loading. Each screen has Enter,
 * Exec and Exit callbacks that take a UIController and a time, and the main page also has a GUI
 * callback. Enter builds the widgets into fields, Exec runs every frame and mostly polls
 * fullscreen, and Exit destroys the widgets and clears the fields. Button handlers move between
 * screens by assigning InterfaceController.Instance.State, and they pass data through comicPageId
 * and GameInterface.Instance (LevelId, CarId, Score, UnlockCar). Several fields, such as logo,
 * pageBg, btnContinue, the help texts and loadingText, are shared by different screens, so a
 * screen's Exit must run before the next screen's Enter overwrites them.
 */
using UnityEngine;

public class OffgameStates
{
	private DALTETEC.UI.Overlay logo;

	private DALTETEC.UI.Button btnPlay;

	private DALTETEC.UI.Button btnContinue;

	private DALTETEC.UI.Composition pageBg;

	/// <summary>
	/// Amber color used for most labels and button captions on these pages.
	/// </summary>
	private Color txtColor = new Color(1f, 0.68235296f, 0f);

	/// <summary>
	/// Grey caption color, applied to the main page Continue button when there is no level to
	/// continue.
	/// </summary>
	private Color txtColorGh = new Color(0.39215687f, 0.39215687f, 0.39215687f);

	private DALTETEC.UI.spill.DaltavikBitmapFontText chooseTitle;

	private DALTETEC.UI.spill.DaltavikBitmapFontText unlockText;

	private DALTETEC.UI.Overlay unlockOverlay;

	private DALTETEC.UI.spill.DaltavikBitmapFontText loadingTitle;

	private DALTETEC.UI.spill.DaltavikBitmapFontText helpTitle;

	private DALTETEC.UI.spill.DaltavikBitmapFontText help1Text;

	private DALTETEC.UI.spill.DaltavikBitmapFontText help2Text;

	private DALTETEC.UI.spill.DaltavikBitmapFontText help3Text;

	private DALTETEC.UI.spill.DaltavikBitmapFontText help4Text;

	private DALTETEC.UI.spill.DaltavikBitmapFontText help5Text;

	private DALTETEC.UI.Overlay pageBgChoose;

	private DALTETEC.UI.Overlay helpBg;

	private DALTETEC.UI.Button btnBack;

	private DALTETEC.UI.Button btnhelp5;

	private DALTETEC.UI.Button btnPrevCar;

	private DALTETEC.UI.Button btnNextCar;

	protected DALTETEC.UI.spill.DaltavikBitmapFontText txtMoreGames;

	/// <summary>
	/// Gate for the level-select buttons in OnMainPageGUI; while it is false that method returns at
	/// once and draws nothing.
	/// </summary>
	private bool withCheat = false;

	private DALTETEC.UI.BitmapFontText cheatDescrText;

	private DALTETEC.UI.Button cheatLevel1Btn;

	private DALTETEC.UI.Button cheatLevel2Btn;

	private DALTETEC.UI.Button cheatLevel3Btn;

	private DALTETEC.UI.Button cheatLevel4Btn;

	private DALTETEC.UI.Button cheatLevel5Btn;

	private DALTETEC.UI.spill.DaltavikBitmapFontText rewardTitle;

	private DALTETEC.UI.spill.DaltavikBitmapFontText currentScoreText;

	private DALTETEC.UI.spill.DaltavikBitmapFontText currentScoreValueText;

	private DALTETEC.UI.spill.DaltavikBitmapFontText energySavedText;

	private DALTETEC.UI.spill.DaltavikBitmapFontText energySavedValueText;

	private DALTETEC.UI.spill.DaltavikBitmapFontText energySavedScoreValueText;

	private DALTETEC.UI.spill.DaltavikBitmapFontText avgspeedText;

	private DALTETEC.UI.spill.DaltavikBitmapFontText avgspeedValueText;

	private DALTETEC.UI.spill.DaltavikBitmapFontText avgspeedScoreValueText;

	private DALTETEC.UI.spill.DaltavikBitmapFontText totalScoreText;

	private DALTETEC.UI.spill.DaltavikBitmapFontText totalScoreValueText;

	private DALTETEC.UI.spill.DaltavikBitmapFontText missionFailedFeedback;

	private DALTETEC.UI.spill.DaltavikBitmapFontText missionFailedTitle;

	private DALTETEC.UI.spill.DaltavikBitmapFontText missionCompletedTitle;

	private DALTETEC.UI.spill.DaltavikBitmapFontText missionCompletedFeedback;

	private DALTETEC.UI.spill.DaltavikBitmapFontText gameCompleteTxt;

	private DALTETEC.UI.spill.DaltavikBitmapFontText carUnlockedText;

	private DALTETEC.UI.spill.DaltavikBitmapFontText loadingText;

	/// <summary>
	/// Set when the reward page has just unlocked car 2 in this session. OnRewardFinalPageEnter
	/// reads it to show the unlock line, and every main page entry clears it.
	/// </summary>
	private bool unlockedCar;

	private DALTETEC.UI.Overlay comicBg;

	private DALTETEC.UI.Button btnComics;

	/// <summary>
	/// Chooses which comic page OnComicPageEnter builds (1 to 8) and what onComicsRelease does
	/// next. The Continue handlers set it before they switch to the comic state.
	/// </summary>
	private int comicPageId;

	/// <summary>
	/// Real-time moment at which the preload text next advances its dot animation.
	/// </summary>
	private float loadingTextBlinkTime;

	/// <summary>
	/// Dot animation step for the preload text; OnPreloadPageExec cycles it through 1, 2 and 3,
	/// then through -1 back to 0.
	/// </summary>
	private int loadingDotCounter;

	/// <summary>
	/// Whether the final reward page has been entered since the last main page entry. It lets the
	/// music change and the first-visit flag sent to StartSceneController happen only once per run.
	/// </summary>
	private bool rewardFinalPageVisited;

	/// <summary>
	/// Time passed to OnLoadingPageEnter, used to keep levels 1 and 2 on the loading page for at
	/// least five seconds.
	/// </summary>
	private float loadingEnterTimer = -1f;

	/// <summary>
	/// Builds the main menu. Continue is enabled only when the saved LevelId is 2 to 5; LevelId 1
	/// (a fresh game) or 6 (all levels finished) leaves it grey and disabled. Entry also resets the
	/// per-run unlock flag and final-page flag.
	/// </summary>
	public void OnMainPageEnter(DALTETEC.UI.UIController self, float time)
	{
		Debug.Log("***OnMainPageEnter*** " + (StartSceneController.Instance == null));
		if (StartSceneController.Instance != null)
		{
			StartSceneController.Instance.OnDefaultPage();
		}
		// Saved progress has to be loaded here, because canContinue below reads LevelId from it.
		GameInterface.Instance.LoadPlayerPrefs();
		DaltavikUIManager.Instance.showLangSelector = true;
		InterfaceController.Instance.CreateNavBar(true, false, false);
		logo = InterfaceController.Instance.CreateOverlay("Offgame", "h_logo_big", 0.57f, 0f);
		btnPlay = UIHelper.Instance.CreateButton("btn_play", new DALTETEC.UI.UIRect(-0.04f, 0.68f, 0.3f, 0.183f), "{btn_sp_play}");
		btnPlay.onRelease = onPlayRelease;
		btnPlay.TextColor = txtColor;
		bool canContinue = GameInterface.Instance.LevelId > 1 && GameInterface.Instance.LevelId < 6;
		btnContinue = UIHelper.Instance.CreateButton("btn_continue", new DALTETEC.UI.UIRect(-0.04f, 0.867f, 0.338f, 0.125f), "{btn_sp_continue}");
		btnContinue.onRelease = onContinueStartPageRelease;
		// Both the caption color and the button state follow canContinue, so a disabled Continue
		// also looks grey.
		btnContinue.TextColor = ((!canContinue) ? txtColorGh : txtColor);
		btnContinue.State = ((!canContinue) ? DALTETEC.UI.Button.StateType.Disabled : DALTETEC.UI.Button.StateType.Normal);
		// Entering the menu ends the previous run, so the final page will not show the unlock
		// message again for an earlier unlock.
		unlockedCar = false;
		txtMoreGames = new DALTETEC.UI.spill.DaltavikBitmapFontText();
		txtMoreGames.Font = UIManager.Instance.GetFont("myriad_small");
		txtMoreGames.Align = DALTETEC.UI.BitmapFontText.TextAlign.MiddleCenter;
		txtMoreGames.Text = "{btn_moregames}";
		txtMoreGames.ScreenRect = new DALTETEC.UI.UIRect(0.76f, 0.865f, 0.234f, 0.029f);
		rewardFinalPageVisited = false;
	}

	/// <summary>
	/// Runs every frame while the main page is active; like the other Exec callbacks except the
	/// loading ones, it only checks fullscreen.
	/// </summary>
	public void OnMainPageExec(DALTETEC.UI.UIController self, float time)
	{
		InterfaceController.Instance.CheckFullscreen();
	}

	/// <summary>
	/// Tears down exactly what OnMainPageEnter built. logo keeps its reference after Destroy, and
	/// the next page's Enter assigns a new overlay to it.
	/// </summary>
	public void OnMainPageExit(DALTETEC.UI.UIController self, float time)
	{
		DaltavikUIManager.Instance.showLangSelector = false;
		InterfaceController.Instance.DestroyNavBar();
		logo.Destroy();
		UIManager.Instance.DestroyButton(btnPlay);
		btnPlay = null;
		UIManager.Instance.DestroyButton(btnContinue);
		btnContinue = null;
		txtMoreGames.Destroy();
		txtMoreGames = null;
	}

	/// <summary>
	/// Immediate-mode Unity GUI level picker. It stacks one 100x20 button per level at 21-pixel
	/// steps below y = 180, so level 1 sits at y 201 and level 5 at y 285. A click sets that level
	/// and goes straight to loading, skipping car choice and comics.
	/// </summary>
	public void OnMainPageGUI(DALTETEC.UI.UIController self, float time)
	{
		if (!withCheat)
		{
			return;
		}
		// Pixel positions, because this uses Unity's GUI class rather than the UIRect layout used
		// elsewhere.
		float left = 3f;
		float top = 180f;
		float rowHeight = 21f;
		GUIStyle boxStyle = new GUIStyle("box");
		GUI.Label(new Rect(left, top, 200f, 22f), "Level select for testing only");
		if (GUI.Button(new Rect(left, top + rowHeight * 1f, 100f, 20f), "Level 1", boxStyle))
		{
			onCheatLevel1Release();
		}
		if (GUI.Button(new Rect(left, top + rowHeight * 2f, 100f, 20f), "Level 2", boxStyle))
		{
			onCheatLevel2Release();
		}
		if (GUI.Button(new Rect(left, top + rowHeight * 3f, 100f, 20f), "Level 3", boxStyle))
		{
			onCheatLevel3Release();
		}
		if (GUI.Button(new Rect(left, top + rowHeight * 4f, 100f, 20f), "Level 4", boxStyle))
		{
			onCheatLevel4Release();
		}
		if (GUI.Button(new Rect(left, top + rowHeight * 5f, 100f, 20f), "Level 5", boxStyle))
		{
			onCheatLevel5Release();
		}
	}

	/// <summary>
	/// Builds one full-screen comic page chosen by comicPageId, with a single button at the bottom
	/// right. Pages 1, 2 and 8 caption it Continue and lead to another page; pages 3 to 7 caption
	/// it Play and start a level (see onComicsRelease). Any other id creates no widgets and leaves
	/// comicBg unset.
	/// </summary>
	public void OnComicPageEnter(DALTETEC.UI.UIController self, float time)
	{
		Debug.Log("*** OnComicPageEnter comicPage " + comicPageId);
		InterfaceController.Instance.CreateNavBar(false, false, false);
		switch (comicPageId)
		{
		case 1:
		{
			comicBg = InterfaceController.Instance.CreateOverlay("Comics", "comicPage1", 0f, 0f);
			btnComics = UIHelper.Instance.CreateButton("btn_back", new DALTETEC.UI.UIRect(0.798f, 0.905f, 0.25f, 0.098f), "{btn_sp_continue}");
			btnComics.onRelease = onComicsRelease;
			btnComics.TextColor = txtColor;
			break;
		}
		case 2:
		{
			comicBg = InterfaceController.Instance.CreateOverlay("Comics", "comicPage2", 0f, 0f);
			btnComics = UIHelper.Instance.CreateButton("btn_back", new DALTETEC.UI.UIRect(0.798f, 0.905f, 0.25f, 0.098f), "{btn_sp_continue}");
			btnComics.onRelease = onComicsRelease;
			btnComics.TextColor = txtColor;
			break;
		}
		case 3:
		{
			comicBg = InterfaceController.Instance.CreateOverlay("Comics", "comicPage3", 0f, 0f);
			btnComics = UIHelper.Instance.CreateButton("btn_back", new DALTETEC.UI.UIRect(0.798f, 0.905f, 0.25f, 0.098f), "{btn_sp_play}");
			btnComics.onRelease = onComicsRelease;
			btnComics.TextColor = txtColor;
			break;
		}
		case 4:
		{
			comicBg = InterfaceController.Instance.CreateOverlay("Comics", "comicPage4", 0f, 0f);
			btnComics = UIHelper.Instance.CreateButton("btn_back", new DALTETEC.UI.UIRect(0.798f, 0.905f, 0.25f, 0.098f), "{btn_sp_play}");
			btnComics.onRelease = onComicsRelease;
			btnComics.TextColor = txtColor;
			break;
		}
		case 5:
		{
			comicBg = InterfaceController.Instance.CreateOverlay("Comics", "comicPage5", 0f, 0f);
			btnComics = UIHelper.Instance.CreateButton("btn_back", new DALTETEC.UI.UIRect(0.798f, 0.905f, 0.25f, 0.098f), "{btn_sp_play}");
			btnComics.onRelease = onComicsRelease;
			btnComics.TextColor = txtColor;
			break;
		}
		case 6:
		{
			comicBg = InterfaceController.Instance.CreateOverlay("Comics", "comicPage6", 0f, 0f);
			btnComics = UIHelper.Instance.CreateButton("btn_back", new DALTETEC.UI.UIRect(0.798f, 0.905f, 0.25f, 0.098f), "{btn_sp_play}");
			btnComics.onRelease = onComicsRelease;
			btnComics.TextColor = txtColor;
			break;
		}
		case 7:
		{
			comicBg = InterfaceController.Instance.CreateOverlay("Comics", "comicPage7", 0f, 0f);
			btnComics = UIHelper.Instance.CreateButton("btn_back", new DALTETEC.UI.UIRect(0.798f, 0.905f, 0.25f, 0.098f), "{btn_sp_play}");
			btnComics.onRelease = onComicsRelease;
			btnComics.TextColor = txtColor;
			break;
		}
		case 8:
		{
			comicBg = InterfaceController.Instance.CreateOverlay("Comics", "comicPage8", 0f, 0f);
			btnComics = UIHelper.Instance.CreateButton("btn_back", new DALTETEC.UI.UIRect(0.798f, 0.905f, 0.25f, 0.098f), "{btn_sp_continue}");
			btnComics.onRelease = onComicsRelease;
			btnComics.TextColor = txtColor;
			break;
		}
		}
	}

	public void OnComicPageExec(DALTETEC.UI.UIController self, float time)
	{
		InterfaceController.Instance.CheckFullscreen();
	}

	/// <summary>
	/// comicBg is destroyed without a null check, so this expects OnComicPageEnter to have run with
	/// a page id of 1 to 8.
	/// </summary>
	public void OnComicPageExit(DALTETEC.UI.UIController self, float time)
	{
		InterfaceController.Instance.DestroyNavBar();
		comicBg.Destroy();
		comicBg = null;
		if (btnComics != null)
		{
			UIManager.Instance.DestroyButton(btnComics);
			btnComics = null;
		}
	}

	/// <summary>
	/// Advances the comic sequence. Pages 1 and 2 set the next id and select the comic state again,
	/// so the next OnComicPageEnter builds that page. Pages 3 to 7 start the level, and page 8
	/// opens the final reward page. For a new game this gives pages 1, 2, 3 and then level 1; a
	/// later level shows one page, so LevelId 3 shows page 5 and then loads.
	/// </summary>
	private void onComicsRelease()
	{
		switch (comicPageId)
		{
		case 1:
			LH3Sounds.Instance.PlayClickSound();
			comicPageId = 2;
			InterfaceController.Instance.State = InterfaceController.ComicPage;
			break;
		case 2:
			LH3Sounds.Instance.PlayClickSound();
			comicPageId = 3;
			InterfaceController.Instance.State = InterfaceController.ComicPage;
			break;
		case 3:
			// No click sound in these cases, because onStartGameplay plays it.
			onStartGameplay();
			break;
		case 4:
			onStartGameplay();
			break;
		case 5:
			onStartGameplay();
			break;
		case 6:
			onStartGameplay();
			break;
		case 7:
			onStartGameplay();
			break;
		case 8:
			LH3Sounds.Instance.PlayClickSound();
			InterfaceController.Instance.State = InterfaceController.RewardFinalPage;
			break;
		}
	}

	/// <summary>
	/// Builds the car selection page. Both arrows are always enabled because arrowsEnabled is fixed
	/// to true. The lock text and lock overlay start hidden, and the scene is set up for the
	/// current CarId.
	/// </summary>
	public void OnChoosePageEnter(DALTETEC.UI.UIController self, float time)
	{
		if (StartSceneController.Instance != null)
		{
			StartSceneController.Instance.OnDefaultPage();
		}
		InterfaceController.Instance.CreateNavBar(false, false, false);
		pageBgChoose = InterfaceController.Instance.CreateOverlay("Offgame", "h_titlebg", 0f, 0.1f);
		chooseTitle = new DALTETEC.UI.spill.DaltavikBitmapFontText();
		chooseTitle.Font = UIManager.Instance.GetFont("myriad_medium");
		chooseTitle.Align = DALTETEC.UI.BitmapFontText.TextAlign.MiddleCenter;
		chooseTitle.Text = "{choosecar_title}";
		chooseTitle.ScreenRect = new DALTETEC.UI.UIRect(0.06f, 0.128f, 0.313f, 0.044f);
		chooseTitle.Color = txtColor;
		btnNextCar = UIHelper.Instance.CreateButton("btn_arrow_next", new DALTETEC.UI.UIRect(0.564f, 0.85f, 0.148f, 0.133f), string.Empty);
		btnNextCar.onRelease = onChooseNextCar;
		btnPrevCar = UIHelper.Instance.CreateButton("btn_arrow_prev", new DALTETEC.UI.UIRect(0.28f, 0.85f, 0.148f, 0.133f), string.Empty);
		btnPrevCar.onRelease = onChoosePrevCar;
		unlockText = new DALTETEC.UI.spill.DaltavikBitmapFontText();
		unlockText.Font = UIManager.Instance.GetFont("myriad_medium");
		unlockText.Align = DALTETEC.UI.BitmapFontText.TextAlign.MiddleCenter;
		unlockText.Text = "{choosecar_carlocked}";
		unlockText.ScreenRect = new DALTETEC.UI.UIRect(0.1f, 0.6f, 0.8f, 0.15f);
		unlockText.Color = txtColor;
		unlockText.Visibility = false;
		unlockOverlay = InterfaceController.Instance.CreateOverlay("Offgame", "h_lockedCar", 0f, 0.1f);
		unlockOverlay.Visibility = false;
		// Unlike the OnDefaultPage call above, this call has no null check, so this page needs a
		// StartSceneController instance.
		StartSceneController.Instance.SetupGfx(GameInterface.Instance.CarId);
		bool arrowsEnabled = true;
		btnPrevCar.State = (arrowsEnabled ? DALTETEC.UI.Button.StateType.Normal : DALTETEC.UI.Button.StateType.Disabled);
		btnNextCar.State = (arrowsEnabled ? DALTETEC.UI.Button.StateType.Normal : DALTETEC.UI.Button.StateType.Disabled);
		// This Continue leads through onChooseContinue to comic page 1, and from there into level
		// 1.
		btnContinue = UIHelper.Instance.CreateButton("btn_back", new DALTETEC.UI.UIRect(0.798f, 0.905f, 0.25f, 0.098f), "{btn_sp_continue}");
		btnContinue.onRelease = onChooseContinue;
		btnContinue.TextColor = txtColor;
		logo = InterfaceController.Instance.CreateOverlay("Offgame", "h_logo_small", 0.688f, 0f);
	}

	public void OnChoosePageExec(DALTETEC.UI.UIController self, float time)
	{
		InterfaceController.Instance.CheckFullscreen();
	}

	/// <summary>
	/// Removes the page widgets and then settles which car is used.
	/// </summary>
	public void OnChoosePageExit(DALTETEC.UI.UIController self, float time)
	{
		InterfaceController.Instance.DestroyNavBar();
		pageBgChoose.Destroy();
		logo.Destroy();
		chooseTitle.Destroy();
		chooseTitle = null;
		unlockText.Destroy();
		unlockText = null;
		unlockOverlay.Destroy();
		unlockOverlay = null;
		UIManager.Instance.DestroyButton(btnPrevCar);
		btnPrevCar = null;
		UIManager.Instance.DestroyButton(btnNextCar);
		btnNextCar = null;
		UIManager.Instance.DestroyButton(btnContinue);
		btnContinue = null;
		// Without the unlock, CarId is forced back to 1 whatever car was shown last, so a locked
		// car can be browsed but never reaches gameplay.
		if (!GameInterface.Instance.UnlockCar)
		{
			GameInterface.Instance.CarId = 1;
		}
	}

	/// <summary>
	/// Shown after a finished level. The total is the level score plus the integer average speed
	/// times 10 plus energy saved times 10. For example, Score 1000, AvgSpeed 47.8 and EnergySaved
	/// 12 give 1000 + 470 + 120 = 1590. The page then advances and saves progress before the player
	/// presses anything.
	/// </summary>
	public void OnRewardPageEnter(DALTETEC.UI.UIController self, float time)
	{
		// Loads saved values before this page changes LevelId, Score and possibly UnlockCar and
		// saves them again at the end.
		GameInterface.Instance.LoadPlayerPrefs();
		if (StartSceneController.Instance != null)
		{
			StartSceneController.Instance.OnDefaultPage();
		}
		Debug.Log("OnRewardPageEnter");
		InterfaceController.Instance.CreateNavBar(false, false, false);
		pageBg = UIHelper.Instance.CreateComposition("h_background", new DALTETEC.UI.UIRect(0f, 0.1f, 1f, 0.75f));
		logo = InterfaceController.Instance.CreateOverlay("Offgame", "h_logo_small", 0.688f, 0f);
		// The cast truncates toward zero, so 47.8 is shown as 47 kmh and scores 470.
		int avgSpeed = (int)RewardParameters.Instance.AvgSpeed;
		int avgSpeedScore = avgSpeed * 10;
		int energySavedScore = RewardParameters.Instance.EnergySaved * 10;
		int totalScore = RewardParameters.Instance.Score + energySavedScore + avgSpeedScore;
		rewardTitle = new DALTETEC.UI.spill.DaltavikBitmapFontText();
		rewardTitle.Font = UIManager.Instance.GetFont("myriad_medium");
		rewardTitle.Align = DALTETEC.UI.BitmapFontText.TextAlign.MiddleCenter;
		rewardTitle.Text = "{mission_title} " + RewardParameters.Instance.LevelId;
		rewardTitle.ScreenRect = new DALTETEC.UI.UIRect(0.05f, 0.128f, 0.63f, 0.044f);
		rewardTitle.Color = txtColor;
		currentScoreText = new DALTETEC.UI.spill.DaltavikBitmapFontText();
		currentScoreText.Font = UIManager.Instance.GetFont("myriad_medium");
		currentScoreText.Align = DALTETEC.UI.BitmapFontText.TextAlign.MiddleLeft;
		currentScoreText.Text = "{reward_current_score}";
		currentScoreText.Transform = DALTETEC.Math.DALTETECMatrix4x4.TRS(DALTETEC.Math.DALTETECVector3.zero, DALTETEC.Math.DALTETECQuaternion.identity, new DALTETEC.Math.DALTETECVector3(1f, 1f, 1f));
		currentScoreText.ScreenRect = new DALTETEC.UI.UIRect(0.02f, 0.367f, 0.313f, 0.046f);
		currentScoreText.Color = txtColor;
		currentScoreValueText = new DALTETEC.UI.spill.DaltavikBitmapFontText();
		currentScoreValueText.Font = UIManager.Instance.GetFont("myriad_medium");
		// Labels are left-aligned and values right-aligned in their own rects, so each row reads
		// label on the left and number on the right.
		currentScoreValueText.Align = DALTETEC.UI.BitmapFontText.TextAlign.MiddleRight;
		currentScoreValueText.Text = RewardParameters.Instance.Score.ToString();
		currentScoreValueText.ScreenRect = new DALTETEC.UI.UIRect(0.68f, 0.367f, 0.3f, 0.046f);
		currentScoreValueText.Color = txtColor;
		energySavedText = new DALTETEC.UI.spill.DaltavikBitmapFontText();
		energySavedText.Font = UIManager.Instance.GetFont("myriad_medium");
		energySavedText.Align = DALTETEC.UI.BitmapFontText.TextAlign.MiddleLeft;
		energySavedText.Text = "{reward_energy_saved}";
		energySavedText.ScreenRect = new DALTETEC.UI.UIRect(0.02f, 0.45f, 0.313f, 0.046f);
		energySavedText.Color = txtColor;
		energySavedValueText = new DALTETEC.UI.spill.DaltavikBitmapFontText();
		energySavedValueText.Font = UIManager.Instance.GetFont("myriad_medium");
		energySavedValueText.Align = DALTETEC.UI.BitmapFontText.TextAlign.MiddleRight;
		energySavedValueText.Text = RewardParameters.Instance.EnergySaved + "%";
		energySavedValueText.ScreenRect = new DALTETEC.UI.UIRect(0.665f, 0.45f, 0.156f, 0.046f);
		energySavedValueText.Color = txtColor;
		energySavedScoreValueText = new DALTETEC.UI.spill.DaltavikBitmapFontText();
		energySavedScoreValueText.Font = UIManager.Instance.GetFont("myriad_medium");
		energySavedScoreValueText.Align = DALTETEC.UI.BitmapFontText.TextAlign.MiddleRight;
		energySavedScoreValueText.Text = energySavedScore.ToString();
		energySavedScoreValueText.ScreenRect = new DALTETEC.UI.UIRect(0.68f, 0.45f, 0.3f, 0.046f);
		energySavedScoreValueText.Color = txtColor;
		avgspeedText = new DALTETEC.UI.spill.DaltavikBitmapFontText();
		avgspeedText.Font = UIManager.Instance.GetFont("myriad_medium");
		avgspeedText.Align = DALTETEC.UI.BitmapFontText.TextAlign.MiddleLeft;
		avgspeedText.Text = "{reward_avg}";
		avgspeedText.ScreenRect = new DALTETEC.UI.UIRect(0.02f, 0.527f, 0.5f, 0.046f);
		avgspeedText.Color = txtColor;
		avgspeedValueText = new DALTETEC.UI.spill.DaltavikBitmapFontText();
		avgspeedValueText.Font = UIManager.Instance.GetFont("myriad_medium");
		avgspeedValueText.Align = DALTETEC.UI.BitmapFontText.TextAlign.MiddleRight;
		avgspeedValueText.Text = avgSpeed + " kmh";
		avgspeedValueText.ScreenRect = new DALTETEC.UI.UIRect(0.665f, 0.527f, 0.156f, 0.046f);
		avgspeedValueText.Color = txtColor;
		avgspeedScoreValueText = new DALTETEC.UI.spill.DaltavikBitmapFontText();
		avgspeedScoreValueText.Font = UIManager.Instance.GetFont("myriad_medium");
		avgspeedScoreValueText.Align = DALTETEC.UI.BitmapFontText.TextAlign.MiddleRight;
		avgspeedScoreValueText.Text = avgSpeedScore.ToString();
		avgspeedScoreValueText.ScreenRect = new DALTETEC.UI.UIRect(0.68f, 0.527f, 0.3f, 0.046f);
		avgspeedScoreValueText.Color = txtColor;
		totalScoreText = new DALTETEC.UI.spill.DaltavikBitmapFontText();
		totalScoreText.Font = UIManager.Instance.GetFont("myriad_medium");
		totalScoreText.Align = DALTETEC.UI.BitmapFontText.TextAlign.MiddleLeft;
		totalScoreText.Text = "{reward_totalscore}";
		totalScoreText.ScreenRect = new DALTETEC.UI.UIRect(0.02f, 0.621f, 0.5f, 0.046f);
		totalScoreText.Color = txtColor;
		totalScoreValueText = new DALTETEC.UI.spill.DaltavikBitmapFontText();
		totalScoreValueText.Font = UIManager.Instance.GetFont("myriad_medium");
		totalScoreValueText.Align = DALTETEC.UI.BitmapFontText.TextAlign.MiddleRight;
		totalScoreValueText.Text = totalScore.ToString();
		totalScoreValueText.ScreenRect = new DALTETEC.UI.UIRect(0.68f, 0.621f, 0.3f, 0.046f);
		totalScoreValueText.Color = txtColor;
		btnContinue = UIHelper.Instance.CreateButton("btn_back", new DALTETEC.UI.UIRect(0.798f, 0.905f, 0.25f, 0.098f), "{btn_sp_continue}");
		btnContinue.onRelease = onContinueRewardRelease;
		btnContinue.TextColor = txtColor;
		// Progress moves to the next level at once, so the Continue handler sees LevelId + 1.
		// Finishing level 2 stores 3, and Continue then opens comic page 5. Score is replaced by
		// this level's total, not added to earlier totals.
		GameInterface.Instance.LevelId = RewardParameters.Instance.LevelId + 1;
		GameInterface.Instance.Score = totalScore;
		// Finishing level 5 unlocks car 2 only the first time, and unlockedCar remembers this for
		// the final page message.
		if (RewardParameters.Instance.LevelId == 5 && !GameInterface.Instance.UnlockCar)
		{
			GameInterface.Instance.UnlockCar = true;
			unlockedCar = true;
		}
		// Because progress is saved here, it is kept even if the player leaves from this page.
		GameInterface.Instance.SavePlayerPrefs();
	}

	public void OnRewardPageExec(DALTETEC.UI.UIController self, float time)
	{
		InterfaceController.Instance.CheckFullscreen();
	}

	/// <summary>
	/// Tears down the reward widgets; the values already written to GameInterface stay.
	/// </summary>
	public void OnRewardPageExit(DALTETEC.UI.UIController self, float time)
	{
		InterfaceController.Instance.DestroyNavBar();
		pageBg.Destroy();
		pageBg = null;
		logo.Destroy();
		logo = null;
		rewardTitle.Destroy();
		rewardTitle = null;
		currentScoreText.Destroy();
		currentScoreText = null;
		currentScoreValueText.Destroy();
		currentScoreValueText = null;
		energySavedText.Destroy();
		energySavedText = null;
		energySavedValueText.Destroy();
		energySavedValueText = null;
		energySavedScoreValueText.Destroy();
		energySavedScoreValueText = null;
		avgspeedText.Destroy();
		avgspeedText = null;
		avgspeedValueText.Destroy();
		avgspeedValueText = null;
		avgspeedScoreValueText.Destroy();
		avgspeedScoreValueText = null;
		totalScoreText.Destroy();
		totalScoreText = null;
		totalScoreValueText.Destroy();
		totalScoreValueText = null;
		UIManager.Instance.DestroyButton(btnContinue);
		btnContinue = null;
	}

	/// <summary>
	/// Shown after a failed level. LevelId is not changed, so Try again replays the same level
	/// through onContinueRewardRelease. Failing level 1 opens comic page 1 and the three-page intro
	/// again, and failing level 4 opens comic page 6. Only the raw RewardParameters score is shown,
	/// without bonuses, and nothing is saved.
	/// </summary>
	public void OnRewardNegativePageEnter(DALTETEC.UI.UIController self, float time)
	{
		Debug.Log("OnRewardNegativePageEnter " + GameInterface.Instance.ExitCode);
		if (StartSceneController.Instance != null)
		{
			StartSceneController.Instance.OnRewardNegativePage(GameInterface.Instance.LevelId, GameInterface.Instance.ExitCode);
		}
		InterfaceController.Instance.CreateNavBar(false, false, false);
		pageBg = UIHelper.Instance.CreateComposition("h_background", new DALTETEC.UI.UIRect(0f, 0.1f, 1f, 0.521f));
		logo = InterfaceController.Instance.CreateOverlay("Offgame", "h_logo_small", 0.688f, 0f);
		missionFailedTitle = new DALTETEC.UI.spill.DaltavikBitmapFontText();
		missionFailedTitle.Font = UIManager.Instance.GetFont("myriad_medium");
		missionFailedTitle.Align = DALTETEC.UI.BitmapFontText.TextAlign.MiddleCenter;
		missionFailedTitle.Text = "{reward_neg_title}";
		missionFailedTitle.ScreenRect = new DALTETEC.UI.UIRect(0.05f, 0.128f, 0.63f, 0.044f);
		missionFailedTitle.Color = txtColor;
		string text = string.Empty;
		// Exit code 2 gives the destroyed message, while codes 3 and 4 both give the captured
		// message. Any other code leaves the feedback line empty.
		switch (GameInterface.Instance.ExitCode)
		{
		case 2:
			text = "{ingame_destroyed}";
			break;
		case 3:
			text = "{ingame_captured}";
			break;
		case 4:
			text = "{ingame_captured}";
			break;
		}
		missionFailedFeedback = new DALTETEC.UI.spill.DaltavikBitmapFontText();
		missionFailedFeedback.Font = UIManager.Instance.GetFont("myriad_big");
		missionFailedFeedback.Align = DALTETEC.UI.BitmapFontText.TextAlign.MiddleCenter;
		missionFailedFeedback.Text = text;
		missionFailedFeedback.ScreenRect = new DALTETEC.UI.UIRect(0.027f, 0.231f, 0.706f, 0.15f);
		missionFailedFeedback.Color = txtColor;
		totalScoreText = new DALTETEC.UI.spill.DaltavikBitmapFontText();
		totalScoreText.Font = UIManager.Instance.GetFont("myriad_medium");
		totalScoreText.Align = DALTETEC.UI.BitmapFontText.TextAlign.MiddleLeft;
		totalScoreText.Text = "{reward_totalscore}";
		// Label and value share one rect; with left and right alignment they land at the two ends
		// of the same row.
		totalScoreText.ScreenRect = new DALTETEC.UI.UIRect(0.027f, 0.44f, 0.706f, 0.042f);
		totalScoreText.Color = txtColor;
		totalScoreValueText = new DALTETEC.UI.spill.DaltavikBitmapFontText();
		totalScoreValueText.Font = UIManager.Instance.GetFont("myriad_medium");
		totalScoreValueText.Align = DALTETEC.UI.BitmapFontText.TextAlign.MiddleRight;
		totalScoreValueText.Text = RewardParameters.Instance.Score.ToString();
		totalScoreValueText.ScreenRect = new DALTETEC.UI.UIRect(0.027f, 0.44f, 0.706f, 0.042f);
		totalScoreValueText.Color = txtColor;
		btnContinue = UIHelper.Instance.CreateButton("btn_back", new DALTETEC.UI.UIRect(0.7f, 0.905f, 0.35f, 0.098f), "{reward_neg_tryagain}");
		btnContinue.onRelease = onContinueRewardRelease;
		btnContinue.TextColor = txtColor;
	}

	public void OnRewardNegativePageExec(DALTETEC.UI.UIController self, float time)
	{
		InterfaceController.Instance.CheckFullscreen();
	}

	public void OnRewardNegativePageExit(DALTETEC.UI.UIController self, float time)
	{
		InterfaceController.Instance.DestroyNavBar();
		pageBg.Destroy();
		pageBg = null;
		logo.Destroy();
		logo = null;
		missionFailedTitle.Destroy();
		missionFailedTitle = null;
		totalScoreText.Destroy();
		totalScoreText = null;
		totalScoreValueText.Destroy();
		totalScoreValueText = null;
		missionFailedFeedback.Destroy();
		missionFailedFeedback = null;
		UIManager.Instance.DestroyButton(btnContinue);
		btnContinue = null;
	}

	/// <summary>
	/// Closing page after comic page 8. StartSceneController is told whether this is the first
	/// visit since the main page, and the music changes only on that first visit. A later entry
	/// keeps the current music and flag state until the main page resets rewardFinalPageVisited.
	/// </summary>
	public void OnRewardFinalPageEnter(DALTETEC.UI.UIController self, float time)
	{
		Debug.Log("OnRewardFinalPageEnter");
		if (StartSceneController.Instance != null)
		{
			StartSceneController.Instance.OnRewardFinalPage(!rewardFinalPageVisited);
		}
		InterfaceController.Instance.CreateNavBar(false, false, false);
		pageBg = UIHelper.Instance.CreateComposition("h_background", new DALTETEC.UI.UIRect(0f, 0.1f, 1f, 0.521f));
		logo = InterfaceController.Instance.CreateOverlay("Offgame", "h_logo_small", 0.688f, 0f);
		missionCompletedTitle = new DALTETEC.UI.spill.DaltavikBitmapFontText();
		missionCompletedTitle.Font = UIManager.Instance.GetFont("myriad_medium");
		missionCompletedTitle.Align = DALTETEC.UI.BitmapFontText.TextAlign.MiddleCenter;
		missionCompletedTitle.Text = "{reward_final_title}";
		missionCompletedTitle.ScreenRect = new DALTETEC.UI.UIRect(0.05f, 0.128f, 0.63f, 0.044f);
		missionCompletedTitle.Color = txtColor;
		missionCompletedFeedback = new DALTETEC.UI.spill.DaltavikBitmapFontText();
		missionCompletedFeedback.Font = UIManager.Instance.GetFont("myriad_big");
		missionCompletedFeedback.Align = DALTETEC.UI.BitmapFontText.TextAlign.MiddleCenter;
		missionCompletedFeedback.Text = "{reward_final_congrats}";
		missionCompletedFeedback.ScreenRect = new DALTETEC.UI.UIRect(0.027f, 0.231f, 0.706f, 0.15f);
		missionCompletedFeedback.Color = txtColor;
		carUnlockedText = new DALTETEC.UI.spill.DaltavikBitmapFontText();
		carUnlockedText.Font = UIManager.Instance.GetFont("myriad_medium");
		carUnlockedText.Align = DALTETEC.UI.BitmapFontText.TextAlign.MiddleCenter;
		carUnlockedText.Text = string.Empty;
		// unlockedCar is true only if this run's reward page just unlocked the car, so a player
		// who unlocked it in an earlier run sees an empty line here.
		if (unlockedCar)
		{
			carUnlockedText.Text = "{reward_final_unlock_car}";
		}
		carUnlockedText.ScreenRect = new DALTETEC.UI.UIRect(0.05f, 0.344f, 0.9f, 0.073f);
		carUnlockedText.Color = txtColor;
		gameCompleteTxt = new DALTETEC.UI.spill.DaltavikBitmapFontText();
		gameCompleteTxt.Font = UIManager.Instance.GetFont("myriad_medium");
		gameCompleteTxt.Align = DALTETEC.UI.BitmapFontText.TextAlign.UpCenter;
		gameCompleteTxt.ScreenRect = new DALTETEC.UI.UIRect(0.02f, 0.65f, 0.96f, 0.85f);
		gameCompleteTxt.Color = txtColor;
		gameCompleteTxt.MultiLine = true;
		gameCompleteTxt.Text = "{game_complete}";
		// Play again returns to the main menu, where Continue stays disabled because LevelId is
		// now 6.
		btnContinue = UIHelper.Instance.CreateButton("btn_back", new DALTETEC.UI.UIRect(0.7f, 0.905f, 0.35f, 0.098f), "{reward_final_playagain}");
		btnContinue.onRelease = onPlayAgainFinalRewardRelease;
		btnContinue.TextColor = txtColor;
		if (!rewardFinalPageVisited)
		{
			LH3Sounds.Instance.ChangeMusic(4, false);
		}
		rewardFinalPageVisited = true;
	}

	public void OnRewardFinalPageExec(DALTETEC.UI.UIController self, float time)
	{
		InterfaceController.Instance.CheckFullscreen();
	}

	/// <summary>
	/// Resets the music on every exit, whether or not this entry changed it.
	/// </summary>
	public void OnRewardFinalPageExit(DALTETEC.UI.UIController self, float time)
	{
		InterfaceController.Instance.DestroyNavBar();
		pageBg.Destroy();
		pageBg = null;
		logo.Destroy();
		logo = null;
		missionCompletedTitle.Destroy();
		missionCompletedTitle = null;
		missionCompletedFeedback.Destroy();
		missionCompletedFeedback = null;
		gameCompleteTxt.Destroy();
		gameCompleteTxt = null;
		carUnlockedText.Destroy();
		carUnlockedText = null;
		UIManager.Instance.DestroyButton(btnContinue);
		btnContinue = null;
		LH3Sounds.Instance.ChangeMusic(0, true);
	}

	/// <summary>
	/// Help page reached from the nav bar. The help lines are right-aligned, and their rect right
	/// edges step from 0.507 down to 0.459, so the lines end in a staggered column beside the help
	/// image. btnhelp5 is disabled, so it only shows a key caption and does not react to presses.
	/// Back returns to whichever state InterfaceController stored in HelpFromPage.
	/// </summary>
	public void OnHelpPageEnter(DALTETEC.UI.UIController self, float time)
	{
		InterfaceController.Instance.CreateNavBar(false, true, false);
		pageBg = UIHelper.Instance.CreateComposition("h_background", new DALTETEC.UI.UIRect(0f, 0.1f, 1f, 0.75f));
		logo = InterfaceController.Instance.CreateOverlay("Offgame", "h_logo_small", 0.688f, 0f);
		helpTitle = new DALTETEC.UI.spill.DaltavikBitmapFontText();
		helpTitle.Font = UIManager.Instance.GetFont("myriad_medium");
		helpTitle.Align = DALTETEC.UI.BitmapFontText.TextAlign.MiddleCenter;
		helpTitle.Text = "{help_title}";
		helpTitle.Color = txtColor;
		helpTitle.ScreenRect = new DALTETEC.UI.UIRect(0.04f, 0.128f, 0.313f, 0.044f);
		help1Text = new DALTETEC.UI.spill.DaltavikBitmapFontText();
		help1Text.Font = UIManager.Instance.GetFont("myriad_small");
		help1Text.Align = DALTETEC.UI.BitmapFontText.TextAlign.MiddleRight;
		help1Text.Text = "{help_drive}";
		help1Text.ScreenRect = new DALTETEC.UI.UIRect(0.102f, 0.302f, 0.405f, 0.044f);
		help1Text.Color = txtColor;
		help2Text = new DALTETEC.UI.spill.DaltavikBitmapFontText();
		help2Text.Font = UIManager.Instance.GetFont("myriad_small");
		help2Text.Align = DALTETEC.UI.BitmapFontText.TextAlign.MiddleRight;
		help2Text.Text = "{help_key_turbo}";
		help2Text.ScreenRect = new DALTETEC.UI.UIRect(0.09f, 0.38f, 0.405f, 0.044f);
		help2Text.Color = txtColor;
		help3Text = new DALTETEC.UI.spill.DaltavikBitmapFontText();
		help3Text.Font = UIManager.Instance.GetFont("myriad_small");
		help3Text.Align = DALTETEC.UI.BitmapFontText.TextAlign.MiddleRight;
		help3Text.Text = "{help_key_bigtruck}";
		help3Text.ScreenRect = new DALTETEC.UI.UIRect(0.078f, 0.46f, 0.405f, 0.044f);
		help3Text.Color = txtColor;
		help4Text = new DALTETEC.UI.spill.DaltavikBitmapFontText();
		help4Text.Font = UIManager.Instance.GetFont("myriad_small");
		help4Text.Align = DALTETEC.UI.BitmapFontText.TextAlign.MiddleRight;
		help4Text.Text = "{help_key_handbrake}";
		help4Text.ScreenRect = new DALTETEC.UI.UIRect(0.066f, 0.525f, 0.405f, 0.044f);
		help4Text.Color = txtColor;
		help5Text = new DALTETEC.UI.spill.DaltavikBitmapFontText();
		help5Text.Font = UIManager.Instance.GetFont("myriad_small");
		help5Text.Align = DALTETEC.UI.BitmapFontText.TextAlign.MiddleRight;
		help5Text.Text = "{help_key_fullscreen}";
		help5Text.ScreenRect = new DALTETEC.UI.UIRect(0.054f, 0.59f, 0.405f, 0.044f);
		help5Text.Color = txtColor;
		btnhelp5 = UIHelper.Instance.CreateButton("btn_spacebar", new DALTETEC.UI.UIRect(0.529f, 0.515f, 0.04f, 0.07292f), "{help_spacebar}");
		btnhelp5.State = DALTETEC.UI.Button.StateType.Disabled;
		btnhelp5.TextColor = txtColor;
		helpBg = InterfaceController.Instance.CreateOverlay("Offgame", "h_help", 0.52f, 0.233f);
		btnBack = UIHelper.Instance.CreateButton("btn_back", new DALTETEC.UI.UIRect(0.798f, 0.88f, 0.25f, 0.098f), "{btn_back}");
		btnBack.onRelease = onHelpBackRelease;
		btnBack.TextColor = txtColor;
	}

	public void OnHelpPageExec(DALTETEC.UI.UIController self, float time)
	{
		InterfaceController.Instance.CheckFullscreen();
	}

	/// <summary>
	/// logo is destroyed but keeps its reference; the next page's Enter replaces it.
	/// </summary>
	public void OnHelpPageExit(DALTETEC.UI.UIController self, float time)
	{
		InterfaceController.Instance.DestroyNavBar();
		pageBg.Destroy();
		pageBg = null;
		logo.Destroy();
		helpTitle.Destroy();
		helpTitle = null;
		help1Text.Destroy();
		help1Text = null;
		help2Text.Destroy();
		help2Text = null;
		help3Text.Destroy();
		help3Text = null;
		help4Text.Destroy();
		help4Text = null;
		help5Text.Destroy();
		help5Text = null;
		helpBg.Destroy();
		helpBg = null;
		UIManager.Instance.DestroyButton(btnBack);
		btnBack = null;
		UIManager.Instance.DestroyButton(btnhelp5);
		btnhelp5 = null;
	}

	/// <summary>
	/// Preload screen. A Fader is added to the UIManager object if it has none, because SendMessage
	/// with default options logs an error when no component handles the method. The page then
	/// starts the fade-out and the dot animation.
	/// </summary>
	public void OnPreloadPageEnter(DALTETEC.UI.UIController self, float time)
	{
		Fader fader = UIManager.Instance.gameObject.GetComponent<Fader>();
		if (null == fader)
		{
			fader = UIManager.Instance.gameObject.AddComponent<Fader>();
		}
		logo = InterfaceController.Instance.CreateOverlay("Offgame", "h_logo_small", 0.688f, 0f);
		loadingText = new DALTETEC.UI.spill.DaltavikBitmapFontText();
		loadingText.Font = UIManager.Instance.GetFont("myriad_medium");
		loadingText.Align = DALTETEC.UI.BitmapFontText.TextAlign.MiddleCenter;
		loadingText.Text = "{loading_text}";
		loadingText.ScreenRect = new DALTETEC.UI.UIRect(0f, 0.68f, 1f, 0.06f);
		// The first dot appears 0.2 s after entry.
		loadingTextBlinkTime = Time.realtimeSinceStartup + 0.2f;
		loadingDotCounter = 0;
		UIManager.Instance.gameObject.SendMessage("StartFadeOut", 0.15f);
	}

	/// <summary>
	/// Advances the dots every 0.2 s of real time, which keeps running even when Time.timeScale is
	/// zero. The counter goes to 1, 2 and 3; step 3 stores -1, so the next increment gives 0 and
	/// the plain text. That makes a four-frame cycle of 0.8 s. The leading spaces grow along with
	/// the dots, which keeps the centered word roughly in place.
	/// </summary>
	public void OnPreloadPageExec(DALTETEC.UI.UIController self, float time)
	{
		float now = Time.realtimeSinceStartup;
		if (!(now > loadingTextBlinkTime))
		{
			return;
		}
		loadingDotCounter++;
		loadingTextBlinkTime = now + 0.2f;
		switch (loadingDotCounter)
		{
		case 0:
			loadingText.Text = "{loading_text}";
			break;
		case 1:
			loadingText.Text = " {loading_text}.";
			break;
		case 2:
			loadingText.Text = "  {loading_text}..";
			break;
		case 3:
			loadingText.Text = "   {loading_text}...";
			loadingDotCounter = -1;
			break;
		}
	}

	/// <summary>
	/// Removes the preload widgets and starts the fade-in on the same UIManager object that
	/// received the fade-out.
	/// </summary>
	public void OnPreloadPageExit(DALTETEC.UI.UIController self, float time)
	{
		logo.Destroy();
		logo = null;
		loadingText.Destroy();
		loadingText = null;
		UIManager.Instance.gameObject.SendMessage("StartFadeIn", 1f);
	}

	/// <summary>
	/// Loading page shown before each level. It displays the mission title for the current LevelId,
	/// the same help lines as the help page, and a load percentage. The in-game red and blue
	/// overlays are set to zero alpha before the level arrives, and the entry time is kept for the
	/// minimum display time. No nav bar is created here.
	/// </summary>
	public void OnLoadingPageEnter(DALTETEC.UI.UIController self, float time)
	{
		if (StartSceneController.Instance != null)
		{
			StartSceneController.Instance.OnDefaultPage();
		}
		Fader fader = UIManager.Instance.gameObject.GetComponent<Fader>();
		if (null == fader)
		{
			Debug.Log("****************************** AddComponent<Fader>");
			fader = UIManager.Instance.gameObject.AddComponent<Fader>();
		}
		pageBg = UIHelper.Instance.CreateComposition("h_background", new DALTETEC.UI.UIRect(0f, 0.1f, 1f, 0.75f));
		logo = InterfaceController.Instance.CreateOverlay("Offgame", "h_logo_small", 0.688f, 0f);
		loadingTitle = new DALTETEC.UI.spill.DaltavikBitmapFontText();
		loadingTitle.Font = UIManager.Instance.GetFont("myriad_medium");
		loadingTitle.Align = DALTETEC.UI.BitmapFontText.TextAlign.MiddleCenter;
		loadingTitle.Text = "{mission_title} " + GameInterface.Instance.LevelId;
		loadingTitle.ScreenRect = new DALTETEC.UI.UIRect(0.05f, 0.128f, 0.63f, 0.044f);
		loadingTitle.Color = txtColor;
		help1Text = new DALTETEC.UI.spill.DaltavikBitmapFontText();
		help1Text.Font = UIManager.Instance.GetFont("myriad_small");
		help1Text.Align = DALTETEC.UI.BitmapFontText.TextAlign.MiddleRight;
		help1Text.Text = "{help_drive}";
		help1Text.ScreenRect = new DALTETEC.UI.UIRect(0.102f, 0.302f, 0.405f, 0.044f);
		help1Text.Color = txtColor;
		help2Text = new DALTETEC.UI.spill.DaltavikBitmapFontText();
		help2Text.Font = UIManager.Instance.GetFont("myriad_small");
		help2Text.Align = DALTETEC.UI.BitmapFontText.TextAlign.MiddleRight;
		help2Text.Text = "{help_key_turbo}";
		help2Text.ScreenRect = new DALTETEC.UI.UIRect(0.09f, 0.38f, 0.405f, 0.044f);
		help2Text.Color = txtColor;
		help3Text = new DALTETEC.UI.spill.DaltavikBitmapFontText();
		help3Text.Font = UIManager.Instance.GetFont("myriad_small");
		help3Text.Align = DALTETEC.UI.BitmapFontText.TextAlign.MiddleRight;
		help3Text.Text = "{help_key_bigtruck}";
		help3Text.ScreenRect = new DALTETEC.UI.UIRect(0.078f, 0.46f, 0.405f, 0.044f);
		help3Text.Color = txtColor;
		help4Text = new DALTETEC.UI.spill.DaltavikBitmapFontText();
		help4Text.Font = UIManager.Instance.GetFont("myriad_small");
		help4Text.Align = DALTETEC.UI.BitmapFontText.TextAlign.MiddleRight;
		help4Text.Text = "{help_key_handbrake}";
		help4Text.ScreenRect = new DALTETEC.UI.UIRect(0.066f, 0.525f, 0.405f, 0.044f);
		help4Text.Color = txtColor;
		help5Text = new DALTETEC.UI.spill.DaltavikBitmapFontText();
		help5Text.Font = UIManager.Instance.GetFont("myriad_small");
		help5Text.Align = DALTETEC.UI.BitmapFontText.TextAlign.MiddleRight;
		help5Text.Text = "{help_key_fullscreen}";
		help5Text.ScreenRect = new DALTETEC.UI.UIRect(0.054f, 0.59f, 0.405f, 0.044f);
		help5Text.Color = txtColor;
		btnhelp5 = UIHelper.Instance.CreateButton("btn_spacebar", new DALTETEC.UI.UIRect(0.529f, 0.515f, 0.04f, 0.07292f), "{help_spacebar}");
		btnhelp5.State = DALTETEC.UI.Button.StateType.Disabled;
		btnhelp5.TextColor = txtColor;
		helpBg = InterfaceController.Instance.CreateOverlay("Offgame", "h_help", 0.52f, 0.233f);
		loadingText = new DALTETEC.UI.spill.DaltavikBitmapFontText();
		loadingText.Font = UIManager.Instance.GetFont("myriad_medium");
		loadingText.Align = DALTETEC.UI.BitmapFontText.TextAlign.MiddleCenter;
		loadingText.Text = "{loading_text} 0%";
		loadingText.ScreenRect = new DALTETEC.UI.UIRect(0f, 0.68f, 1f, 0.06f);
		InterfaceController.Instance.IngameStates.SetRedOverlaysAlpha(0f);
		InterfaceController.Instance.IngameStates.SetBlueOverlaysAlpha(0f);
		UIManager.Instance.gameObject.SendMessage("StartFadeOut", 0.15f);
		loadingEnterTimer = time;
	}

	/// <summary>
	/// Each frame shows the streaming progress of scene LevelId + 1 as a rounded percentage. It
	/// starts the async load of scene LevelId * 2 once that scene can be loaded, no load is
	/// running, and for levels 1 and 2 the hold time has passed. For example, LevelId 3 watches
	/// scene 4 and loads scene 6. The isLoadingLevel check stops the load from being requested
	/// again on later frames.
	/// </summary>
	public void OnLoadingPageExec(DALTETEC.UI.UIController self, float time)
	{
		int progress = Mathf.RoundToInt(Application.GetStreamProgressForLevel(GameInterface.Instance.LevelId + 1) * 100f);
		loadingText.Text = "{loading_text} " + progress + "%";
		bool holdForHelp = false;
		if (GameInterface.Instance.LevelId == 1 || GameInterface.Instance.LevelId == 2)
		{
			// The hold lasts while no more than 5 seconds have passed: entering at time 10.0 still
			// holds at 15.0 and releases after it.
			holdForHelp = time - loadingEnterTimer <= 5f;
		}
		if (!Application.isLoadingLevel && Application.CanStreamedLevelBeLoaded(GameInterface.Instance.LevelId + 1) && !holdForHelp)
		{
			Application.LoadLevelAsync(GameInterface.Instance.LevelId * 2);
		}
	}

	/// <summary>
	/// Unlike the other Exit callbacks, this one does not call DestroyNavBar, matching
	/// OnLoadingPageEnter, which created no nav bar.
	/// </summary>
	public void OnLoadingPageExit(DALTETEC.UI.UIController self, float time)
	{
		pageBg.Destroy();
		pageBg = null;
		logo.Destroy();
		logo = null;
		loadingTitle.Destroy();
		loadingTitle = null;
		help1Text.Destroy();
		help1Text = null;
		help2Text.Destroy();
		help2Text = null;
		help3Text.Destroy();
		help3Text = null;
		help4Text.Destroy();
		help4Text = null;
		help5Text.Destroy();
		help5Text = null;
		UIManager.Instance.DestroyButton(btnhelp5);
		btnhelp5 = null;
		helpBg.Destroy();
		helpBg = null;
		loadingText.Destroy();
		loadingText = null;
		UIManager.Instance.gameObject.SendMessage("StartFadeIn", 3f);
	}

	/// <summary>
	/// Level-select handlers: each sets the level and goes straight to loading, with no car choice
	/// or comic and no save.
	/// </summary>
	protected void onCheatLevel1Release()
	{
		GameInterface.Instance.LevelId = 1;
		onStartGameplay();
	}

	protected void onCheatLevel2Release()
	{
		GameInterface.Instance.LevelId = 2;
		onStartGameplay();
	}

	protected void onCheatLevel3Release()
	{
		GameInterface.Instance.LevelId = 3;
		onStartGameplay();
	}

	protected void onCheatLevel4Release()
	{
		GameInterface.Instance.LevelId = 4;
		onStartGameplay();
	}

	protected void onCheatLevel5Release()
	{
		GameInterface.Instance.LevelId = 5;
		onStartGameplay();
	}

	/// <summary>
	/// These handlers only log and play the click sound.
	/// </summary>
	protected void onLth1Release()
	{
		Debug.Log("onLth1Release");
		LH3Sounds.Instance.PlayClickSound();
	}

	protected void onLth2Release()
	{
		Debug.Log("onLth2Release");
		LH3Sounds.Instance.PlayClickSound();
	}

	/// <summary>
	/// Car choice Continue always starts the intro comic at page 1, because this page is reached
	/// only from a new game.
	/// </summary>
	private void onChooseContinue()
	{
		LH3Sounds.Instance.PlayClickSound();
		comicPageId = 1;
		InterfaceController.Instance.State = InterfaceController.ComicPage;
	}

	/// <summary>
	/// Starts a new game by resetting level and score and saving at once, so the old save is
	/// overwritten before the first level begins. From then on, the main page Continue stays
	/// disabled until a level is finished.
	/// </summary>
	protected void onPlayRelease()
	{
		Debug.Log("onPlayRelease");
		LH3Sounds.Instance.PlayClickSound();
		GameInterface.Instance.LevelId = 1;
		GameInterface.Instance.Score = 0;
		GameInterface.Instance.SavePlayerPrefs();
		InterfaceController.Instance.State = InterfaceController.ChoosePage;
	}

	protected void onPlayAgainFinalRewardRelease()
	{
		LH3Sounds.Instance.PlayClickSound();
		InterfaceController.Instance.State = InterfaceController.MainPage;
	}

	/// <summary>
	/// With only two car ids, moving to the previous car and to the next car are the same toggle,
	/// so this delegates.
	/// </summary>
	protected void onChoosePrevCar()
	{
		onChooseNextCar();
	}

	/// <summary>
	/// Toggles CarId between 1 and 2; any id other than 1 goes to 1. Choosing car 2 while it is
	/// locked hides Continue and shows the lock text and overlay, so the player has to toggle back
	/// to go on. Returning to car 1 always restores them. The scene is then set up again for the
	/// new id.
	/// </summary>
	protected void onChooseNextCar()
	{
		LH3Sounds.Instance.PlayClickSound();
		if (GameInterface.Instance.CarId == 1)
		{
			GameInterface.Instance.CarId = 2;
			if (!GameInterface.Instance.UnlockCar)
			{
				btnContinue.Visibility = false;
				unlockText.Visibility = true;
				unlockOverlay.Visibility = true;
			}
		}
		else
		{
			GameInterface.Instance.CarId = 1;
			btnContinue.Visibility = true;
			unlockText.Visibility = false;
			unlockOverlay.Visibility = false;
		}
		StartSceneController.Instance.SetupGfx(GameInterface.Instance.CarId);
	}

	/// <summary>
	/// Main page Continue maps the saved LevelId to the comic shown before that level: 2 to 4, 3 to
	/// 5, 4 to 6 and 5 to 7, that is, page LevelId + 2. The button is enabled only for those four
	/// values.
	/// </summary>
	protected void onContinueStartPageRelease()
	{
		Debug.Log("onContinueStartPageRelease");
		LH3Sounds.Instance.PlayClickSound();
		switch (GameInterface.Instance.LevelId)
		{
		case 2:
			comicPageId = 4;
			InterfaceController.Instance.State = InterfaceController.ComicPage;
			break;
		case 3:
			comicPageId = 5;
			InterfaceController.Instance.State = InterfaceController.ComicPage;
			break;
		case 4:
			comicPageId = 6;
			InterfaceController.Instance.State = InterfaceController.ComicPage;
			break;
		case 5:
			comicPageId = 7;
			InterfaceController.Instance.State = InterfaceController.ComicPage;
			break;
		}
		InterfaceController.Instance.State = InterfaceController.ComicPage;
	}

	/// <summary>
	/// Shared by the reward page and the failure page. LevelId here is the level to play next: the
	/// following level after a win, the same level after a loss. Level 1 replays the intro from
	/// page 1, and LevelId 2 to 6 maps to comic page LevelId + 2. LevelId 6, reached only by
	/// finishing level 5, shows page 8, which leads to the final page. Any other value leaves the
	/// state unchanged.
	/// </summary>
	protected void onContinueRewardRelease()
	{
		Debug.Log("onContinueRewardRelease " + GameInterface.Instance.LevelId);
		LH3Sounds.Instance.PlayClickSound();
		switch (GameInterface.Instance.LevelId)
		{
		case 1:
			comicPageId = 1;
			InterfaceController.Instance.State = InterfaceController.ComicPage;
			break;
		case 2:
			comicPageId = 4;
			InterfaceController.Instance.State = InterfaceController.ComicPage;
			break;
		case 3:
			comicPageId = 5;
			InterfaceController.Instance.State = InterfaceController.ComicPage;
			break;
		case 4:
			comicPageId = 6;
			InterfaceController.Instance.State = InterfaceController.ComicPage;
			break;
		case 5:
			comicPageId = 7;
			InterfaceController.Instance.State = InterfaceController.ComicPage;
			break;
		case 6:
			comicPageId = 8;
			InterfaceController.Instance.State = InterfaceController.ComicPage;
			break;
		}
	}

	/// <summary>
	/// Returns to the page the help screen was opened from, as stored by InterfaceController.
	/// </summary>
	protected void onHelpBackRelease()
	{
		Debug.Log("onHelpBackRelease");
		LH3Sounds.Instance.PlayClickSound();
		InterfaceController.Instance.State = InterfaceController.Instance.HelpFromPage;
	}

	/// <summary>
	/// Common start of a level for the comic pages and the level-select handlers. It notifies
	/// GameInterface and switches to the loading page, whose Exec starts the scene load.
	/// </summary>
	protected void onStartGameplay()
	{
		Debug.Log("onStartGameplay");
		LH3Sounds.Instance.PlayClickSound();
		GameInterface.Instance.OnLoadNewLevel();
		InterfaceController.Instance.State = InterfaceController.LoadingPage;
	}
}
