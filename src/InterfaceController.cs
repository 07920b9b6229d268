/*
 * A single controller runs the game's page state machine and its shared popups and navigation
 * buttons. The constructor binds each page constant to enter, exec and exit callbacks on two state
 * objects, builds pause, help and quit popups inside one holder, then enters MainPage. ShowPopup
 * pushes a named popup and shows its background; opening the pause popup also pauses the master
 * time source. HidePopup pops the front popup, hides every background and resumes time, and the
 * popup buttons move between popups by popping one and pushing another. Music and sound toggles
 * flip SoundsManager flags and swap two buttons drawn at the same spot. Navigation bars are built
 * and torn down on request, and CheckFullscreen keeps their fullscreen icons in step with the
 * screen mode.
 */
using System;
using UnityEngine;
using DALTETEC.Core;
using DALTETEC.Math;
using DALTETEC;
using DALTETEC.UI;


public class InterfaceController : UIController {
    
    /// <summary>
    /// Backing field for Instance; the constructor sets it once and asserts it was still null, so a
    /// second construction trips the assert.
    /// </summary>
    protected static InterfaceController instance = null;
    
    /// <summary>
    /// Pagine di gioco
    /// </summary>
    public const int MainPage= 0;
    /// <summary>
    /// Page ids serve only as the keys passed to AddState and compared against State, so each must
    /// be distinct.
    /// </summary>
    public const int ComicPage= 1;
    public const int ChoosePage= 2;
    public const int RewardPage = 3;
    public const int RewardNegativePage = 4;
    public const int RewardFinalPage = 5;
    public const int RacePage = 6;
    public const int HelpPage = 7;
    public const int LoadingPage = 10;
    public const int PreloadPage = 11;
    
    public bool isCarShowned = true;
	
	public static InterfaceController Instance {
		get {return instance;}
	}
	
	
    /// <summary>
	/// Dimensione minima che hanno i bottoni
	/// </summary>
    public static float minButtonWidth = 80;
	
	public static Color btnTextColor = new Color(1.0f, 1.0f, 1.0f);
	public static Color btnTextColorYellow  = new Color(1.0f, 0.682352941f, 0.0f);
	
					   
    /// <summary>
	/// Popup per pausa,help,tutorial
	/// </summary>
    protected PopupsHolder mainHolder = null;
    protected Popup helpPopup;
    protected Popup pausePopup;
    protected Popup quitPopup;
    protected Popup tutorialPopup;
    protected Composition pausePopupBg;
    protected Composition quitPopupBg;
	protected Composition helpPopupBg;
    /// <summary>
    /// Set by ShowPopup("popup_pause") and cleared by every HidePopup; onPlayRelease and
    /// CheckFullscreen read it so they do not push the pause popup a second time.
    /// </summary>
    protected bool pausePopupShowed = false;
	
    /// <summary>
    /// On and off buttons come in pairs placed on the same rect, and their Visibility values are
    /// always set as opposites so only one of each pair is drawn.
    /// </summary>
    public  Button btnPopupResume;
    public  Button btnPopupHelp;
    public  Button btnPopupMusicOn;
    public  Button btnPopupMusicOff;
    public  Button btnPopupSoundOn;
    public  Button btnPopupSoundOff;
    public  Button btnPopupQuit;
    
    public  bool IsPausePopupShowed{
    	get { return pausePopupShowed; }
        set { pausePopupShowed = value; }
    }
    /// <summary>
    /// Written by onHelpRelease just before State switches to HelpPage, so it holds the page that
    /// help was opened from.
    /// </summary>
    public int helpFromPage;
    
    public int HelpFromPage {
    	get { return helpFromPage; }
    }
    
    
	/// <summary>
	/// The state objects whose methods the constructor registers as page callbacks.
	/// </summary>
	OffgameStates _offgameStates;
	IngameStates _ingameStates;
    
    public  IngameStates IngameStates {
    	get { return _ingameStates; }
    }
	
	
	
//--- BATCH OVERLAYS ------------------------------------------------//
		
	/// <summary>
	/// Nav Bar
	/// </summary>
	protected Overlay logoSmall;
	
	protected Button btnHelp;
	protected Button btnMusicOn;
	protected Button btnMusicOff;
	protected Button btnSoundOn;
	protected Button btnSoundOff;
	protected Button btnBack;
	protected Button btnExit;
	protected Button btnPlay;
	protected Button btnPause;
	protected Button btnFullscreenOn;
	protected Button btnFullscreenOff;
	
	/// <summary>
	/// Last fullscreen mode seen by CheckFullscreen; if it differs from Screen.fullScreen, the mode
	/// has changed since the previous check.
	/// </summary>
	public bool wasFullscreen;
	

    public InterfaceController()
    {
        Asserts.Assert(InterfaceController.instance == null);
        InterfaceController.instance = this;
		
		_offgameStates = new OffgameStates();
		_ingameStates = new IngameStates();
        // MainPage is the only page registered with a fourth callback, the GUI handler, placed
        // between exec and exit.
        AddState(MainPage,    _offgameStates.OnMainPageEnter,    _offgameStates.OnMainPageExec,    _offgameStates.OnMainPageGUI,    _offgameStates.OnMainPageExit);
        AddState(ComicPage,   _offgameStates.OnComicPageEnter,   _offgameStates.OnComicPageExec,   _offgameStates.OnComicPageExit);
        AddState(ChoosePage,  _offgameStates.OnChoosePageEnter,  _offgameStates.OnChoosePageExec,  _offgameStates.OnChoosePageExit);
        AddState(HelpPage,    _offgameStates.OnHelpPageEnter,    _offgameStates.OnHelpPageExec,    _offgameStates.OnHelpPageExit);
        AddState(RacePage,    _ingameStates.OnRacePageEnter,     _ingameStates.OnRacePageExec,     _ingameStates.OnRacePageExit);
		AddState(RewardPage,  _offgameStates.OnRewardPageEnter,  _offgameStates.OnRewardPageExec,  _offgameStates.OnRewardPageExit);
		AddState(RewardNegativePage,  _offgameStates.OnRewardNegativePageEnter,  _offgameStates.OnRewardNegativePageExec,  _offgameStates.OnRewardNegativePageExit);
		AddState(RewardFinalPage,  _offgameStates.OnRewardFinalPageEnter,  _offgameStates.OnRewardFinalPageExec,  _offgameStates.OnRewardFinalPageExit);
		AddState(LoadingPage, 	  _offgameStates.OnLoadingPageEnter,     _offgameStates.OnLoadingPageExec,     _offgameStates.OnLoadingPageExit);
        AddState(PreloadPage, 	  _offgameStates.OnPreloadPageEnter,     _offgameStates.OnPreloadPageExec,     _offgameStates.OnPreloadPageExit);
		
        // All three popups are created in this holder, so Push, Pop and FrontPopup act on a single
        // stack of named popups.
        mainHolder = UIManager.Instance.RegisterPopupsHolder("main_holder");
        pausePopup = mainHolder.CreatePopup("popup_pause");
        // The background rect is in pixels, computed from the screen size at construction time; on
        // a 1000x600 screen this gives x 178, y 81.6, width 738 and height 432.6.
        pausePopupBg = UIHelper.Instance.CreateComposition("h_popup_bg",new Rect(0.178f*Screen.width,0.136f*Screen.height,0.738f*Screen.width,0.721f*Screen.height));
        //	ingame pop resume
        btnPopupResume = UIHelper.Instance.CreateButton("btn_menu",new UIRect(0.445f,0.21f,0.123f,0.106f),"{ingame_pop_resume}") ;
        btnPopupResume.onRelease = onPopupResumeRelease;
        pausePopup.AddButton(btnPopupResume);
        
        // music
        btnPopupMusicOn = UIHelper.Instance.CreateButton("btn_menu",new UIRect(0.445f,0.324f,0.123f,0.106f),"{ingame_pop_musicon}") ;
        btnPopupMusicOn.onRelease = onPopupMusicRelease;
        pausePopup.AddButton(btnPopupMusicOn);
     
        
        // Placed on exactly the same rect as the music-on button; ShowPopup makes only the one
        // matching SoundsManager.MusicActive visible.
        btnPopupMusicOff = UIHelper.Instance.CreateButton("btn_menu",new UIRect(0.445f,0.324f,0.123f,0.106f),"{ingame_pop_musicoff}") ;
        btnPopupMusicOff.onRelease = onPopupMusicRelease;
        pausePopup.AddButton(btnPopupMusicOff);
      
        // sound
        btnPopupSoundOn = UIHelper.Instance.CreateButton("btn_menu",new UIRect(0.445f,0.439f,0.123f,0.106f),"{ingame_pop_soundon}") ;
        btnPopupSoundOn.onRelease = onPopupSoundRelease;
        pausePopup.AddButton(btnPopupSoundOn);
     
        
        btnPopupSoundOff = UIHelper.Instance.CreateButton("btn_menu",new UIRect(0.445f,0.439f,0.123f,0.106f),"{ingame_pop_soundoff}") ;
        btnPopupSoundOff.onRelease = onPopupSoundRelease;
        pausePopup.AddButton(btnPopupSoundOff);

		// help
        btnPopupHelp = UIHelper.Instance.CreateButton("btn_menu",new UIRect(0.445f,0.553f,0.123f,0.106f),"{ingame_pop_help}") ;
        btnPopupHelp.onRelease = onPopupHelpRelease;
        pausePopup.AddButton(btnPopupHelp);
		
		// quit
        btnPopupQuit = UIHelper.Instance.CreateButton("btn_menu",new UIRect(0.445f,0.668f,0.123f,0.106f),"{ingame_pop_quit}") ;
        btnPopupQuit.onRelease = onPopupQuitRelease;
        pausePopup.AddButton(btnPopupQuit);
        
        
        
        // Backgrounds begin hidden; only ShowPopup makes them visible.
        pausePopupBg.Visibility = false;
        
//--- Popup HELP -------------------------------------------------//
        helpPopup = mainHolder.CreatePopup("popup_help");
        helpPopupBg = UIHelper.Instance.CreateComposition("h_popup_bg",new Rect(0.178f*Screen.width,0.18f*Screen.height,0.738f*Screen.width,0.7f*Screen.height));
        Overlay helpMainClone = CreateOverlay("Offgame", "h_help", 0.705f, 0.238f);
        helpPopup.AddOverlay(helpMainClone);
        // Help labels are right-aligned, and each row sits lower and 0.01 further left than the
        // one above.
        BitmapFontText tHelpArrowsText = UIHelper.Instance.CreateText("myriad_small", BitmapFontText.TextAlign.MiddleRight, new UIRect(0.390f, 0.302f, 0.3f, 0.035f), "{help_drive}");
        tHelpArrowsText.Color = btnTextColorYellow;
        helpPopup.AddText("arrows_text", tHelpArrowsText);
        BitmapFontText tHelpBoostText = UIHelper.Instance.CreateText("myriad_small", BitmapFontText.TextAlign.MiddleRight, new UIRect(0.380f, 0.381f, 0.3f, 0.035f), "{help_key_turbo}");
        tHelpBoostText.Color = btnTextColorYellow;
        helpPopup.AddText("boost_text", tHelpBoostText);
        BitmapFontText tHelpHandbrakeText = UIHelper.Instance.CreateText("myriad_small", BitmapFontText.TextAlign.MiddleRight, new UIRect(0.370f, 0.460f, 0.3f, 0.035f), "{help_key_bigtruck}");
        tHelpHandbrakeText.Color = btnTextColorYellow;
        helpPopup.AddText("handbrake_text", tHelpHandbrakeText);
        BitmapFontText tHelpBigTruckText = UIHelper.Instance.CreateText("myriad_small", BitmapFontText.TextAlign.MiddleRight, new UIRect(0.360f, 0.532f, 0.3f, 0.035f), "{help_key_handbrake}");
        tHelpBigTruckText.Color = btnTextColorYellow;
        helpPopup.AddText("bigtruck_text", tHelpBigTruckText);
        BitmapFontText tHelpFullscreenText = UIHelper.Instance.CreateText("myriad_small", BitmapFontText.TextAlign.MiddleRight, new UIRect(0.350f, 0.604f, 0.3f, 0.035f), "{help_key_fullscreen}");
        tHelpFullscreenText.Color = btnTextColorYellow;
        helpPopup.AddText("fullscreen_text", tHelpFullscreenText);
        
        // The spacebar key is a button put in its Disabled state and given no release handler, so
        // it only draws the key with its label.
        Button tHelpSpacebarButton = UIHelper.Instance.CreateButton("btn_spacebar",new UIRect(0.715f, 0.5195f, 0.0400f, 0.07292f), "{help_spacebar}");
        tHelpSpacebarButton.TextColor = btnTextColorYellow;
        tHelpSpacebarButton.State = Button.StateType.Disabled;
        helpPopup.AddButton(tHelpSpacebarButton);                
        
        // This back button returns to the pause popup through onHelpPlayRelease.
        Button btnHelpPlay = UIHelper.Instance.CreateButton("btn_menu",new UIRect(0.41f,  0.7035f, 0.156f, 0.08f),"{btn_back}") ;           
        btnHelpPlay.onRelease = onHelpPlayRelease;
        helpPopup.AddButton(btnHelpPlay);                
        
        helpPopupBg.Visibility = false;
        
//--- Popup QUIT -------------------------------------------------//
        quitPopup = mainHolder.CreatePopup("popup_quit");
        quitPopupBg = UIHelper.Instance.CreateComposition("h_popup_bg",new Rect(0.178f*Screen.width,0.3f*Screen.height,0.738f*Screen.width,0.5f*Screen.height));
        quitPopup.AddText(UIHelper.Instance.CreateText("myriad_medium", BitmapFontText.TextAlign.MiddleCenter, new UIRect(0.1968f, 0.2604f, 0.6062f, 0.4f), "{exit_game}"));
        
        // No is placed to the right of Yes, at x 0.55 against 0.33.
        Button btnNo    = UIHelper.Instance.CreateButton("btn_menu",new UIRect(0.55f, 0.58f, 0.12f, 0.08f),"{btn_pop_no}") ;           
        Button btnYes   = UIHelper.Instance.CreateButton("btn_menu",new UIRect(0.33f, 0.58f, 0.12f, 0.08f),"{btn_pop_yes}") ;
        btnNo.onRelease  = onNoRelease;
        btnYes.onRelease = onYesRelease;
        quitPopup.AddButton(btnNo);
        quitPopup.AddButton(btnYes);

        quitPopupBg.Visibility = false;

        
        // The starting page is set last, after every state and popup already exists.
        State = MainPage;
    }	
	
	
	/// <summary>
	/// Crea un bottone a partire da due overlays.
	/// </summary>
	public Button CreateButton(string batchName, string up, string dn, float x, float y, Button.Event onRelease) {
		
		
		// The button keeps the atlas size of both overlays and only moves them: up is placed at
		// (x, y) and down is centred inside it. For an up width of 0.2, a down width of 0.16 and x
		// 0.1, down x is 0.1 + 0.02 = 0.12.
		OverlaysBatch batch = UIManager.Instance.GetBatch(batchName);
		
		Rect      overlayUp   = UIManager.Instance.GetOverlayRect(batchName, up);
		Rect      overlayDn   = UIManager.Instance.GetOverlayRect(batchName, dn);
		
		// Calcola le rect in base alla posizione richiesta
		UIRect    uiOverlayUp =  (UIRect)overlayUp;
		UIRect    uiOverlayDn =  (UIRect)overlayDn;
		uiOverlayUp.x = x;
		uiOverlayDn.x = x + (uiOverlayUp.width - uiOverlayDn.width)/2;
		uiOverlayUp.y = y;
		uiOverlayDn.y = y + (uiOverlayUp.height - uiOverlayDn.height)/2; 
		
        // Crea il bottone
		Button 	  b = UIManager.Instance.AddButton(
			new Overlay(batch, DALTETECMatrix4x4.identity, uiOverlayUp, overlayUp, Color.white),
			new Overlay(batch, DALTETECMatrix4x4.identity, uiOverlayDn, overlayDn, Color.white),
			new Overlay(batch, DALTETECMatrix4x4.identity, uiOverlayDn, overlayDn, Color.white),
			null
			);
        // Imposta il delegato alla funzione di callback
        b.onRelease = onRelease;
		return b;
    }
	
	
	
	/// <summary>
	/// Constructor to create a button with up,pressed and selected compositions
	/// </summary>
	public Button CreateCompositionButton(
		string batchName, 
		string up, 
		string dn, 
		float x, float y, 
		float width, 
		Rect core, 
		Button.Event onRelease, 
		Button.Event onPressed = null) {
	
		// get uvs
		OverlaysBatch batch = UIManager.Instance.GetBatch(batchName);
		
		// Both widths are forced to the given width, so the x offset for down is zero and only the
		// heights centre it vertically. For up height 0.1, down height 0.08 and y 0.5, down y is
		// 0.51. The second slot passed to AddButton is null.
		Rect overlayUp = UIManager.Instance.GetOverlayRect(batchName, up);
		Rect overlayDn = UIManager.Instance.GetOverlayRect(batchName, dn);
		// compose main composition for up
	
		UIRect    uiOverlayUp = (UIRect)overlayUp;
		UIRect    uiOverlayDn = (UIRect)overlayDn;
		UIRect    back = (UIRect)core;
		
		uiOverlayUp.width = width;
		uiOverlayDn.width = width;
		
		uiOverlayUp.x = x;
		uiOverlayDn.x = x + (uiOverlayUp.width - uiOverlayDn.width)/2;
		
		uiOverlayUp.y = y;
		uiOverlayDn.y = y + (uiOverlayUp.height - uiOverlayDn.height)/2;
		
		// Crea il bottone
        Button b = UIManager.Instance.AddButton(
			new Composition(batch, DALTETECMatrix4x4.identity, back, uiOverlayUp, overlayUp, true, Color.white),
			null,
			new Composition(batch, DALTETECMatrix4x4.identity, back, uiOverlayDn, overlayDn, true, Color.white),
			null);
        // Imposta il delegato alla funzione di callback
        b.onRelease = onRelease;
		b.onPressed = onPressed;
		return b;
     }
	

	
	/// <summary>
	/// Constructor to create a button with up,pressed and selected compositions
	/// </summary>
	public Button CreateCompositionButton(
		string batchName, 
		string up, 
		string dn, 
		float x, float y, 
		float width, 
		float height, 
		Rect core, 
		Button.Event onRelease, 
		Button.Event onPressed = null) {

		// get uvs
		Rect overlayUp = UIManager.Instance.GetOverlayRect(batchName, up);
		// Width and height are both forced, so the down composition lands exactly on the up one;
		// this overload also fills the second slot with a copy of the up composition.
		Rect overlayDn = UIManager.Instance.GetOverlayRect(batchName, dn);
		// compose main composition for up
		OverlaysBatch batch = UIManager.Instance.GetBatch(batchName);
		
		UIRect    uiOverlayUp = (UIRect)overlayUp;
		UIRect    uiOverlayDn = (UIRect)overlayDn;
		UIRect    back = (UIRect)core;
		
		uiOverlayUp.width = width;
		uiOverlayDn.width = width;
		
		uiOverlayUp.height = height;
		uiOverlayDn.height = height;
		
		uiOverlayUp.x = x;
		uiOverlayDn.x = x + (uiOverlayUp.width - uiOverlayDn.width)/2;
		
		uiOverlayUp.y = y;
		uiOverlayDn.y = y + (uiOverlayUp.height - uiOverlayDn.height)/2;
		
		// Crea il bottone
        Button b = UIManager.Instance.AddButton(
			new Composition(batch, DALTETECMatrix4x4.identity, back, uiOverlayUp, overlayUp, true, Color.white),
			new Composition(batch, DALTETECMatrix4x4.identity, back, uiOverlayUp, overlayUp, true, Color.white),
			new Composition(batch, DALTETECMatrix4x4.identity, back, uiOverlayDn, overlayDn, true, Color.white),
			null);
		 
        // Imposta il delegato alla funzione di callback
        b.onRelease = onRelease;
		b.onPressed = onPressed;
		
		return b;
     }
	
	/// <summary>
	/// Lays out the rects the same way as the width-only overload, but constructs the
	/// DaltavikButton directly rather than through UIManager.Instance.AddButton.
	/// </summary>
	public DALTETEC.UI.spill.DaltavikButton CreateSpillCompositionButton(
		string batchName, 
		string up, 
		string dn, 
		float x, float y, 
		float width, 
		Rect core, 
		Button.Event onRelease, 
		Button.Event onPressed = null) {
		
		// get uvs
		OverlaysBatch batch = UIManager.Instance.GetBatch(batchName);
		
		Rect overlayUp = UIManager.Instance.GetOverlayRect(batchName, up);
		Rect overlayDn = UIManager.Instance.GetOverlayRect(batchName, dn);
		// compose main composition for up
	
		UIRect    uiOverlayUp = (UIRect)overlayUp;
		UIRect    uiOverlayDn = (UIRect)overlayDn;
		UIRect    back = (UIRect)core;
		
		uiOverlayUp.width = width;
		uiOverlayDn.width = width;
		
		uiOverlayUp.x = x;
		uiOverlayDn.x = x + (uiOverlayUp.width - uiOverlayDn.width)/2;
		
		uiOverlayUp.y = y;
		uiOverlayDn.y = y + (uiOverlayUp.height - uiOverlayDn.height)/2;
		
		// Crea il bottone
        DALTETEC.UI.spill.DaltavikButton b = 
			new DALTETEC.UI.spill.DaltavikButton(new Composition(batch, DALTETECMatrix4x4.identity, back, uiOverlayUp, overlayUp, true, Color.white),
			new Composition(batch, DALTETECMatrix4x4.identity, back, uiOverlayUp, overlayUp, true, Color.white),
			new Composition(batch, DALTETECMatrix4x4.identity, back, uiOverlayDn, overlayDn, true, Color.white),
			null);
		 
        // Imposta il delegato alla funzione di callback
        b.onRelease = onRelease;
		b.onPressed = onPressed;
		
		return b;
     }
	
	/// <summary>
	/// Constructor for overlay
	/// </summary>

	public Overlay CreateOverlay(string batchName, string name, float x, float y) {
        // Keeps the overlay's atlas width and height and moves only its position to (x, y).
        OverlaysBatch overlaysBatch = UIManager.Instance.GetBatch(batchName);
        Rect overlayRect = UIManager.Instance.GetOverlayRect(batchName, name);
		// set new rect
        UIRect overlayUIRect = (UIRect)overlayRect;
        overlayUIRect.x = x;
        overlayUIRect.y = y;
        Overlay overlay = new Overlay(overlaysBatch, DALTETECMatrix4x4.identity, overlayUIRect, overlayRect, Color.white);
        return overlay;
    }

	/// <summary>
	/// Like the four-argument overload, but also replaces the atlas width and height with the given
	/// values.
	/// </summary>
	public Overlay CreateOverlay(string batchName, string name, float x, float y, float width, float height) {
        OverlaysBatch overlaysBatch = UIManager.Instance.GetBatch(batchName);
        Rect overlayRect = UIManager.Instance.GetOverlayRect(batchName, name);
		// set new rect
        UIRect overlayUIRect = (UIRect)overlayRect;
        overlayUIRect.x = x;
        overlayUIRect.y = y;
		overlayUIRect.width = width;
		overlayUIRect.height = height;
        Overlay overlay = new Overlay(overlaysBatch, DALTETECMatrix4x4.identity, overlayUIRect, overlayRect, Color.white);
        return overlay;
    }

    public void CreateHeaderBar() {
        logoSmall = CreateOverlay("Offgame_atlas", "logo_small", 0, 0);
    }

    /// <summary>
    /// Expects CreateHeaderBar to have run first, because it dereferences logoSmall.
    /// </summary>
    public void DestroyHeaderBar() {
        logoSmall.Destroy();
        logoSmall = null;
    }

    /// <summary>
    /// The two-flag overload always builds the off-game bar.
    /// </summary>
    public void CreateNavBar(bool isStartpage, bool isHelpPage) {
		CreateNavBar(isStartpage, isHelpPage,false);
	}

    /// <summary>
    /// Only flips the mode; the icons are updated later, when CheckFullscreen sees the change.
    /// </summary>
    protected void onFullScreenRelease() {
        Screen.fullScreen = !Screen.fullScreen;
    }
    
	/// <summary>
	/// Meant to be called every frame: GetKeyDown reports F only in the frame it is pressed. The
	/// change test afterwards catches toggles from both the key and the icon. While a game is
	/// running, a non-null btnPause marks the in-game bar, and with no pause popup open, the pause
	/// popup is forced open. SetupFullscreenBtns needs the fullscreen buttons from CreateNavBar.
	/// </summary>
	public void CheckFullscreen() {
        if (Input.GetKeyDown(KeyCode.F)) {
		    Debug.Log("PRE PRESSED F "+Screen.fullScreen);
			Screen.fullScreen = !Screen.fullScreen;
		    Debug.Log("PRESSED F "+Screen.fullScreen);
		}
		
		if(wasFullscreen != Screen.fullScreen) {
			bool isPaused = TimeManager.Instance.MasterSource.IsPaused;
			Debug.Log("CheckFullscreen isPaused "+isPaused );
			if (!isPaused && btnPause!=null && !IsPausePopupShowed) {
				// workaround for run sound again
				Debug.Log("CheckFullscreen isPaused this.ShowPopup('popup_pause', true);");
				this.ShowPopup("popup_pause",true);
			}

			wasFullscreen = Screen.fullScreen;
			SetupFullscreenBtns();
		}
	}
	
	/// <summary>
	/// The button that turns fullscreen off is shown only while in fullscreen, and the one that
	/// turns it on only while windowed.
	/// </summary>
	public void SetupFullscreenBtns() {
		btnFullscreenOn.Visibility = !Screen.fullScreen;
        btnFullscreenOff.Visibility = !btnFullscreenOn.Visibility;
	}

    /// <summary>
    /// The in-game bar puts play and pause at the same spot, 0.005; play is shown while time is
    /// paused and pause while it runs. Both share onPlayRelease, and fullscreen sits next to them
    /// at 0.053.
    /// </summary>
    public void CreateNavBar(bool isStartpage, bool isHelpPage, bool isIngame) {
        if (isIngame) {
            btnPlay = UIHelper.Instance.CreateButton("btn_play_ico", 0.005f, 0.017f, String.Empty);
			btnPause = UIHelper.Instance.CreateButton("btn_pause_ico", 0.005f, 0.017f, String.Empty);
			btnPlay.onRelease = btnPause.onRelease = onPlayRelease;
			btnPlay.Visibility = TimeManager.Instance.MasterSource.IsPaused;
			btnPause.Visibility = !TimeManager.Instance.MasterSource.IsPaused;
			
			btnFullscreenOn = UIHelper.Instance.CreateButton("btn_fullscreen_ico", 0.053f, 0.017f, String.Empty);
			btnFullscreenOff = UIHelper.Instance.CreateButton("btn_fullscreen_off_ico", 0.053f, 0.017f, String.Empty);
			SetupFullscreenBtns();
			btnFullscreenOn.onRelease = btnFullscreenOff.onRelease = onFullScreenRelease; // fullscreen
        } else {
		
			// Off-game buttons sit along the top at y 0.015, or at 0.939 on ComicPage. Music goes
			// at x 0.011, sound at 0.056, help at 0.105 and fullscreen at 0.149.
			float btnY = 0.015f;
			if(State==ComicPage) {
				btnY = 0.939f;
			}
            btnMusicOff = UIHelper.Instance.CreateButton("btn_music_off", 0.011f, btnY, String.Empty);
            btnMusicOn = UIHelper.Instance.CreateButton("btn_music_on", 0.011f, btnY, String.Empty);

            btnMusicOff.onRelease = btnMusicOn.onRelease = onMusicRelease;
            btnMusicOff.Visibility = !SoundsManager.Instance.MusicActive;
            btnMusicOn.Visibility = SoundsManager.Instance.MusicActive;
            //
            btnSoundOff = UIHelper.Instance.CreateButton("btn_sounds_off", 0.056f, btnY, String.Empty);

            btnSoundOn = UIHelper.Instance.CreateButton("btn_sounds_on", 0.056f, btnY, String.Empty);
			
            btnSoundOff.onRelease = btnSoundOn.onRelease = onSoundRelease;
			btnSoundOff.Visibility = !SoundsManager.Instance.SoundsActive;
			btnSoundOn.Visibility = SoundsManager.Instance.SoundsActive;
			//

			float btnX = 0.149f;
			// On the help page no help button is made, so fullscreen moves left into its 0.103
			// slot.
			if(isHelpPage) {
				btnX = 0.103f;
			}
			
			btnFullscreenOn = UIHelper.Instance.CreateButton("btn_fullscreen_ico", btnX, btnY+0.001f, String.Empty);
			btnFullscreenOff = UIHelper.Instance.CreateButton("btn_fullscreen_off_ico", btnX, btnY+0.001f, String.Empty);
			
			SetupFullscreenBtns();
			
			btnFullscreenOn.onRelease = btnFullscreenOff.onRelease = onFullScreenRelease; // fullscreen
			
            if (!isHelpPage) {
                btnHelp = UIHelper.Instance.CreateButton("btn_help", 0.105f, btnY, String.Empty);
                btnHelp.onRelease = onHelpRelease;
                // On RewardPage the help button is still created but hidden.
                btnHelp.Visibility = !(State == RewardPage);
            }
        }
    }

    /// <summary>
    /// Every field is null-checked because the in-game and off-game bars create different buttons.
    /// Setting fields to null lets later checks such as btnPause != null in CheckFullscreen or
    /// btnPlay != null in HidePopup see that no bar exists.
    /// </summary>
    public void DestroyNavBar() {
        if (btnSoundOff != null)
			UIManager.Instance.DestroyButton(btnSoundOff);
		if (btnSoundOn != null) 
			UIManager.Instance.DestroyButton(btnSoundOn);
		if (btnMusicOff != null)
			UIManager.Instance.DestroyButton(btnMusicOff);
		if (btnMusicOn != null)
			UIManager.Instance.DestroyButton(btnMusicOn);
		if (btnHelp != null)
			UIManager.Instance.DestroyButton(btnHelp);
		if (btnFullscreenOn != null)
			UIManager.Instance.DestroyButton(btnFullscreenOn);
		if (btnFullscreenOff != null)
			UIManager.Instance.DestroyButton(btnFullscreenOff);
		
		btnSoundOff = null;
		btnSoundOn = null;
		btnMusicOff = null;
		btnMusicOn = null;
		btnHelp = null;
		btnFullscreenOn = null;
		btnFullscreenOff = null;
		
		// btnPause is destroyed together with btnPlay since CreateNavBar always creates the two
		// together.
		if (btnPlay != null) {
			UIManager.Instance.DestroyButton(btnPlay);
			UIManager.Instance.DestroyButton(btnPause);

			btnPlay = null;
			btnPause = null;
		}
		if (btnExit != null) {
			UIManager.Instance.DestroyButton(btnExit);
			btnExit = null;
		}
    }

     /// <summary>
     /// Acts only on RewardPage. If the tutorial popup is in the stack, one HidePopup pops the
     /// front popup and resumes time before going back to MainPage.
     /// </summary>
     protected void onBackRelease() {
		LH3Sounds.Instance.PlayClickSound();
		Debug.Log("onBackRelease");
        if (State == RewardPage) {
			if(mainHolder.IsInStack("popup_tutorial")) {
				this.HidePopup();
			}
			State = MainPage;
		}
    }

    /// <summary>
    /// Help opens only from the listed pages, for example not from RacePage, and the source page is
    /// recorded first so it can be returned to.
    /// </summary>
    protected void onHelpRelease() {
		LH3Sounds.Instance.PlayClickSound();
		Debug.Log("onHelpRelease");
        if (State == MainPage || State == ComicPage || State == ChoosePage || State == RewardPage || State == RewardFinalPage || State == RewardNegativePage) {
			helpFromPage = State;
            State = HelpPage;
        }
    }
	
    /// <summary>
    /// The flag is flipped first, and both icons are then read back from it so they match the new
    /// value.
    /// </summary>
    protected void onMusicRelease() {
		LH3Sounds.Instance.PlayClickSound();
        SoundsManager.Instance.MusicActive = !SoundsManager.Instance.MusicActive;
		
        btnMusicOff.Visibility = !SoundsManager.Instance.MusicActive;
        btnMusicOn.Visibility = SoundsManager.Instance.MusicActive;
    }

    protected void onSoundRelease() {
		LH3Sounds.Instance.PlayClickSound();
        SoundsManager.Instance.SoundsActive = !SoundsManager.Instance.SoundsActive;
        btnSoundOff.Visibility = !SoundsManager.Instance.SoundsActive;
		
        btnSoundOn.Visibility = SoundsManager.Instance.SoundsActive;
    }

    
    /// <summary>
    /// Only the popup's own pair is refreshed here; the nav bar pair reads SoundsManager again when
    /// CreateNavBar rebuilds it.
    /// </summary>
    protected void onPopupMusicRelease() {
        // handling music state twice, i want popup and nav bar to be always aligned
		LH3Sounds.Instance.PlayClickSound();
        SoundsManager.Instance.MusicActive = !SoundsManager.Instance.MusicActive;
		
        btnPopupMusicOff.Visibility = !SoundsManager.Instance.MusicActive;
        btnPopupMusicOn.Visibility = SoundsManager.Instance.MusicActive;

    }

    protected void onPopupSoundRelease() {
        // handling sounds state twice, i want popup and nav bar to be always aligned
        LH3Sounds.Instance.PlayClickSound();
        SoundsManager.Instance.SoundsActive = !SoundsManager.Instance.SoundsActive;
        btnPopupSoundOff.Visibility = !SoundsManager.Instance.SoundsActive;
		
        btnPopupSoundOn.Visibility = SoundsManager.Instance.SoundsActive;
    }
    /// <summary>
    /// Switches from pause to help by calling Pop directly rather than HidePopup, so time stays
    /// paused and pausePopupShowed stays true.
    /// </summary>
    protected void onPopupHelpRelease() {
		Debug.Log("**onPopupHelpRelease**");
		LH3Sounds.Instance.PlayClickSound();
		pausePopupBg.Visibility = false;
        quitPopupBg.Visibility = false;
        helpPopupBg.Visibility = true;
        mainHolder.Pop();
        this.ShowPopup("popup_help");
    }

	/// <summary>
	/// Same switch as the help button, with the quit popup: the pause popup is popped without
	/// resuming time.
	/// </summary>
	protected void onPopupQuitRelease() {
		LH3Sounds.Instance.PlayClickSound();
		pausePopupBg.Visibility = false;
        quitPopupBg.Visibility = true;
        helpPopupBg.Visibility = false;
        mainHolder.Pop();
        this.ShowPopup("popup_quit");
    }
	



    /// <summary>
    /// A running game with no pause popup opens the pause popup with forcePause. In every other
    /// case all popups are closed: each HidePopup pops one and resumes time, and the loop ends once
    /// FrontPopup is null.
    /// </summary>
    void onPlayRelease() {
		LH3Sounds.Instance.PlayClickSound();
		bool isPaused = TimeManager.Instance.MasterSource.IsPaused;
		Debug.Log("onPlayRelease ");
        if (!isPaused && !this.IsPausePopupShowed) {
            this.ShowPopup("popup_pause",true);
			
        } else {
			
			//workaround to close popup correctly
		   while (mainHolder.FrontPopup!=null) {
				this.HidePopup();
			}
			
			
        }
    }
	
	public void ShowPopup(string name) {
		ShowPopup(name,false);
	}

  
    /// <summary>
    /// The popup is pushed before anything else. For pause, the toggle pairs are synced to
    /// SoundsManager and time is paused if it is running; forcePause calls Pause even if time is
    /// already paused. The play and pause icons are then read back from the time source. Other
    /// names only show their background.
    /// </summary>
    public void ShowPopup(string name, bool forcePause ) {
		Debug.Log("*** ShowPopup "+name+", "+forcePause);
        mainHolder.Push(name);
        if ("popup_pause" == name) {
            pausePopupShowed = true;
            pausePopupBg.Visibility = true;
            btnPopupMusicOff.Visibility = !SoundsManager.Instance.MusicActive;
            btnPopupMusicOn.Visibility = SoundsManager.Instance.MusicActive;
            btnPopupSoundOff.Visibility = !SoundsManager.Instance.SoundsActive;
            btnPopupSoundOn.Visibility = SoundsManager.Instance.SoundsActive;
            
			bool isPaused = TimeManager.Instance.MasterSource.IsPaused;
			if (!isPaused || forcePause) {
                TimeManager.Instance.MasterSource.Pause();
            }

            if (btnPlay != null) {
				isPaused = TimeManager.Instance.MasterSource.IsPaused;
                btnPlay.Visibility = isPaused;
                btnPause.Visibility = !isPaused;
            }
        } else if("popup_help" == name) {
            helpPopupBg.Visibility = true;
        } else if("popup_quit" == name) {
            quitPopupBg.Visibility = true;
        }
    }

    /// <summary>
    /// Pops only the front popup, yet hides all three backgrounds and clears the pause flag. The
    /// icons are set from the state before Resume: if time was paused, isResumed is false, so play
    /// is hidden and pause is shown, which matches the running state once Resume has run below.
    /// </summary>
    public void HidePopup() {
		Debug.Log("*** HidePopup ");
        mainHolder.Pop();
        pausePopupBg.Visibility = false;
        helpPopupBg.Visibility = false;
        quitPopupBg.Visibility = false;
        pausePopupShowed = false;
        

        if (btnPlay != null) {
            bool isResumed = !TimeManager.Instance.MasterSource.IsPaused;
            btnPlay.Visibility = isResumed;
            btnPause.Visibility = !isResumed; 
        }

        if (TimeManager.Instance.MasterSource.IsPaused)
            TimeManager.Instance.MasterSource.Resume();
    }

    /// <summary>
    /// Closes every popup first, which also resumes time, then sets exit code 0, switches to
    /// MainPage and resets the music to track 0 at full volume. Finally it starts a fade-in with
    /// duration argument 1.0 and loads "scene_start" asynchronously.
    /// </summary>
    void onYesRelease() {
		LH3Sounds.Instance.PlayClickSound();
        while(mainHolder.FrontPopup!=null) {
            this.HidePopup();
        }
        GameInterface.Instance.ExitCode = 0;
        GameInterface.Instance.OnLoadNewLevel();
        InterfaceController.Instance.State = InterfaceController.MainPage;
		LH3Sounds.Instance.ChangeMusic(0,true);
		LH3Sounds.Instance.SetMusicVolume(1.0f);
		UIManager.Instance.gameObject.SendMessage("StartFadeIn", 1.0f);
		Application.LoadLevelAsync("scene_start");
		
    }

    /// <summary>
    /// Time is still paused here, so ShowPopup without force does not call Pause again; it only
    /// pushes the pause popup back.
    /// </summary>
    void onNoRelease() {
		LH3Sounds.Instance.PlayClickSound();
		quitPopupBg.Visibility = false;
        mainHolder.Pop();
        this.ShowPopup("popup_pause");
    }

    /// <summary>
    /// Dereferences btnPlay and btnPause without a null check, so it expects the in-game nav bar to
    /// exist. The icons are refreshed from the time source after the optional HidePopup.
    /// </summary>
    void onPopupResumeRelease() {
		LH3Sounds.Instance.PlayClickSound();
        // Only a paused game is resumed.
        bool isPaused = TimeManager.Instance.MasterSource.IsPaused;
		Debug.Log("***onPopupResumeRelease*** "+isPaused);
		
		if(isPaused) {
			this.HidePopup();
		}
		
		isPaused = TimeManager.Instance.MasterSource.IsPaused;
		Debug.Log("post HidePopup di onPopupResumeRelease*** "+isPaused);
		btnPlay.Visibility = isPaused;
        btnPause.Visibility = !isPaused;
    }
    
	/// <summary>
	/// Leaving help pops the help popup and pushes pause again; time was never resumed, so no new
	/// Pause call is made.
	/// </summary>
	void onHelpPlayRelease() {
		LH3Sounds.Instance.PlayClickSound();
		Debug.Log("***onHelpPlayRelease***");
		helpPopupBg.Visibility = false;
		mainHolder.Pop();
		this.ShowPopup("popup_pause");
	}

    /// <summary>
    /// Resumes a paused game like onPopupResumeRelease, but refreshes the icons only when an
    /// in-game bar exists.
    /// </summary>
    void onContinueRelease() {
		LH3Sounds.Instance.PlayClickSound();
        bool isPaused = TimeManager.Instance.MasterSource.IsPaused;
        if (isPaused) {
            this.HidePopup();
        }
        if (btnPlay != null) {
            isPaused = TimeManager.Instance.MasterSource.IsPaused;
            btnPlay.Visibility = isPaused;
            btnPause.Visibility = !isPaused;
        }
    }
}
