/*
 * Builds, refreshes and removes the in-race HUD: the track progress marker, damage and capture
 * bars, timer, score, the boost bar with its fire effect, the big-truck meter with blinking key
 * instructions and a one-time tutorial, and the red/blue light overlays. OnRacePageEnter creates
 * every overlay and text, OnRacePageExec is called repeatedly with the current time and feeds game
 * values into the Update helpers, and OnRacePageExit destroys everything and resets the cached
 * state. Exec uses objects made in Enter, so Enter must run first. Cached positions start at -1 so
 * the first update always applies a layout.
 */
using System;
using UnityEngine;
using DALTETEC.Core;
using DALTETEC.UI;
using DALTETEC.Math;
using DALTETEC.UI.spill;

public class IngameStates {

	/// <summary>
	/// Last applied position of each moving HUD element. -1 lies outside every value the Update
	/// helpers compute, so the first call always moves the overlay; later calls skip work when the
	/// value is unchanged.
	/// </summary>
	protected float playerCheckY = -1;
	protected float energyBarX = -1;
	/// <summary>
	/// Last score written to the text. OnRacePageExec compares Gameplay.Instance.Score against it
	/// so the text is only rebuilt when the score changes.
	/// </summary>
	protected int scoreValue = -1;
	protected float boostBgX = -1;
	protected float bgX = -1;
	protected float capturedBarX = -1;
	protected float bigTruckBarValue= -1;
	/// <summary>
	/// Time of the last blink toggle of the big-truck instructions, or -1 while no blink cycle
	/// runs. The start timer records when the cycle began, so the blinking can stop after 5
	/// seconds.
	/// </summary>
	protected float bigTruckInstructionsTimer= -1;
	protected float  bigTruckInstructionsStartTimer= -1;

	// Tutorial variables
	protected float bigTruckTutorialTimer = -1;
	/// <summary>
	/// Same pair for the tutorial blink, which stops after 4 seconds. Both are -1 until
	/// OnTruckActivation starts them.
	/// </summary>
	protected float bigTruckTutorialStartTimer= -1;


	/// <summary>
	/// Player components cached on the first PLAY or INIT frame of OnRacePageExec; initialized
	/// tells whether that lookup has run.
	/// </summary>
	protected VehicleTrackData playerTrackData;
	protected Health playerHealth;
	protected Turbo playerTurbo;
	protected bool initialized = false;

	protected Color textColorYellow = new Color(1, 0.6823530f, 0, 1);

	protected Overlay progressBg;
	protected Overlay playerCheck;
	protected Overlay damageBg;
	protected Overlay damageBar;
	protected Overlay damageBgCap;
	protected Overlay watch;
	protected BitmapFontText timerTxt;
	protected BitmapFontText scoreTitleTxt;
	protected BitmapFontText scoreValueTxt;
	protected Overlay boostBg;
	protected Overlay boostLevel;
	protected Overlay capturedBg;
	protected Overlay capturedBar;
	protected Overlay capturedBgCap;
	protected Overlay bigTruckBg;
	protected Overlay bigTruckBar;
	/// <summary>
	/// Source-image bounds of the full big-truck bar texture, captured in OnRacePageEnter.
	/// UpdateTruckBar crops from these each call, not from the already cropped rect.
	/// </summary>
	protected float bigTruckBarTop;
	protected float bigTruckBarBottom;
	protected float bigTruckBarLeft;
	protected float bigTruckBarRight;
	/// <summary>
	/// Last seen disabled and activable flags. UpdateTruckBar compares the incoming flags with them
	/// so that it only acts when a flag changes.
	/// </summary>
	protected bool bigTruckDisabled;
	protected Overlay bigTruckDisabledOverlay;
	protected Overlay bigTruckKeyInstructions;
	protected DaltavikBitmapFontText bigTruckTextInstructions;
	protected DaltavikBitmapFontText bigTruckTextInstructionsSuffix;
	protected bool bigTruckActivable;

	// Tutorial overlays
	protected Overlay bigTruckKeyTutorial;
	protected DaltavikBitmapFontText bigTruckTextTutorial;
	protected DaltavikBitmapFontText bigTruckTextTutorialSuffix;
	
	protected FireFX fireFx;
	protected Overlay boostBarEnd;
	protected Overlay boostBarBegin;

	protected Overlay redlightOverlay;
	protected Overlay bluelightOverlay;

	/// <summary>
	/// Alpha is stored here even while the overlays do not exist. InitializeRedBlueOverlays resets
	/// both alphas to 0 when it creates them.
	/// </summary>
	protected Color redlightOverlayColor = new Color(1, 1, 1, 1);
	protected Color bluelightOverlayColor = new Color(1, 1, 1, 1);

	/// <summary>
	/// When set, the instruction blink cycle in OnRacePageExec always takes its hide branch, so the
	/// instructions are never shown again.
	/// </summary>
	protected bool _aiEnabled;

	public IngameStates() {
	}

	public void IsPlayerAiEnabled(bool flag) {
		_aiEnabled = flag;
	}

	/// <summary>
	/// timerTxt exists only between OnRacePageEnter and OnRacePageExit.
	/// </summary>
	public void UpdateHudTime(float time) {
		timerTxt.Text = StringUtils.MillisecondsToTime(time);
	}

	/// <summary>
	/// value is a percentage. It slides the fixed-width bar instead of shrinking it: x = 0.795 +
	/// 0.197 * (1 - value / 100). At 100 x is 0.795 (bar fully out), at 0 x is about 0.992, the
	/// spot where the bar and its cap are created. For example, 50 gives 0.8935.
	/// </summary>
	public void UpdateEnergyBar(float value) {
		float x = 0.795f + 0.19699997f * (1f - value * .01f);
		// Exact float compare: the rect is rebuilt only when the computed position differs from
		// the last one.
		if (x == energyBarX) return;
		damageBar.ScreenRect = new Rect(x * Screen.width, .825f * Screen.height, .228f * Screen.width, .035f * Screen.height);
		energyBarX = x;
	}

	/// <summary>
	/// Same sliding formula as the energy bar, on the capture row at 0.883 of the screen height.
	/// </summary>
	public void UpdateCapturedBar(float value) {
		float x = 0.795f + 0.19699997f * (1f - value * .01f);
		if (x == capturedBarX) return;
		capturedBar.ScreenRect = new Rect(x * Screen.width, .883f * Screen.height, .228f * Screen.width, .035f * Screen.height);
		capturedBarX = x;
	}

	/// <summary>
	/// value is the track fraction 0..1, and the marker moves upward as it grows: y = 0.165 + 0.595
	/// * (1 - value). 0 gives 0.76, the start y used in OnRacePageEnter, 1 gives 0.165, and 0.5
	/// gives 0.4625. Width and height are kept.
	/// </summary>
	public void UpdateMap(float value) {
		float y = 0.165f + 0.59499997f * (1f - value);
		if (y == playerCheckY) return;
		playerCheck.ScreenRect = new Rect(.02f * Screen.width, y * Screen.height, playerCheck.ScreenRect.width, playerCheck.ScreenRect.height);
		playerCheckY = y;
	}

	/// <summary>
	/// Fills the meter from the bottom with no change cache, so it runs on every call. With v =
	/// value / 100, the source rect starts (1 - v) of the way down the texture with v of its
	/// height. The screen rect is pushed down 57 * (1 - v) pixels and is 57 * v tall; v = 0.25
	/// gives an offset of 42.75 and a height of 14.25.
	/// </summary>
	public void UpdateTruckBar(float value, bool activable, bool disabled) {
		float v = value * .01f;
		bigTruckBar.ImageRect = new Rect(bigTruckBar.ImageRect.xMin, bigTruckBarTop + (bigTruckBarBottom - bigTruckBarTop) * (1 - v), bigTruckBar.ImageRect.width, (bigTruckBarBottom - bigTruckBarTop) * v);
		bigTruckBar.ScreenRect = new Rect(.031f * Screen.width, .84f * Screen.height + 57 * (1 - v), bigTruckBar.ScreenRect.width, 57 * v);

		// Rising edge of activable: show the instructions and start the blink cycle that
		// OnRacePageExec advances.
		if (!bigTruckActivable && activable == true) {
			// just activated
			bigTruckActivable = true;
			bigTruckKeyInstructions.Visibility = true;
			bigTruckTextInstructions.Visibility = true;
			bigTruckTextInstructionsSuffix.Visibility = true;
			bigTruckInstructionsTimer = TimeManager.Instance.MasterSource.TotalTime;
			bigTruckInstructionsStartTimer = bigTruckInstructionsTimer;
		} else if (!activable && bigTruckActivable) {
			// just de-activated
			bigTruckActivable = false;
			// Setting -1 stops the blink loop in OnRacePageExec.
			bigTruckInstructionsTimer = -1;
			bigTruckKeyInstructions.Visibility = false;
			bigTruckTextInstructions.Visibility = false;
			bigTruckTextInstructionsSuffix.Visibility = false;
		}

		// Entering the disabled state shows the sign and stops the instructions. bigTruckActivable
		// is left as it is, so the instructions restart only after activable goes false and then
		// true again.
		if (disabled && !bigTruckDisabled) {
			bigTruckDisabled = true;
			bigTruckDisabledOverlay.Visibility = true;
			bigTruckInstructionsTimer = -1;
			bigTruckKeyInstructions.Visibility = false;
			bigTruckTextInstructions.Visibility = false;
			bigTruckTextInstructionsSuffix.Visibility = false;
		} else if (!disabled && bigTruckDisabled) {
			bigTruckDisabled = false;
			bigTruckDisabledOverlay.Visibility = false;
		}
	}

	/// <summary>
	/// Advances the fire texture by time * 60. Turbo levels 1 to 5 choose the bar's left edge x,
	/// the level label's x (xs) and how the filled part is split; any other level keeps the
	/// defaults 0.895, 0.895 and 0.5. UIRect arguments here are screen fractions, while Rect
	/// arguments are multiplied by Screen.width and Screen.height.
	/// </summary>
	public void UpdateBoost(float value, int level, float time) {
		fireFx.UpdateTexture(time * 60);
		float x = 0.895f;
		float xs = 0.895f;
		float percBeginWidth = 0.5f;
		switch (level) {
		case 1:
			x = 0.895f;
			xs = 0.819f;
			percBeginWidth = 0.65f;
			break;
		case 2:
			x = 0.794f;
			xs = 0.717f;
			percBeginWidth = 0.5f;
			break;
		case 3:
			x = 0.694f;
			xs = 0.617f;
			percBeginWidth = 0.4f;
			break;
		case 4:
			x = 0.592f;
			xs = 0.516f;
			percBeginWidth = 0.35f;
			break;
		case 5:
			x = 0.492f;
			xs = 0.416f;
			percBeginWidth = 0.3f;
			break;
		}
		float percEndWidth = 1 - percBeginWidth;
		// The bar fills from the right. The filled span starts at x + maxWidth * percEmpty: the
		// End piece takes percBeginWidth of it and the Begin piece takes the rest. At level 2 with
		// fill 0.5, maxWidth is 0.206, the span starts at 0.897, End is 0.0515 wide, and Begin
		// starts at 0.9485 and is 0.0515 wide.
		float maxWidth = 1f - x;
		float percFill = playerTurbo.TurboPerc();
		float percEmpty = 1 - percFill;
		boostBarEnd.ScreenRect = new UIRect(x + maxWidth * percEmpty, 0.925f, maxWidth * percFill * percBeginWidth, 0.08f);
		boostBarBegin.ScreenRect = new UIRect(x + maxWidth * percEmpty + maxWidth * percFill * percBeginWidth, .925f, maxWidth * percFill * percEndWidth, 0.08f);
		// A level change moves the background and swaps the label overlay for the "h_boostx" +
		// level image. Because boostBgX starts at -1, this also runs on the first call after
		// entering the page.
		if (x != boostBgX) {
			boostBg.ScreenRect = new Rect(x * Screen.width, .94f * Screen.height, boostBg.ScreenRect.width, boostBg.ScreenRect.height);
			boostBgX = x;
			boostLevel.Destroy();
			boostLevel = InterfaceController.Instance.CreateOverlay("Ingame", "h_boostx" + level, xs, .927f);
		}
	}

	/// <summary>
	/// The null check lets this be called after OnRacePageExit has cleared the text.
	/// </summary>
	public void UpdateScore(int value) {
		if (scoreValueTxt != null)
		{
			scoreValueTxt.Text = "" + value;
		}
	}

	/// <summary>
	/// Consumes the one-shot TruckTutorial flag on GameInterface and starts the tutorial blink
	/// timers, so the tutorial plays only while that flag is set.
	/// </summary>
	public void OnTruckActivation() {
		if(GameInterface.Instance.TruckTutorial) {
			GameInterface.Instance.TruckTutorial = false;
			bigTruckTutorialTimer = TimeManager.Instance.MasterSource.TotalTime;
			bigTruckTutorialStartTimer = bigTruckTutorialTimer;
			Debug.Log("OnTruckActivation");
		}
	}

	/// <summary>
	/// Returns early if the overlays already exist. The guard checks only the red overlay because
	/// both are created together. Both start fully transparent.
	/// </summary>
	public void InitializeRedBlueOverlays() {
		if (redlightOverlay != null) {
			return;
		}
		redlightOverlayColor.a = 0;
		bluelightOverlayColor.a = 0;
		redlightOverlay = InterfaceController.Instance.CreateOverlay("Ingame", "h_lightred", 0.358f, 0);
		redlightOverlay.Color = redlightOverlayColor;
		bluelightOverlay = InterfaceController.Instance.CreateOverlay("Ingame", "h_lightblue", 0, 0);
		bluelightOverlay.Color = bluelightOverlayColor;
	}

	/// <summary>
	/// Stores the alpha and applies it only if the overlay exists.
	/// </summary>
	public void SetRedOverlaysAlpha(float a) {
		redlightOverlayColor.a = a;
		if (redlightOverlay != null) {
			redlightOverlay.Color = redlightOverlayColor;
		}
	}

	public void SetBlueOverlaysAlpha(float a) {
		bluelightOverlayColor.a = a;
		if (bluelightOverlay != null) {
			bluelightOverlay.Color = bluelightOverlayColor;
		}
	}

	/// <summary>
	/// The guard checks only the red overlay, relying on InitializeRedBlueOverlays creating both
	/// together.
	/// </summary>
	public void DestroyRedBlueOverlays() {
		if (redlightOverlay == null) {
			return;
		}
		bluelightOverlay.Destroy();
		bluelightOverlay = null;
		redlightOverlay.Destroy();
		redlightOverlay = null;
	}

	// Add hud overlays and initial message on page enter
	public void OnRacePageEnter(UIController self, float time) {

		// Entry point that builds the HUD for a new race.
		Debug.Log("***OnRacePageEnter***");
		// restore sound volumes
		SoundsManager.Instance.RestoreVolumes();

		// Ensure time multiplier is normal
		TimeManager.Instance.MasterSource.TimeMultiplier = 1.0f;

		// Destroying first and then creating again gives fresh, transparent light overlays even if
		// a previous race left some behind.
		DestroyRedBlueOverlays();
		InitializeRedBlueOverlays();

		InterfaceController.Instance.CreateNavBar(false, false, true);

		// Background
		progressBg = InterfaceController.Instance.CreateOverlay("Ingame", "h_progressBar", .011f, .154f);

		playerCheck = InterfaceController.Instance.CreateOverlay("Ingame", "h_playerCheck", .02f, .76f);
		// Background
		damageBg = InterfaceController.Instance.CreateOverlay("Ingame", "h_damagebg", .741f, .819f);
		// Damage value
		damageBar = InterfaceController.Instance.CreateOverlay("Ingame", "h_damagebar", 0.992f, .825f);
		// Damage cap
		damageBgCap = InterfaceController.Instance.CreateOverlay("Ingame", "h_barcap", 0.992f, .825f);
		// Watch
		watch = InterfaceController.Instance.CreateOverlay("Ingame", "h_stopwatch", .431f, .015f);
		// Time text
		timerTxt = new BitmapFontText();
		timerTxt.Font = UIManager.Instance.GetFont("myriad_big");
		timerTxt.Transform = DALTETECMatrix4x4.TRS(DALTETECVector3.zero, DALTETECQuaternion.identity, new DALTETECVector3(1, 1, 1));
		timerTxt.ScreenRect = new Rect(.48f * Screen.width, -.01f * Screen.height, .5f * Screen.width, .048f * Screen.height);
		timerTxt.Text = StringUtils.MillisecondsToTime(0 );
		timerTxt.Color = textColorYellow;
		timerTxt.Align = BitmapFontText.TextAlign.UpLeft;
		// Boost background
		boostBg = InterfaceController.Instance.CreateOverlay("Ingame", "h_boostbg", .895f, .94f); 
		// Boost x1
		boostLevel = InterfaceController.Instance.CreateOverlay("Ingame", "h_boostx1", .819f, .927f); 
		// Capture background
		capturedBg = InterfaceController.Instance.CreateOverlay("Ingame", "h_capturebg", 0.741f, 0.877f); 
		// Capture bar
		capturedBar = InterfaceController.Instance.CreateOverlay("Ingame", "h_capturebar", 0.992f, .883f);
		// Capture cap
		capturedBgCap = InterfaceController.Instance.CreateOverlay("Ingame", "h_barcap", 0.992f, .883f);
		// Score title
		scoreTitleTxt = new DaltavikBitmapFontText();
		scoreTitleTxt.Font = UIManager.Instance.GetFont("myriad_medium");
		scoreTitleTxt.Align = BitmapFontText.TextAlign.MiddleRight;
		scoreTitleTxt.Transform = DALTETECMatrix4x4.TRS(DALTETECVector3.zero, DALTETECQuaternion.identity, new DALTETECVector3(1, 1, 1));
		scoreTitleTxt.Text = "{ingame_hud_score}";
		scoreTitleTxt.Color = textColorYellow;
		scoreTitleTxt.ScreenRect = new Rect(.58f * Screen.width, 0.0225f * Screen.height, .405f * Screen.width, .048f * Screen.height); 
		// Score value
		scoreValueTxt = new BitmapFontText();
		scoreValueTxt.Font = UIManager.Instance.GetFont("myriad_medium");
		scoreValueTxt.Align = BitmapFontText.TextAlign.UpRight;
		scoreValueTxt.ScreenRect = new Rect(.755f * Screen.width, .075f * Screen.height, .28f * Screen.width, .2f * Screen.height); 
		scoreValueTxt.Transform = DALTETECMatrix4x4.TRS(DALTETECVector3.zero, DALTETECQuaternion.identity, new DALTETECVector3(.95f , .95f, 1));
		// Starts from the current game score.
		scoreValueTxt.Text = "" + Gameplay.Instance.Score;
		scoreValueTxt.Color = textColorYellow;

		bigTruckBg = InterfaceController.Instance.CreateOverlay("Ingame", "h_bigtruck_off", .014f, .819f);
		bigTruckBar = InterfaceController.Instance.CreateOverlay("Ingame", "h_bigtruckGREEN_on", .031f, .840f);
		bigTruckDisabledOverlay = InterfaceController.Instance.CreateOverlay("Ingame", "h_bigtruck_sign", .031f, .840f);
		// The disabled sign stays hidden until UpdateTruckBar sees the disabled flag go up.
		bigTruckDisabledOverlay.Visibility = false;
		bigTruckBarValue = -1;
		// Stores the full-texture bounds before any cropping, for UpdateTruckBar.
		bigTruckBarTop = bigTruckBar.ImageRect.yMin;
		bigTruckBarBottom = bigTruckBar.ImageRect.yMax;
		bigTruckBarLeft = bigTruckBar.ImageRect.xMin;
		bigTruckBarRight = bigTruckBar.ImageRect.xMax;

		bigTruckKeyInstructions = InterfaceController.Instance.CreateOverlay("Ingame", "key_v", .15f, .83f);
		bigTruckKeyInstructions.Visibility = false;
		
		bigTruckTextInstructions = new DaltavikBitmapFontText();
		bigTruckTextInstructions.Font = UIManager.Instance.GetFont("myriad_small");
		bigTruckTextInstructions.Visibility = false;
		bigTruckTextInstructions.Align = BitmapFontText.TextAlign.MiddleLeft;
		bigTruckTextInstructions.Transform = DALTETECMatrix4x4.TRS(DALTETECVector3.zero, DALTETECQuaternion.identity, new DALTETECVector3(1, 1, 1));
		bigTruckTextInstructions.Text = "{ingame_bigtruck_instructions_prefix}";
		bigTruckTextInstructions.ScreenRect = new UIRect(0.24f, 0.815f, 0.8f, 0.15f);
		bigTruckTextInstructions.Color = textColorYellow;
		// If the base text still begins with the raw "{ingame" placeholder, the text is blanked so
		// the placeholder is not drawn.
		if (bigTruckTextInstructions.BaseText.StartsWith("{ingame")) {
			bigTruckTextInstructions.Text = string.Empty;
		}
		
		bigTruckTextInstructionsSuffix = new DaltavikBitmapFontText();
		bigTruckTextInstructionsSuffix.Font = UIManager.Instance.GetFont("myriad_small");
		bigTruckTextInstructionsSuffix.Visibility = false;
		bigTruckTextInstructionsSuffix.Align = BitmapFontText.TextAlign.MiddleLeft;
		bigTruckTextInstructionsSuffix.Transform = DALTETECMatrix4x4.TRS(DALTETECVector3.zero, DALTETECQuaternion.identity, new DALTETECVector3(1, 1, 1));
		bigTruckTextInstructionsSuffix.Text = "{ingame_bigtruck_instructions_suffix}";
		bigTruckTextInstructionsSuffix.ScreenRect = new UIRect(0.24f, 0.815f, 0.8f, 0.15f);
		bigTruckTextInstructionsSuffix.Color = textColorYellow;
		bigTruckTextInstructionsSuffix.Visibility = false;
		if (bigTruckTextInstructionsSuffix.BaseText.StartsWith("{ingame")) {
			bigTruckTextInstructionsSuffix.Text = string.Empty;
		}
		// Place instructions message in a row
		float tlw = bigTruckTextInstructions.TextSize.x;
		float tsw = bigTruckTextInstructionsSuffix.TextSize.x;
		float mp = 5f;
		float totalWidth = tlw + tsw + bigTruckKeyInstructions.ScreenRect.width + mp + mp;
		float startX = 95;
		// Lays out the prefix, key image and suffix left to right from 95 pixels, with 5-pixel
		// gaps. A 120-pixel prefix and a 40-pixel key put the key at 220 and the suffix at 265.
		bigTruckTextInstructions.ScreenRect = new Rect(startX, bigTruckTextInstructions.ScreenRect.y, tlw,  bigTruckTextInstructions.ScreenRect.height);
		bigTruckKeyInstructions.ScreenRect = new Rect(startX + tlw + mp, bigTruckKeyInstructions.ScreenRect.y, bigTruckKeyInstructions.ScreenRect.width, bigTruckKeyInstructions.ScreenRect.height);
		bigTruckTextInstructionsSuffix.ScreenRect = new Rect(startX + tlw + mp + bigTruckKeyInstructions.ScreenRect.width + mp, bigTruckTextInstructionsSuffix.ScreenRect.y, tsw,  bigTruckTextInstructionsSuffix.ScreenRect.height);

		// ---------------- TUTORIAL element SETUP
		bigTruckTextTutorial = new DaltavikBitmapFontText();
		bigTruckTextTutorial.Font = UIManager.Instance.GetFont("myriad_small");
		bigTruckTextTutorial.Align = BitmapFontText.TextAlign.MiddleRight;
		bigTruckTextTutorial.Transform = DALTETECMatrix4x4.TRS(DALTETECVector3.zero, DALTETECQuaternion.identity, new DALTETECVector3(1, 1, 1));
		bigTruckTextTutorial.Text = "{ingame_bigtruck_tutorial_prefix}";
		bigTruckTextTutorial.ScreenRect = new UIRect(0.11f, 0.4f, 0.7f, 0.05f);
		bigTruckTextTutorial.Color = textColorYellow;
		bigTruckTextTutorial.Visibility = false;
		// Clears any tutorial blink left from an earlier race before OnTruckActivation can start a
		// new one.
		bigTruckTutorialTimer = -1f;
		bigTruckTutorialStartTimer = -1f;
		if (bigTruckTextTutorial.BaseText.StartsWith("{ingame")) {
			bigTruckTextTutorial.Text = string.Empty;
		}
		
		bigTruckTextTutorialSuffix = new DaltavikBitmapFontText();
		bigTruckTextTutorialSuffix.Font = UIManager.Instance.GetFont("myriad_small");
		bigTruckTextTutorialSuffix.Align = BitmapFontText.TextAlign.MiddleRight;
		bigTruckTextTutorialSuffix.Transform = DALTETECMatrix4x4.TRS(DALTETECVector3.zero, DALTETECQuaternion.identity, new DALTETECVector3(1, 1, 1));
		bigTruckTextTutorialSuffix.Text = "{ingame_bigtruck_tutorial_suffix}";
		bigTruckTextTutorialSuffix.ScreenRect = new UIRect(0.11f, 0.4f, 0.7f, 0.05f);
		bigTruckTextTutorialSuffix.Color = textColorYellow;
		bigTruckTextTutorialSuffix.Visibility = false;
		if (bigTruckTextTutorialSuffix.BaseText.StartsWith("{ingame")) {
			bigTruckTextTutorialSuffix.Text = string.Empty;
		}

		bigTruckKeyTutorial = InterfaceController.Instance.CreateOverlay("Ingame", "LRArrows", .82f, .4f);
		bigTruckKeyTutorial.Visibility = false;

		float tltw = bigTruckTextTutorial.TextSize.x;
		float ttsw =  bigTruckTextTutorialSuffix.TextSize.x;
		float tmp = 5f;
		float ttotalWidth = tltw + ttsw + bigTruckKeyTutorial.ScreenRect.width + tmp + tmp;
		// Centres the tutorial row on screen. With a 1280-pixel screen, a 300-pixel prefix, a
		// 60-pixel key and a 200-pixel suffix, the total is 570, so the row starts at 355, the key
		// at 660 and the suffix at 725.
		float tstartX = (Screen.width - ttotalWidth) * 0.5f;
		bigTruckTextTutorial.ScreenRect = new Rect(tstartX, bigTruckTextTutorial.ScreenRect.y, tltw,  bigTruckTextTutorial.ScreenRect.height);
		bigTruckKeyTutorial.ScreenRect = new Rect(tstartX + tltw + tmp, bigTruckKeyTutorial.ScreenRect.y, bigTruckKeyTutorial.ScreenRect.width, bigTruckKeyTutorial.ScreenRect.height);
		bigTruckTextTutorialSuffix.ScreenRect = new Rect(tstartX + tltw + tmp + bigTruckKeyTutorial.ScreenRect.width + tmp, bigTruckTextTutorialSuffix.ScreenRect.y, ttsw,  bigTruckTextTutorialSuffix.ScreenRect.height);

		// Resets the truck flags so UpdateTruckBar's change checks start from the inactive state.
		bigTruckInstructionsTimer = -1;
		bigTruckActivable = false;
		bigTruckDisabled = false;
		// Nulled so OnRacePageExec creates new fire bar overlays once gameplay reaches PLAY or
		// INIT.
		boostBarEnd = null;
		boostBarBegin = null;
		fireFx = UIManager.Instance.gameObject.GetComponent<FireFX>();

	}

	// Update hud icons and texts
	public void OnRacePageExec(UIController self, float time) {
		// Check for fullscreen
		InterfaceController.Instance.CheckFullscreen();

		// Update map
		if (initialized && Gameplay.Instance.FinishTrackPos != 0) {
			// Track fraction = (position - start) / (finish - start), clamped to [0, 1]. Start
			// 100, finish 1100 and position 600 give 0.5. The update waits for the player lookup
			// and for a non-zero finish position.
			UpdateMap(Math.Max(0, Math.Min(1, (playerTrackData.TrackPosition - Gameplay.Instance.StartTrackPos) / (Gameplay.Instance.FinishTrackPos - Gameplay.Instance.StartTrackPos))));
		}

		// If gameplay is playing, update
		if (Gameplay.Instance.Status == Gameplay.GameplayStatus.PLAY || Gameplay.Instance.Status == Gameplay.GameplayStatus.INIT) {
			if (boostBarEnd == null) {
				float distortionDist = 0.105f;
				// Both fire pieces use the "FireFX" batch. The End piece samples texture columns 1
				// to 23 and the Begin piece columns 24 to 30, with 32-pixel height. UpdateBoost
				// repositions them afterwards.
				boostBarEnd = new Overlay(UIManager.Instance.GetBatch("FireFX"), DALTETECMatrix4x4.identity, new UIRect(0.895f, 0.925f, distortionDist * 0.5f, 0.08f), new Rect(1, 0, 23, 32), Color.white);
				boostBarBegin = new Overlay(UIManager.Instance.GetBatch("FireFX"), DALTETECMatrix4x4.identity, new UIRect(0.895f + distortionDist * 0.5f, 0.925f, distortionDist * 0.5f, 0.08f), new Rect(24, 0, 7, 32), Color.white);
			}

			// Get player data
			if (!initialized) {
				// The lookup runs once per race: it finds the "player" child of the level root and
				// caches its track, health and turbo components.
				initialized = true;
				
				Transform player = LevelRoot.Instance.Root.FindChild("player");
				playerTrackData = player.gameObject.GetComponentInChildren<VehicleTrackData>();
				playerHealth = player.gameObject.GetComponentInChildren<Health>();
				playerTurbo = player.gameObject.GetComponentInChildren<Turbo>();
			}
			// Update player energy bar
			UpdateEnergyBar(playerHealth.Energy);
			// Update truck bar
			UpdateTruckBar(Gameplay.Instance.BigBrotherValue, Gameplay.Instance.bigBrotherActivable, Gameplay.Instance.bigBrotherDisabled);

			// Every time more than 0.5 seconds have passed, the instructions toggle. A hide step
			// that comes more than 5 seconds after the cycle started ends it. With _aiEnabled the
			// hide branch is always taken.
			if (bigTruckInstructionsTimer != -1 && time - bigTruckInstructionsTimer > 0.5f) {
				bigTruckInstructionsTimer = time;
				if (bigTruckKeyInstructions.Visibility == true || _aiEnabled) {
					bigTruckKeyInstructions.Visibility = false;
					bigTruckTextInstructions.Visibility = false;
					bigTruckTextInstructionsSuffix.Visibility = false;
					if (time - bigTruckInstructionsStartTimer > 5) {
						// stop instructions state
						bigTruckInstructionsTimer = -1;
						bigTruckKeyInstructions.Visibility = false;
						bigTruckTextInstructions.Visibility = false;
						bigTruckTextInstructionsSuffix.Visibility = false;
					}
				}else {
					bigTruckKeyInstructions.Visibility = true;
					bigTruckTextInstructions.Visibility = true;
					bigTruckTextInstructionsSuffix.Visibility = true;
				}
			}
		}

		// If big truck activated for the first time, blink each 0.5s
		if (bigTruckTutorialTimer != -1 && time - bigTruckTutorialTimer > 0.5f) {
			// The tutorial blinks every 0.5 seconds whatever the gameplay status, and stops on the
			// first hide step more than 4 seconds after OnTruckActivation.
			bigTruckTutorialTimer = time;
			
			if (bigTruckTextTutorial.Visibility == true ) {
				bigTruckTextTutorial.Visibility = false;
				bigTruckKeyTutorial.Visibility = false;
				bigTruckTextTutorialSuffix.Visibility = false;
				// Blinking for 4 seconds
				if (time - bigTruckTutorialStartTimer > 4) {
					
					bigTruckTutorialTimer = -1;
					bigTruckTextTutorial.Visibility = false;
					bigTruckKeyTutorial.Visibility = false;
					bigTruckTextTutorialSuffix.Visibility = false;
				}
			}else {
				bigTruckTextTutorial.Visibility = true;
				bigTruckKeyTutorial.Visibility = true;
				bigTruckTextTutorialSuffix.Visibility = true;
			}
		}



		// Update boost
		UpdateBoost(playerTurbo.TurboPerc(), playerTurbo.turboLevel, time);
		// Update captured bar and score
		UpdateCapturedBar(Gameplay.Instance.CapturedValue);
		if (scoreValue != Gameplay.Instance.Score) {
			UpdateScore(Gameplay.Instance.Score);
			scoreValue = Gameplay.Instance.Score;
		}		
	}

	/// <summary>
	/// Destroys each HUD element and nulls its reference. The fire bars are checked for null
	/// because they exist only if gameplay reached PLAY or INIT.
	/// </summary>
	public void OnRacePageExit(UIController self, float time) {
		if (boostBarEnd != null) {
			boostBarEnd.Destroy();
		}
		if (boostBarBegin != null) {
			boostBarBegin.Destroy();
		}
		boostBarBegin = boostBarEnd = null;
		progressBg.Destroy();
		progressBg = null;
		playerCheck.Destroy();
		playerCheck = null;
		damageBg.Destroy();
		damageBg = null;
		damageBar.Destroy();
		damageBar = null;
		damageBgCap.Destroy();
		damageBgCap = null;
		watch.Destroy();
		watch = null;
		timerTxt.Destroy();
		timerTxt = null;
		boostBg.Destroy();
		boostBg = null;
		boostLevel.Destroy();
		boostLevel = null;
		capturedBg.Destroy();
		capturedBg = null;
		capturedBar.Destroy();
		capturedBar = null;
		capturedBgCap.Destroy();
		capturedBgCap = null;
		scoreTitleTxt.Destroy();
		scoreTitleTxt = null;
		scoreValueTxt.Destroy();
		scoreValueTxt = null;

		bigTruckBg.Destroy();
		bigTruckBg = null;
		bigTruckBarValue = -1;
		bigTruckBar.Destroy();
		bigTruckBar = null;
		bigTruckDisabledOverlay.Destroy();
		bigTruckDisabledOverlay = null;
		bigTruckKeyInstructions.Destroy();
		bigTruckKeyInstructions = null;
		bigTruckTextInstructions.Destroy();
		bigTruckTextInstructions = null;
		bigTruckTextInstructionsSuffix.Destroy();
		bigTruckTextInstructionsSuffix = null;

		// DESTROY TUTORIALS OVERLAYS
		bigTruckKeyTutorial.Destroy();
		bigTruckKeyTutorial = null;
		bigTruckTextTutorial.Destroy();
		bigTruckTextTutorial = null;
		bigTruckTextTutorialSuffix.Destroy();
		bigTruckTextTutorialSuffix = null;
		bigTruckTutorialTimer = -1f;
		bigTruckTutorialStartTimer = -1f;




		InterfaceController.Instance.DestroyNavBar();
		InterfaceController.Instance.IsPausePopupShowed = false;
		// Clearing these sentinels makes the next race fetch the player components again and lay
		// out every element again on its first update.
		initialized = false;
		energyBarX = -1;
		capturedBarX = -1;
		playerCheckY = -1;
		boostBgX = -1;
		bgX = -1;
		bigTruckInstructionsTimer = -1;
		bigTruckActivable = false;
		bigTruckDisabled = false;

		DestroyRedBlueOverlays();
		// Notifies the FlyierController component on the camera that the race page has ended.
		LH3Camera.Instance.gameObject.GetComponent<FlyierController>().OnEnd();
	}
	
}
