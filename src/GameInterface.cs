/*
 * Keeps the player's progress in one scene-persistent object: score, level, car, the tutorial and
 * unlock flags, and a seen-flag for each of five trap types. Awake sets defaults. Start registers
 * with SpilGames and installs the interface controller before initializing it, then overwrites the
 * defaults from PlayerPrefs before switching to the preload page; OnDestroy writes the values
 * back. Each frame it may start an async load of the start scene and raises the pause popup during
 * races. ShowCinematicCam uses the trap flags to decide whether a trap's camera plays.
 */
using System;
using DALTETEC.Core;
using UnityEngine;
public class GameInterface : MonoBehaviour
{
    protected static GameInterface _instance;
    protected static bool isValid = false;

    protected float timer;
    protected bool isOffgameShown;
    protected bool isInitialized;

    private double _initialTimestamp;
    private int _score;
    private int _levelId;
    private int _carId;
    private bool _unlockCar;
    private bool _truckTutorial;

    private bool _trapGate;
    private bool _trapOverpass;
    private bool _trapPoliceBlock;
    private bool _trapSign;
    private bool _trapTruck;

    static GameInterface()
    {
    }

    /// <summary>
    /// Resolved lazily by searching loaded objects, and exactly one must exist at first access.
    /// IsValid turns true only after this first lookup, not when Awake runs.
    /// </summary>
    public static GameInterface Instance
    {
        get
        {
            if (null == _instance)
            {
                var objs = FindObjectsOfType(typeof(GameInterface));
                Asserts.Assert(objs.Length == 1);

                _instance = objs[0] as GameInterface;
                isValid = true;
            }

            return _instance;
        }
    }

    public static bool IsValid
    {
        get
        {
            return isValid;
        }
    }

    public int Score
    {
        get
        {
            return _score;
        }
        set
        {
            _score = value;
        }
    }

    public int LevelId
    {
        get
        {
            return _levelId;
        }
        set
        {
            _levelId = value;
        }
    }

    public int CarId
    {
        get
        {
            return _carId;
        }
        set
        {
            _carId = value;
        }
    }

    public bool UnlockCar
    {
        get
        {
            return _unlockCar;
        }
        set
        {
            _unlockCar = value;
        }
    }

    public bool TruckTutorial
    {
        get
        {
            return _truckTutorial;
        }
        set
        {
            _truckTutorial = value;
        }
    }

    private string _out = string.Empty;
    private int _exitCode = -1;

    /// <summary>
    /// The first call for each of the five tracked types returns true and marks that type seen.
    /// Later calls return true 35 times in 100, since Range(0, 100) yields 0 to 99. Final is never
    /// marked: it falls through with the default alreadySeen = true and always returns true.
    /// </summary>
    public bool ShowCinematicCam(TrapBehaviour.TrapType type)
    {
        bool alreadySeen = true;
        bool result = true;

        if (type == TrapBehaviour.TrapType.Gate)
            alreadySeen = _trapGate;
        else if (type == TrapBehaviour.TrapType.Overpass)
            alreadySeen = _trapOverpass;
        else if (type == TrapBehaviour.TrapType.PoliceBlock)
            alreadySeen = _trapPoliceBlock;
        else if (type == TrapBehaviour.TrapType.Sign)
            alreadySeen = _trapSign;
        else if (type == TrapBehaviour.TrapType.Truck)
            alreadySeen = _trapTruck;

        if (alreadySeen == false)
        {
            if (type == TrapBehaviour.TrapType.Gate)
                _trapGate = true;
            else if (type == TrapBehaviour.TrapType.Overpass)
                _trapOverpass = true;
            else if (type == TrapBehaviour.TrapType.PoliceBlock)
                _trapPoliceBlock = true;
            else if (type == TrapBehaviour.TrapType.Sign)
                _trapSign = true;
            else if (type == TrapBehaviour.TrapType.Truck)
                _trapTruck = true;
            result = true;
        }
        else
        {
            if (type == TrapBehaviour.TrapType.Final)
                result = true;
            else
                result = (UnityEngine.Random.Range(0, 100) < 35);
        }

        return result;
    }

    public int ExitCode
    {
        get
        {
            return _exitCode;
        }
        set
        {
            _exitCode = value;
        }
    }

    /// <summary>
    /// These defaults last only until Start: LoadPlayerPrefs replaces level, score and car id
    /// unconditionally.
    /// </summary>
    void Awake()
    {
        DontDestroyOnLoad(gameObject);

        _score = 0;
        _levelId = -1;
        _carId = 1;
        _unlockCar = false;
        _truckTutorial = true;

        isOffgameShown = false;
        isInitialized = false;
        timer = -1.0f;
        Application.targetFrameRate = 600;

    }

    private void Start()
    {
        SpilGames.Instance.listeners.Add(this.gameObject);

        UIManager.Instance.controller = new InterfaceController();

        SpilGames.Instance.initialize();

        LoadPlayerPrefs();

        InterfaceController.Instance.State = InterfaceController.PreloadPage;
    }

    void OnDestroy()
    {

        SavePlayerPrefs();
    }

    private void Update()
    {
        // Overlay layers are notified and this object is detached before the async load. The
        // isLoadingLevel check keeps the load from being restarted on the following frames.
        if(Application.loadedLevelName == "lose_the_heat_3" && !Application.isLoadingLevel && Application.CanStreamedLevelBeLoaded("scene_start"))
        {
           
                OnLoadNewLevel();
                Application.LoadLevelAsync("scene_start");
                Debug.Log("GO PreloadPage");
 
        }
        
        if (InterfaceController.Instance.State != InterfaceController.RacePage)
            return;

        // The IsPausePopupShowed check stops the popup from being shown again on every frame that
        // the time source stays paused.
        if (TimeManager.Instance.MasterSource.IsPaused && InterfaceController.Instance.IsPausePopupShowed == false)
        {
            Debug.Log("Update GameInterface InterfaceController.Instance.ShowPopup('popup_pause', true); ");
            InterfaceController.Instance.ShowPopup("popup_pause", true);
        }
    }

    /// <summary>
    /// Parenting under the level root places this object in the new scene's hierarchy.
    /// OnLoadNewLevel moves it back to the root before the next load, so the DontDestroyOnLoad from
    /// Awake keeps it alive.
    /// </summary>
    void OnLevelWasLoaded(int level)
    {
        UIManager.Instance.OnNewLevelLoaded();

        var levelRoot = FindObjectOfType(typeof(LevelRoot));
        if (levelRoot != null)
            transform.parent = (levelRoot as LevelRoot).transform;
    }

    public void OnLoadNewLevel()
    {
        var objs = FindObjectsOfType(typeof(OverlaysLayer));

        foreach (OverlaysLayer obj in (objs as OverlaysLayer[]))
            obj.OnLoadNewLevel();

        transform.parent = null;
    }

    /// <summary>
    /// The epoch is built without a DateTime kind, which ToLocalTime treats as UTC, so Unix seconds
    /// become local time.
    /// </summary>
    public static DateTime TimestampToDateTime(double unixTimeStamp)
    {
        DateTime dateTime = new DateTime(1970, 1, 1, 0, 0, 0, 0);
        dateTime = dateTime.AddSeconds(unixTimeStamp);
        dateTime = dateTime.ToLocalTime();
        return dateTime;
    }

    public static double DateTimeToTimestamp(DateTime value)
    {
        var result = value.ToUniversalTime().Subtract(new DateTime(1970, 1, 1, 0, 0, 0, 0));
        return result.TotalSeconds;
    }

    /// <summary>
    /// Returns the seconds elapsed since a Unix timestamp; a timestamp taken 90 seconds ago gives
    /// about 90.
    /// </summary>
    public static double GetTimestampToNow(double timestamp)
    {
        return DateTimeToTimestamp(DateTime.UtcNow) - timestamp;
    }

    public void SavePlayerPrefs()
    {
        Debug.Log("*** SAVE ***");
        Debug.Log("*** levelId "+_levelId);
        Debug.Log("*** carlId " + _carId);
        Debug.Log("*** score " + _score);
        Debug.Log("*** unlockCar " + _unlockCar);
        Debug.Log("*** truckTutorial " + _truckTutorial);

        // Without the unlock flag, car id 1 is saved and also written back into _carId.
        if (_unlockCar == false)
            _carId = 1;

        PlayerPrefs.SetInt("levelId", _levelId);
        PlayerPrefs.SetInt("carId", _carId);
        PlayerPrefs.SetInt("score", _score);
        // Booleans are stored as the strings true or false, which LoadPlayerPrefs compares against
        // "true".
        PlayerPrefs.SetString("unlockCar", (_unlockCar == false) ? "false" : "true");
        PlayerPrefs.SetString("truckTutorial", (_truckTutorial == false) ? "false" : "true");

        PlayerPrefs.SetString("_trapGate", (_trapGate== false) ? "false" : "true");
        PlayerPrefs.SetString("_trapOverpass", (_trapOverpass == false) ? "false" : "true");
        PlayerPrefs.SetString("_trapPoliceBlock", (_trapPoliceBlock == false) ? "false" : "true");
        PlayerPrefs.SetString("_trapSign", (_trapSign == false) ? "false" : "true");
        PlayerPrefs.SetString("_trapTruck", (_trapTruck == false) ? "false" : "true");


        // Writes the values to storage now instead of waiting for the application to quit.
        PlayerPrefs.Save();

    }

    public void LoadPlayerPrefs()
    {
        // Missing keys give level 1, score 0 and car 1, not the values Awake set.
        _levelId = PlayerPrefs.GetInt("levelId", 1);
        _score = PlayerPrefs.GetInt("score", 0);
		_carId = PlayerPrefs.GetInt("carId", 1);

        // The none default marks a missing key, so the value from Awake is kept instead of
        // becoming false.
        string u = PlayerPrefs.GetString("unlockCar", "none");

        if (u.Equals("none") == false)
            _unlockCar = u.Equals("true");

        string t = PlayerPrefs.GetString("truckTutorial", "none");

        if(t.Equals("none") == false)
            _truckTutorial = t.Equals("true");

        _truckTutorial = true;

        // A missing trap key reads as none, which is not "true", so an absent key means the trap
        // has not been seen.
        _trapGate = PlayerPrefs.GetString("_trapGate", "none").Equals("true");
        _trapOverpass = PlayerPrefs.GetString("_trapOverpass", "none").Equals("true");
        _trapPoliceBlock = PlayerPrefs.GetString("_trapPoliceBlock", "none").Equals("true");
        _trapSign = PlayerPrefs.GetString("_trapSign", "none").Equals("true");
        _trapTruck = PlayerPrefs.GetString("_trapTruck", "none").Equals("true");

        Debug.Log("*** LOAD ***");
        Debug.Log("*** levelId " + _levelId);
        Debug.Log("*** _carId " + _carId);
        Debug.Log("*** score " + _score);
        Debug.Log("*** unlockCar " + _unlockCar);
        Debug.Log("*** truckTutorial " + _truckTutorial);
    }
}
