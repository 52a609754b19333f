/*
 * Drives the main menu scene: it restores saved progress and settings, slides UI panels between
 * the main, level-select, settings and purchase screens, and sends the player into a chosen level.
 * The public Transition methods only raise a flag, and Update then animates whichever flag is set,
 * one at a time, through the shared transition_t. The selected world and level decide whether the
 * start button is enabled, using the full-game flag held in MusicManager.Instance.fullGameUnlocked
 * and the badge count read in Awake. The title image scale is animated from curves every frame,
 * and the camera's field of view and rotation are animated until a level is chosen.
 */
using Assets.Scripts;
using MovementEffects;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class MenuManager : MonoBehaviour
{
    [SerializeField]
    private RectTransform MainMenuPanel;
    [SerializeField]
    private RectTransform LevelSelectPanel;
    [SerializeField]
    private RectTransform SettingsPanel;
    [SerializeField]
    private RectTransform PurchasePanel;
    [SerializeField]
    private RectTransform LockOverlayPanel;
    
    /// <summary>
    /// Rate of every panel slide: transition_t grows by deltaTime times this value, so a slide
    /// lasts 1/TransitionSpeed seconds, e.g. 2 gives 0.5 s.
    /// </summary>
    [SerializeField]
    private float TransitionSpeed = 1f;

    [Header("Start Screen")]
    [SerializeField]
    private Image TitleTextImage;
    [SerializeField]
    private AnimationCurve TimeVsTitleScaleX;
    [SerializeField]
    private AnimationCurve TimeVsTitleScaleY;
    [SerializeField]
    private GameObject BuyButton;

    private float titleScaleXElapsed;
    private float titleScaleYElapsed;

    /// <summary>
    /// Progress from 0 to 1 of the slide currently running, shared by all transition flags; each
    /// branch in Update resets it to 0 when it reaches 1.
    /// </summary>
    private float transition_t;
    /// <summary>
    /// Each flag is raised by its public Transition method and cleared by Update when the slide
    /// finishes. Update tests them in an else-if chain, so if two are set at once the earlier one
    /// in the chain runs to completion first and the next starts from transition_t 0.
    /// </summary>
    private bool transitionToLevelSelectPanel;
    private bool transitionToSettingsPanel;
    private bool transitionLevelSelectToMainMenuPanel;
    private bool transitionSettingsToMainMenuPanel;
    private bool transitionMainMenuToPurchasePanel;
    private bool transitionPurchasePanelToMainMenu;
    private bool transitionLevelSelectToPurchasePanel;
    private bool deactivatePurchasePanelPending;

    [Header("Level Select Screen")]
    [SerializeField]
    private int MaxWorld = 3;
    public GameObject LevelButtonPrefab;
    public GameObject LevelButtonsPanel;
    public LevelButton SelectedLevelButton;

    public Color SelectedLevelColor = Color.yellow;
    public Color DeselectedLevelColor = Color.white;

    [SerializeField]
    private int CurrentSelectedWorld = 1;
    [SerializeField]
    private Button WorldDecrementButton;
    [SerializeField]
    private Button WorldIncrementButton;
    [SerializeField]
    private Button GoToLevelButton;
    [SerializeField]
    private Text WorldRecordText;
    public Text LocalUserRecordText;
    public Text TimeChallengeText;
    public Text BadgeCountText;

    [SerializeField]
    private RectTransform LevelButtonsContentPanel;
    [SerializeField]
    private ToggleGroup LevelToggleGroup;
    public Text DebugText;

    /// <summary>
    /// Badge total read from SaveLoad in Awake; SetSelectedLevelButton locks any level whose
    /// BadgeRequirement exceeds it.
    /// </summary>
    public int BadgeCount;
    [SerializeField]
    private GameObject SelectionStatusObject;
    [SerializeField]
    private Text SelectionStatusBadgeReqText;
    [SerializeField]
    private GameObject WorldPanel_1;
    [SerializeField]
    private GameObject WorldPanel_2;
    [SerializeField]
    private GameObject WorldPanel_3;
    [SerializeField]
    private GameObject WorldPanel_4;
    [SerializeField]
    private GameObject WorldPanel_5;

    [Header("Settings Screen")]
    [SerializeField]
    private Toggle Settings_Blood;
    [SerializeField]
    private Slider Settings_MusicVolume;
    [SerializeField]
    private Slider Settings_SoundVolume;

    [Header("Level Selected Transition Effect")]
    [SerializeField]
    private LevelGoal TransitionEffectLevelGoal;
    [SerializeField]
    private float LerpRate = 1;
    [SerializeField]
    private Transform StartPos;
    [SerializeField]
    private Transform EndPos;
    [SerializeField]
    private float FadeOutDuration = .5f;
    [SerializeField]
    private float FadeOutStartTime = 1f;
    [SerializeField]
    private float FadeInDuration = .5f;

    [Header("Purchase Screen")]
    [SerializeField]
    private GameObject BuySuccessPanel;

    [Header("Menu Music")]
    [SerializeField]
    private float MenuMusic_FadeOutDuration = 1f;
    bool menuMusicStarted;

    [Header("Camera Juice")]
    [SerializeField]
    private Camera MenuCamera;
    [SerializeField]
    private AnimationCurve MenuCamera_TimeVsRotX;
    [SerializeField]
    private AnimationCurve MenuCamera_TimeVsRotY;
    [SerializeField]
    private float MinFov = 25f;
    [SerializeField]
    private float MaxFov = 45f;
    /// <summary>
    /// Seconds between new random field-of-view and roll targets picked in Update.
    /// </summary>
    [SerializeField]
    private float FovChangeDelay = 1.714286f;
    [SerializeField]
    private float FovChangeDuration = .3f;
    /// <summary>
    /// Roll range in degrees for the random camera roll. Values above 360 work because LerpAngle
    /// wraps them: 380 acts as 20, so the default range swings between -20 and +20 around level.
    /// </summary>
    [SerializeField]
    private float MinRot = 340;
    [SerializeField]
    private float MaxRot = 380;
    [SerializeField]
    private float RotChangeDuration = .3f;

    /// <summary>
    /// Cleared by LoadSelectedLevel so that Update stops picking new targets and stops driving
    /// rotation from the curves while the final field-of-view lerp runs.
    /// </summary>
    bool cameraChangesEnabled = true;
    float nextFOV;
    float cameraFOVElapsed;
    float nextRot;
    float cameraRotX_Elapsed;
    float cameraRotY_Elapsed;

    private static MenuManager _instance;
    /// <summary>
    /// Lazily looks the component up in the loaded scene on first use and caches it; returns null
    /// when no MenuManager exists.
    /// </summary>
    public static MenuManager Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = (MenuManager)FindObjectOfType(typeof(MenuManager));
            }
            return _instance;
        }
    }

    void LoadSaveFile()
    {
        SaveLoad.Load();
    }

    /// <summary>
    /// Formats the badge count with an x and a zero pad below ten: 7 becomes x07, 12 becomes x12.
    /// </summary>
    void Awake()
    {
        BadgeCount = SaveLoad.GetBadgeCount();

        BadgeCountText.text = ("x");
        if (BadgeCount < 10)
        {
            BadgeCountText.text += "0";
        }
        BadgeCountText.text += BadgeCount;
    }

    /// <summary>
    /// Builds the menu's first state in a fixed order: unlock flag, time scale reset (all
    /// animations here use scaled deltaTime, so a timeScale of 0 would freeze them), save and
    /// settings load, panel layout, selected world and level, the requested opening panel, then
    /// fade-in and music.
    /// </summary>
    void Start()
    {
        // check if full game has been unlocked
        if (PlayerPrefs.GetInt("full_game", 0) == 1)
        {
            BuyButton.SetActive(false);
            // The code treats fullGameUnlocked equal to 1.3f as the unlocked state; every check in
            // this class compares against that exact value.
            MusicManager.Instance.fullGameUnlocked = 1.3f;
        }
        else
        {
            BuyButton.SetActive(true);
        }
        // make sure the game is running
        Time.timeScale = 1;
        // Load our save file
        LoadSaveFile();
        // load settings
        LoadSettings();

        // set the positions of all the menu panels
        LevelSelectPanel.anchoredPosition = new Vector3(MainMenuPanel.rect.width, 0);

        // set the started world panel
        var selectedLevelIndex = 1;
        // The last played level decides the opening selection. Its world is derived below, and
        // after SetSelectedWorldPanel activates that world panel, FindObjectsOfType, which returns
        // only active objects, can find the matching LevelButton; First throws if none matches.
        if (PlayerPrefs.HasKey("lastlevel"))
        {
            selectedLevelIndex = PlayerPrefs.GetInt("lastlevel");
        }

        // Clamping keeps the derived world at least 1. Levels are grouped in tens: level 23 gives
        // (23 - 1) / 10 + 1 = 3, level 10 gives 1, level 11 gives 2.
        if(selectedLevelIndex < 1)
        {
            selectedLevelIndex = 1;
        }

        // get the world number of the level button we came from
        currentWorldNumber = ((selectedLevelIndex - 1) / 10) + 1;

        // set the panel selection
        SetSelectedWorldPanel(currentWorldNumber);

        // choose the new level's button also
        SetSelectedLevelButton(FindObjectsOfType<LevelButton>().Where(b => b.LevelSceneIndex == selectedLevelIndex).First());

        // The exit effect, purchase screen and success panel start hidden; the switch below may
        // show the purchase screen again.
        TransitionEffectLevelGoal.gameObject.SetActive(false);
        PurchasePanel.gameObject.SetActive(false);
        BuySuccessPanel.SetActive(false);

        // If a next panel was specified, load that instead
        switch (MusicManager.Instance.NextMenuLoadState)
        {
            // A panel requested by MusicManager.Instance.NextMenuLoadState replaces the default
            // layout by placing panels at the end positions of the matching slide; any other value
            // keeps the main menu in view.
            case LoadMenuIntoPanel.LevelSelect:
                {
                    LevelSelectPanel.anchoredPosition = Vector3.zero;
                    MainMenuPanel.anchoredPosition = new Vector3(-MainMenuPanel.rect.width, 0);
                }
                break;
            case LoadMenuIntoPanel.PurchaseScreen:
                {
                    PurchasePanel.anchoredPosition = Vector3.zero;
                    // The main menu goes one panel height up, the same place the main-to-purchase
                    // slide leaves it, so the reverse slide starts from a matching position.
                    MainMenuPanel.anchoredPosition = new Vector3(0, MainMenuPanel.rect.height);
                    PurchasePanel.gameObject.SetActive(true);
                }
                break;
        }

        // if game already unlocked
        if (MusicManager.Instance.fullGameUnlocked == 1.3f)
        {
            // Applied after the switch; because SetMenuState_FullGameUnlocked ends by calling
            // OnFullGamePurchaseSuccess, this also activates BuySuccessPanel, which was hidden
            // above.
            SetMenuState_FullGameUnlocked();
        }


        // fade from black
        ScreenFader.Instance.FadeIn(FadeInDuration);

        // stop the level complete sound if it is playing
        TransitionEffectLevelGoal.GetComponent<FMODUnity.StudioEventEmitter>().Stop();

        // start the menu's music
        MusicManager.Instance.StartMenuMusic();
    }

    /// <summary>
    /// Advances at most one panel slide per frame, syncs the selected level with the toggle group,
    /// and animates camera and title.
    /// </summary>
    void Update()
    {
        Screen.SetResolution(1280, 720, true);

        // handle UI transition of panels
        if (transitionToLevelSelectPanel)
        {
            // Vector3.Lerp clamps t to [0, 1], so an overshoot on the last frame still lands
            // exactly on the target. With a 1280-wide panel at t = 0.5, the level select sits at x
            // 640 and the main menu at x -640.
            transition_t += Time.deltaTime * TransitionSpeed;

            // move main menu to left
            LevelSelectPanel.anchoredPosition = Vector3.Lerp(new Vector3(MainMenuPanel.rect.width, 0), Vector3.zero, transition_t);
            MainMenuPanel.anchoredPosition = Vector3.Lerp(Vector3.zero, new Vector3(-MainMenuPanel.rect.width, 0), transition_t);

            // if finished, reset 
            if (transition_t >= 1)
            {
                transitionToLevelSelectPanel = false;
                transition_t = 0;
            }
        }
        else if (transitionToSettingsPanel)
        {
            // Settings enters from the left while the main menu leaves to the right, the mirror of
            // the level select slide.
            transition_t += Time.deltaTime * TransitionSpeed;

            // move main menu to right
            SettingsPanel.anchoredPosition = Vector3.Lerp(new Vector3(-MainMenuPanel.rect.width, 0), Vector3.zero, transition_t);
            MainMenuPanel.anchoredPosition = Vector3.Lerp(Vector3.zero, new Vector3(MainMenuPanel.rect.width, 0), transition_t);

            // if finished, reset 
            if (transition_t >= 1)
            {
                transitionToSettingsPanel = false;
                transition_t = 0;
            }
        }
        else if (transitionLevelSelectToMainMenuPanel)
        {
            transition_t += Time.deltaTime * TransitionSpeed;

            // move level select to right
            LevelSelectPanel.anchoredPosition = Vector3.Lerp(Vector3.zero, new Vector3(MainMenuPanel.rect.width, 0), transition_t);
            MainMenuPanel.anchoredPosition = Vector3.Lerp(new Vector3(-MainMenuPanel.rect.width, 0), Vector3.zero, transition_t);

            // if finished, reset 
            if (transition_t >= 1)
            {
                transitionLevelSelectToMainMenuPanel = false;
                transition_t = 0;
            }
        }
        else if (transitionSettingsToMainMenuPanel)
        {
            transition_t += Time.deltaTime * TransitionSpeed;

            // move settings to left
            SettingsPanel.anchoredPosition = Vector3.Lerp(Vector3.zero, new Vector3(-MainMenuPanel.rect.width, 0), transition_t);
            MainMenuPanel.anchoredPosition = Vector3.Lerp(new Vector3(MainMenuPanel.rect.width, 0), Vector3.zero, transition_t);

            // if finished, reset 
            if (transition_t >= 1)
            {
                transitionSettingsToMainMenuPanel = false;
                transition_t = 0;
            }
        }
        else if (transitionMainMenuToPurchasePanel)
        {
            // The purchase panel is inactive after Start or after the reverse slide, so it is
            // switched on before it moves into view.
            if (!PurchasePanel.gameObject.activeSelf)
            {
                PurchasePanel.gameObject.SetActive(true);
            }

            transition_t += Time.deltaTime * TransitionSpeed;

            // Vertical slide: the purchase panel rises from one panel height below while the main
            // menu moves up by the same height.
            PurchasePanel.anchoredPosition = Vector3.Lerp(new Vector3(0, -MainMenuPanel.rect.height), Vector3.zero, transition_t);
            MainMenuPanel.anchoredPosition = Vector3.Lerp(Vector3.zero, new Vector3(0, MainMenuPanel.rect.height), transition_t);

            // if finished, reset 
            if (transition_t >= 1)
            {
                transitionMainMenuToPurchasePanel = false;
                transition_t = 0;
            }
        }
        else if (transitionPurchasePanelToMainMenu)
        {
            transition_t += Time.deltaTime * TransitionSpeed;

            PurchasePanel.anchoredPosition = Vector3.Lerp(Vector3.zero, new Vector3(0, -MainMenuPanel.rect.height), transition_t);
            MainMenuPanel.anchoredPosition = Vector3.Lerp(new Vector3(0, MainMenuPanel.rect.height), Vector3.zero, transition_t);

            // if finished, reset 
            if (transition_t >= 1)
            {
                transitionPurchasePanelToMainMenu = false;
                transition_t = 0;
                // Deactivated only after it is fully below the screen, so the whole slide stays
                // visible.
                PurchasePanel.gameObject.SetActive(false);
            }
        }
        else if (transitionLevelSelectToPurchasePanel)
        {
            if (!PurchasePanel.gameObject.activeSelf)
            {
                PurchasePanel.gameObject.SetActive(true);
            }

            transition_t += Time.deltaTime * TransitionSpeed;

            PurchasePanel.anchoredPosition = Vector3.Lerp(new Vector3(0, -MainMenuPanel.rect.height), Vector3.zero, transition_t);
            // The level select panel moves up out of view; the main menu is left where the earlier
            // slide put it.
            LevelSelectPanel.anchoredPosition = Vector3.Lerp(Vector3.zero, new Vector3(0, MainMenuPanel.rect.height), transition_t);

            // if finished, reset 
            if (transition_t >= 1)
            {
                transitionLevelSelectToPurchasePanel = false;
                transition_t = 0;
            }
        }

        // if a different level button is highlighted, track it
        if (LevelToggleGroup.GetActive() != null)
        {
            // Keeps SelectedLevelButton in step with toggles the player clicks. This only changes
            // the reference; the record, challenge and lock texts are refreshed only through
            // SetSelectedLevelButton.
            SelectedLevelButton = LevelToggleGroup.GetActive().GetComponent<LevelButton>();
        }


        // menu camera juice - fov change
        if (cameraChangesEnabled)
        {
            // Every FovChangeDelay seconds new random field-of-view and roll targets are chosen
            // and two Timing coroutines ease toward them. The coroutines read nextFOV and nextRot
            // on each step, so a new pick made while one is still running retargets it.
            cameraFOVElapsed += Time.deltaTime;
            if (cameraFOVElapsed >= FovChangeDelay)
            {
                cameraFOVElapsed = 0;

                nextFOV = UnityEngine.Random.Range(MinFov, MaxFov);
                Timing.StartProcess(LerpCameraFOV());

                nextRot = UnityEngine.Random.Range(MinRot, MaxRot);
                Timing.StartProcess(LerpCameraRot());
            }

            // rot y
            cameraRotY_Elapsed += Time.deltaTime;
            cameraRotX_Elapsed += Time.deltaTime;
            // Each curve loops on its own period, the time of its last key: with a last key at 4 s
            // the elapsed time returns to 0 once it reaches 4. The curve needs at least one key,
            // or indexing Length - 1 throws.
            if (cameraRotY_Elapsed >= MenuCamera_TimeVsRotY.keys[MenuCamera_TimeVsRotY.keys.Length - 1].time)
            {
                cameraRotY_Elapsed = 0;
            }
            if (cameraRotX_Elapsed >= MenuCamera_TimeVsRotX.keys[MenuCamera_TimeVsRotX.keys.Length - 1].time)
            {
                cameraRotX_Elapsed = 0;
            }
            // X and Y come from the curves while Z is read back, so the roll set by LerpCameraRot
            // is kept.
            MenuCamera.transform.localEulerAngles = new Vector3(MenuCamera_TimeVsRotX.Evaluate(cameraRotX_Elapsed), MenuCamera_TimeVsRotY.Evaluate(cameraRotY_Elapsed), MenuCamera.transform.localEulerAngles.z);
        }
        // Title text scale juice
        titleScaleXElapsed += Time.deltaTime;
        titleScaleYElapsed += Time.deltaTime;

        // Same looping as the camera curves, keyed to each title curve's last key time.
        if (titleScaleXElapsed >= TimeVsTitleScaleX.keys[TimeVsTitleScaleX.keys.Length - 1].time)
        {
            titleScaleXElapsed = 0;
        }
        if (titleScaleYElapsed >= TimeVsTitleScaleY.keys[TimeVsTitleScaleY.keys.Length - 1].time)
        {
            titleScaleYElapsed = 0;
        }
        TitleTextImage.transform.localScale = new Vector3(TimeVsTitleScaleX.Evaluate(titleScaleXElapsed), TimeVsTitleScaleY.Evaluate(titleScaleYElapsed), TitleTextImage.transform.localScale.z);
    }

    /// <summary>
    /// Restores settings from PlayerPrefs, writing defaults first so the reads that follow always
    /// see a stored value.
    /// </summary>
    private void LoadSettings()
    {
        // on load, make sure the record blood is OFF
        PlayerPrefs.SetInt("blood", 0);
        // Blood is forced off and its toggle hidden on every menu load, regardless of the stored
        // choice.
        Settings_Blood.gameObject.SetActive(false);

        // music volume
        if (!PlayerPrefs.HasKey("musicvolume"))
        {
            // Missing volumes default to 1; the music volume is also pushed to MusicManager
            // directly, while the sound volume only sets the slider.
            PlayerPrefs.SetFloat("musicvolume", 1f);
        }
        Settings_MusicVolume.value = PlayerPrefs.GetFloat("musicvolume");
        MusicManager.Instance.OnMusicVolumeChanged(PlayerPrefs.GetFloat("musicvolume"));

        // sound volume
        if (!PlayerPrefs.HasKey("soundvolume"))
        {
            PlayerPrefs.SetFloat("soundvolume", 1f);
        }
        Settings_SoundVolume.value = PlayerPrefs.GetFloat("soundvolume");

        // Flushes the writes above, including the forced blood value and any defaults, to storage.
        PlayerPrefs.Save();
    }

    /// <summary>
    /// Time-based ease from the current field of view to nextFOV over FovChangeDuration: with 0.3
    /// s, after 0.15 s t is 0.5 and the view is halfway. The last step can give t above 1, which
    /// Mathf.Lerp clamps to nextFOV.
    /// </summary>
    IEnumerator<float> LerpCameraFOV()
    {
        var startFov = MenuCamera.fov;
        float el = 0;
        float t = 0;
        while (t < 1)
        {
            el += Time.deltaTime;
            t = el / FovChangeDuration;
            MenuCamera.fov = Mathf.Lerp(startFov, nextFOV, t);
            yield return 0f;
        }
    }

    /// <summary>
    /// Eases the camera roll (Z) to nextRot over RotChangeDuration, rewriting X and Y from their
    /// current values each step so the curve-driven angles are untouched.
    /// </summary>
    IEnumerator<float> LerpCameraRot()
    {
        var startRot = MenuCamera.transform.localEulerAngles.z;
        float el = 0;
        float t = 0;
        while (t < 1)
        {
            el += Time.deltaTime;
            t = el / RotChangeDuration;
            // LerpAngle takes the shortest way round: from 350 to 380 it treats the target as 20
            // and turns +30 degrees through 0.
            MenuCamera.transform.localEulerAngles = new Vector3
            (
                MenuCamera.transform.localEulerAngles.x,
                MenuCamera.transform.localEulerAngles.y,
                Mathf.LerpAngle(startRot, nextRot, t)
            );
            yield return 0f;
        }
    }

    /// <summary>
    /// Shows exactly one world panel and sets the arrow buttons. worldNumber must be 1 to 5; any
    /// other value leaves panel null and panel.SetActive throws. The decrement arrow is hidden at
    /// world 1 and the increment arrow at MaxWorld, which keeps the arrow-driven world within 1 to
    /// MaxWorld.
    /// </summary>
    public void SetSelectedWorldPanel(int worldNumber)
    {
        // new world selection
        GoToLevelButton.interactable = false;
        // Start is disabled until a level in the new world passes the checks in
        // SetSelectedLevelButton.
        GameObject panel = null;
        WorldPanel_1.SetActive(false);
        WorldPanel_2.SetActive(false);
        WorldPanel_3.SetActive(false);
        WorldPanel_4.SetActive(false);
        WorldPanel_5.SetActive(false);
        CurrentSelectedWorld = worldNumber;
        WorldDecrementButton.gameObject.SetActive(true);
        WorldIncrementButton.gameObject.SetActive(true);
        if (worldNumber == 1)
        {
            panel = WorldPanel_1;
            WorldDecrementButton.gameObject.SetActive(false);
        }
        if (worldNumber == 2)
        {
            panel = WorldPanel_2;
        }
        if (worldNumber == 3)
        {
            panel = WorldPanel_3;
        }
        if (worldNumber == 4)
        {
            panel = WorldPanel_4;
        }
        if (worldNumber == 5)
        {
            panel = WorldPanel_5;
        }

        // panel is limited by the total number of worlds
        if(worldNumber == MaxWorld)
        {
            WorldIncrementButton.gameObject.SetActive(false);
        }
        panel.SetActive(true);

        // update buttons of level panel
        if(MusicManager.Instance.fullGameUnlocked==1.3f || worldNumber == 1)
        {
            Debug.LogError("unlocked");
            // In an unlocked world the first level is selected: world 3 gives (3 - 1) * 10 + 1 =
            // 21. ToList()[0] throws if the panel holds no button with that index.
            var firstButton = panel.GetComponentsInChildren<LevelButton>().Where(l => l.LevelSceneIndex == ((CurrentSelectedWorld - 1) * 10) + 1).ToList()[0];
            SetSelectedLevelButton(firstButton);
            LockOverlayPanel.gameObject.SetActive(false);
        }
        else
        {
            Debug.LogError("locked");
            // In a locked world the overlay covers the panel, and this method does not change the
            // level selection.
            LockOverlayPanel.gameObject.SetActive(true);
            GoToLevelButton.interactable = false;
        }

    }

    /// <summary>
    /// World index driven by the arrow buttons; Start sets it from the last level, and it is passed
    /// straight to SetSelectedWorldPanel.
    /// </summary>
    int currentWorldNumber = 1;

    /// <summary>
    /// No bounds check here; the range relies on SetSelectedWorldPanel hiding the arrow at each
    /// end.
    /// </summary>
    public void IncrementSelectedLevel()
    {
        currentWorldNumber++;
        SetSelectedWorldPanel(currentWorldNumber);
    }

    public void DecrementSelectedLevel()
    {
        currentWorldNumber--;
        SetSelectedWorldPanel(currentWorldNumber);
    }

    /// <summary>
    /// Selects a level and refreshes its details. Turning its Toggle on lets the ToggleGroup switch
    /// the others off. The start button is disabled first and re-enabled only when the level is
    /// unlocked by badges and, for levels past 10, the full game is unlocked.
    /// </summary>
    public void SetSelectedLevelButton(LevelButton button)
    {
        SelectedLevelButton = button;
        SelectedLevelButton.GetComponent<Toggle>().isOn = true;

        GoToLevelButton.interactable = false;

        var record = SaveLoad.LoadLevelTimeRecord_ms(SelectedLevelButton.LevelSceneIndex);
        // A stored record of 0 or less is shown as --:--:--.
        if (record > 0)
        {
            LocalUserRecordText.text = TimeConverter.ConvertMillisecondsToStopwatchString(record);
        }
        else
        {
            LocalUserRecordText.text = "--:--:--";
        }
        // LevelManager.Levels is indexed by the button's scene index, so every button index needs
        // an entry.
        TimeChallengeText.text = TimeConverter.ConvertMillisecondsToStopwatchString(LevelManager.Levels[SelectedLevelButton.LevelSceneIndex].Goal_Time_ms);

        var lvlReq = LevelManager.Levels[SelectedLevelButton.LevelSceneIndex].BadgeRequirement;
        if (lvlReq > BadgeCount)
        {
            SelectedLevelButton.SetLockState(true);
        }
        else
        {
            SelectedLevelButton.SetLockState(false);
        }

        // Locked when the badge total is short or, without the full game, when the index is above
        // 10 (worlds 2 and up). The badge requirement uses the same x and zero pad as the badge
        // count: 5 shows x05.
        if (SelectedLevelButton.locked || (MusicManager.Instance.fullGameUnlocked != 1.3f && button.LevelSceneIndex > 10))
        {
            // the level is not unlocked
            var badgeReq = LevelManager.Levels[SelectedLevelButton.LevelSceneIndex].BadgeRequirement;
            SelectionStatusBadgeReqText.text = ("x");
            if (badgeReq < 10)
            {
                SelectionStatusBadgeReqText.text += "0";
            }
            SelectionStatusBadgeReqText.text += badgeReq;

            SelectionStatusObject.SetActive(true);
            GoToLevelButton.interactable = false;
            return;
        }

        // the level is unlocked
        GoToLevelButton.interactable = true;
        SelectionStatusObject.SetActive(false);
    }

    /// <summary>
    /// Starts the exit: hides level select, plays the goal effect, stops camera motion, fades out
    /// and loads a scene. Does nothing without a selection.
    /// </summary>
    public void LoadSelectedLevel()
    {
        // make sure it's not null
        if (SelectedLevelButton != null)
        {
            LevelSelectPanel.gameObject.SetActive(false);

            Timing.StartProcess(DoLevelGoalExitAnimation());

            // camera juice end - fov reset
            cameraChangesEnabled = false;
            // Fixed reset value, independent of MinFov and MaxFov; with cameraChangesEnabled
            // false, no new target replaces it.
            nextFOV = 45;
            Timing.StartProcess(LerpCameraFOV());

            // load the level itself
            if (MusicManager.Instance.fullGameUnlocked == 1.3f || SelectedLevelButton.LevelSceneIndex <= 10)
            {
                // The scene name is Level_ plus the index, e.g. Level_12; otherwise the Menu scene
                // is loaded again.
                ScreenFader.Instance.FadeOutToScene(FadeOutStartTime, FadeOutDuration, "Level_" + SelectedLevelButton.LevelSceneIndex);
            }
            else
            {
                ScreenFader.Instance.FadeOutToScene(FadeOutStartTime, FadeOutDuration, "Menu");
            }

            // fade out the menu music slowly with the level transition out
            MusicManager.Instance.FadeOutMenuMusic();
        }
    }

    public void TransitionToLevelSelectPanel()
    {
        // Only raises the flag; Update performs the slide.
        transitionToLevelSelectPanel = true;
        AndroidModel.AdShowFailed();
    }

    public void TransitionToSettingsPanel()
    {
        transitionToSettingsPanel = true;
        AndroidModel.AdShowFailed();
    }

    public void TransitionLevelSelectToMainMenuPanel()
    {
        transitionLevelSelectToMainMenuPanel = true;
    }

    public void TransitionSettingsToMainMenuPanel()
    {
        transitionSettingsToMainMenuPanel = true;
    }

    public void TransitionMainMenuToPurchasePanel()
    {
        transitionMainMenuToPurchasePanel = true;
    }

    public void TransitionPurchasePanelToMainMenu()
    {
        transitionPurchasePanelToMainMenu = true;
    }

    public void TransitionLevelSelectToPurchasePanel()
    {
        transitionLevelSelectToPurchasePanel = true;
    }

    /// <summary>
    /// Slides the purchase panel back down to the main menu and applies the unlocked state at once.
    /// </summary>
    public void AcknowledgePurchase()
    {
        transitionPurchasePanelToMainMenu = true;
        SetMenuState_FullGameUnlocked();
    }

    // This is called after a successful purchase.
    public void SetMenuState_FullGameUnlocked()
    {
        // Hides the lock overlay, stores full_game as 1 so the next Start takes the unlocked
        // branch, hides the buy button and sets the 1.3f flag, then shows the success panel.
        // PlayerPrefs.Save is not called here.
        LockOverlayPanel.gameObject.SetActive(false);
        PlayerPrefs.SetInt("full_game", 1);
        BuyButton.SetActive(false);
        MusicManager.Instance.fullGameUnlocked = 1.3f;

        OnFullGamePurchaseSuccess();
    }

    public void DeleteSaveData()
    {
        SaveLoad.DeleteSaveData();
    }

    /// <summary>
    /// Plays the goal effect's sound, then moves the effect from StartPos toward EndPos for two
    /// seconds. t grows at LerpRate per second and Lerp clamps it, so with LerpRate 1 the effect
    /// reaches EndPos after one second and stays there. After 0.1 s the RagdollMenu is set to its
    /// scared expression on each frame, and the sound is stopped when the loop ends.
    /// </summary>
    IEnumerator<float> DoLevelGoalExitAnimation()
    {
        float secondsElapsed = 0;
        float t = 0;
        TransitionEffectLevelGoal.GetComponent<FMODUnity.StudioEventEmitter>().Play();
        TransitionEffectLevelGoal.gameObject.SetActive(true);
        while (secondsElapsed < 2f)
        {
            secondsElapsed += Time.deltaTime;
            t += LerpRate * Time.deltaTime;
            TransitionEffectLevelGoal.transform.position = Vector3.Lerp(StartPos.position, EndPos.position, t);
            if (secondsElapsed > .1f)
            {
                FindObjectOfType<RagdollMenu>().SetExpression_Scared();
            }
            yield return 0f;
        }
        // make sure the LEVEL COMPLETE sound effect stops
        TransitionEffectLevelGoal.GetComponent<FMODUnity.StudioEventEmitter>().Stop();
    }

    public void Settings_OnToggle_Blood(bool bloodOn)
    {
        // Stored as 1 or 0 and saved at once; LoadSettings overwrites it with 0 on the next menu
        // load.
        PlayerPrefs.SetInt("blood", bloodOn ? 1 : 0);
        PlayerPrefs.Save();
    }

    public void Settings_OnSlider_MusicVolume(float newValue)
    {
        // Saved at once and applied to the music; a value of exactly 0 switches the RagdollMenu
        // expression to WTF, and any other value switches it to the grin.
        PlayerPrefs.SetFloat("musicvolume", newValue);
        PlayerPrefs.Save();
        MusicManager.Instance.OnMusicVolumeChanged(newValue);

        if (newValue == 0)
        {
            FindObjectOfType<RagdollMenu>().SetExpression_WTF();
        } else
        {
            FindObjectOfType<RagdollMenu>().SetExpression_CheeseGrin();
        }
    }

    public void Settings_OnSlider_SoundVolume(float newValue)
    {
        // Only stored; nothing in this class applies the sound volume elsewhere.
        PlayerPrefs.SetFloat("soundvolume", newValue);
        PlayerPrefs.Save();
    }

    public void OnFullGamePurchaseSuccess() 
    {
        // Activated here and hidden again during Start.
        BuySuccessPanel.SetActive(true);
    }
}
