/*
 * Runs a single level. On scene start it derives the level number from the scene name, resets the
 * player, goal, hidden token and resettable objects, and starts world music. After that it adds up
 * play time each frame while the timer is on. Other objects drive it through public calls such as
 * EnableTimer, AwardHiddenToken, UnawardHiddenToken and CompleteLevel, and through the pause, menu
 * and next-level buttons. CompleteLevel compares the run with the saved record and with the goal
 * time from LevelManager, saves new records and badges, plays badge animations as MovementEffects
 * processes and gates the next-level button on the badge count. The static isFirstStart flag
 * survives scene loads and chooses which AndroidModel call RestartGame makes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts;
using MovementEffects;
using UnityEngine;
using UnityEngine.Analytics;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class GameManager : MonoBehaviour {
    public int LevelNumber;
    [SerializeField, Header("UI")] private Text TimeText;
    [SerializeField] private Text PausedTimeText;
    [SerializeField] private GameObject GamePanel;
    [SerializeField] private GameObject PauseMenuPanel;
    [SerializeField] private GameObject LevelCompletePanel;
    [SerializeField] private GameObject LevelCompleteDemoPanel;
    [SerializeField] private Image TokenImage;
    [SerializeField] private float tokenLerpDuration = 1f;
    [Header("Level Complete Screen"), SerializeField] private Text LevelCompleteTimeText;
    [SerializeField] private Text LevelTitleText;
    [SerializeField] private Image Badge_Completion;
    [SerializeField] private Image Badge_TimeAttack;
    [SerializeField] private Image Badge_HiddenToken;
    [SerializeField] private Image BadgeSlot_Completion;
    [SerializeField] private Image BadgeSlot_TimeAttack;
    [SerializeField] private Image BadgeSlot_HiddenToken;
    [SerializeField] private Image BadgeSlot_Completion_Demo;
    [SerializeField] private Image BadgeSlot_TimeAttack_Demo;
    [SerializeField] private Image BadgeSlot_HiddenToken_Demo;
    [SerializeField] private Text Badge_TimeAttackTime;
    [SerializeField] private Text RecordStatusText;
    [SerializeField] private Button NextLevelButton;
    /// <summary>
    /// The time of this curve's last key is the length of each badge animation, and its value at
    /// the elapsed time is the badge's X offset from its default position.
    /// </summary>
    [SerializeField] private AnimationCurve TimeAfterLCVsBadgeAwardDistance_X;
    /// <summary>
    /// Anchored positions captured in Start after any demo reparenting; the three badge animations
    /// offset from these.
    /// </summary>
    private Vector2 Badge_Completion_DefaultPos;
    private Vector2 Badge_TimeAttack_DefaultPos;
    private Vector2 Badge_HiddenToken_DefaultPos;
    [SerializeField] private AudioClip SE_BadgeAwardAnim_End;
    [Header("Pause Screen"), SerializeField] private Image Pause_Badge_Completion;
    [SerializeField] private Image Pause_Badge_TimeAttack;
    [SerializeField] private Image Pause_Badge_HiddenToken;
    [SerializeField] private Image Pause_BadgeSlot_Completion;
    [SerializeField] private Image Pause_BadgeSlot_TimeAttack;
    [SerializeField] private Image Pause_BadgeSlot_HiddenToken;
    [SerializeField] private Text Pause_Badge_TimeAttackTime;
    [SerializeField] private Text Pause_RecordTimeText;
    [SerializeField] private Text Pause_LevelTitleText;
    
    [Header("Fade effect"), SerializeField] private Image FadePanel;
    [SerializeField] private float FadeInTime;
    [SerializeField] private float FadeOutTime;
    private float transitionTimer;

    [SerializeField] private float TokenLostVolume = 1f;
    /// <summary>
    /// Shared by MoveTokenToScreen and FadeAwayToken; each resets it to zero when it starts and
    /// then advances it by Time.deltaTime.
    /// </summary>
    [Header("Token")] private float tokenLerpElapsed;
    [SerializeField] private Vector2 tokenLerpDestination;
    [SerializeField] private AnimationCurve TokenImageScaleVsLerp_T;
    [SerializeField] private AudioClip SE_TokenLost;

    [SerializeField, Header("Game Stats")]
    private float PlayTime_ms;
    public bool HiddenTokenFound;
    [Header("Player")] private Player player;

    [SerializeField, Header("Debug")] private bool EnableParticles;
    [SerializeField] private GameObject PlayerParticles;
    private bool timerStarted;
    public bool LevelComplete;

    private AudioSource audioSource;

    private int worldNumber;

    private static GameManager _instance;

    /// <summary>
    /// Lazily finds the scene's GameManager and caches it. Unity's null check also treats a
    /// destroyed instance as null, so after a scene load the next access finds the new one. If none
    /// exists it returns null and searches again on the next access.
    /// </summary>
    public static GameManager Instance {
        get {
            if (_instance == null) {
                _instance = (GameManager) FindObjectOfType(typeof(GameManager));
            }

            return _instance;
        }
    }

    /// <summary>
    /// Static, so it outlives scene loads. While true, the next RestartGame calls AdShowVideoAd
    /// instead of AdShowFailed and then clears it; the menu loads and CompleteLevel set it back to
    /// true.
    /// </summary>
    private static bool isFirstStart = true;

    void Start() {
        try {
            // Scene names are expected as six characters followed by the number, matching the
            // Level_ names that LoadNextLevel builds: Level_7 loses its first six characters and
            // parses to 7. A shorter name or a non-number throws and falls into the catch, which
            // uses level 0 and world 0.
            LevelNumber = Int32.Parse(SceneManager.GetActiveScene().name.Remove(0, 6));
            worldNumber = LevelManager.GetLevelWorld(LevelNumber);
        }
        catch {
            LevelNumber = 0;
            worldNumber = 0;
        }

        // For level 10, when MusicManager.Instance.fullGameUnlocked is not 1.3f, the three
        // complete-screen badges move onto the demo panel's slots and those slot images are
        // hidden; CompleteLevel tests the same condition to pick the demo panel.
        if (LevelNumber == 10 && MusicManager.Instance.fullGameUnlocked != 1.3f) {
            Badge_Completion.transform.parent = BadgeSlot_Completion_Demo.transform.parent;
            Badge_TimeAttack.transform.parent = BadgeSlot_TimeAttack_Demo.transform.parent;
            Badge_HiddenToken.transform.parent = BadgeSlot_HiddenToken_Demo.transform.parent;
            Badge_Completion.rectTransform.anchoredPosition = BadgeSlot_Completion_Demo.rectTransform.anchoredPosition;
            Badge_TimeAttack.rectTransform.anchoredPosition = BadgeSlot_TimeAttack_Demo.rectTransform.anchoredPosition;
            Badge_HiddenToken.rectTransform.anchoredPosition = BadgeSlot_HiddenToken_Demo.rectTransform.anchoredPosition;
            BadgeSlot_Completion_Demo.gameObject.SetActive(false);
            BadgeSlot_TimeAttack_Demo.gameObject.SetActive(false);
            BadgeSlot_HiddenToken_Demo.gameObject.SetActive(false);
        }

        // Captured after the reparenting above so the award animations start from wherever the
        // badges now sit.
        Badge_Completion_DefaultPos = Badge_Completion.rectTransform.anchoredPosition;
        Badge_TimeAttack_DefaultPos = Badge_TimeAttack.rectTransform.anchoredPosition;
        Badge_HiddenToken_DefaultPos = Badge_HiddenToken.rectTransform.anchoredPosition;

        audioSource = GetComponent<AudioSource>();

        foreach (EditModeSnap obj in FindObjectsOfType<EditModeSnap>()) {
            obj.enabled = false;
        }

        Debug.LogError("GameManager开始："+isFirstStart.ToString());

        // Must run before the camera snap below, since it sets the player field and moves the
        // player to the spawn point. It also runs before the tagged objects get
        // ResettableTransform, so this first reset only reaches ResettableTransform components
        // already in the scene.
        RestartGame();

        foreach (GameObject sceneObj in GameObject.FindGameObjectsWithTag("LevelResettable")) {
            sceneObj.AddComponent<ResettableTransform>();
        }

        // Keeps the camera's own Z and centres it on the freshly placed player, so the first frame
        // does not pan in from elsewhere.
        Camera.main.transform.position = new Vector3(player.transform.position.x, player.transform.position.y,
            Camera.main.transform.position.z);

        ScreenFader.Instance.FadeIn(FadeInTime);

        PlayerPrefs.SetInt("lastlevel", LevelNumber);

        // Every AudioSource in the scene takes the saved soundvolume; PlayerPrefs.GetFloat returns
        // 0 when the key was never saved.
        foreach (AudioSource source in FindObjectsOfType<AudioSource>()) {
            source.volume = PlayerPrefs.GetFloat("soundvolume");
        }
        MusicManager.Instance.StartMusic_World(worldNumber);
    }

    void Update() {
        // Time.deltaTime is scaled, so nothing is added while paused at timeScale 0; at 60 frames
        // per second each frame adds about 16.7 ms.
        if (timerStarted && !LevelComplete) {
            PlayTime_ms += Time.deltaTime * 1000f;
        }

        // Runs every frame, even before the timer starts, so the label shows zero right after a
        // restart.
        TimeText.text = TimeConverter.ConvertMillisecondsToStopwatchString((int) PlayTime_ms);
    }

    // Resets the level to its initial state
    public void RestartGame() {
        // Refreshes the pause-screen badge icons from saved data for this level.
        LoadBadges();

        // Looked up again on every restart and cached for the camera snap in Start,
        // MoveTokenToScreen and the camera target below.
        player = FindObjectOfType<Player>();
        // Restores normal time in case the restart follows PauseGame, which sets it to 0.
        Time.timeScale = 1f;
        timerStarted = false;
        LevelComplete = false;
        PlayTime_ms = 0f;
        HiddenTokenFound = false;
        PlayerSpawn playerSpawn = FindObjectOfType<PlayerSpawn>();
        player.transform.position = playerSpawn.transform.position + playerSpawn.SpawnOffset;
        player.transform.eulerAngles = Vector3.zero;
        player.OnRestart();
        FindObjectOfType<LevelGoal>().Reset();
        FindObjectOfType<HiddenToken>().Reset();
        TokenImage.gameObject.SetActive(false);
        tokenLerpElapsed = 0f;

        // Guards the Levels lookups below. With 41 entries (levels 0 to 40), level 40 is the last
        // and hides the next-level button, while a level number of 41 or more only sets the pause
        // title to Level X.
        if (LevelNumber < LevelManager.Levels.Count()) {
            if (LevelManager.Levels.Count() - 1 == LevelNumber) {
                NextLevelButton.gameObject.SetActive(false);
            }

            LevelTitleText.text = "Level " + LevelNumber;
            Pause_LevelTitleText.text = "Level " + LevelNumber;
            Pause_Badge_TimeAttackTime.text =
                TimeConverter.ConvertMillisecondsToStopwatchString(LevelManager.Levels[LevelNumber].Goal_Time_ms);

            // Without a completion badge no record time is shown, so a placeholder is used.
            if (SaveLoad.PlayerHasCompletionBadgeOnLevel(LevelNumber)) {
                Pause_RecordTimeText.text =
                    TimeConverter.ConvertMillisecondsToStopwatchString(
                        SaveLoad.LoadLevelTimeRecord_ms(LevelNumber));
            }
            else {
                Pause_RecordTimeText.text = "--:--:--";
            }
        }
        else {
            Pause_LevelTitleText.text = "Level X";
        }

        foreach (ResettableTransform resettableObj in FindObjectsOfType<ResettableTransform>().ToList()) {
            resettableObj.ResetTransform();
        }

        // Objects tagged LevelResettable and objects carrying a LevelResettable component are both
        // switched off and on, which re-runs their OnDisable and OnEnable; an object matching both
        // is toggled twice.
        List<GameObject> ResettableObjects = GameObject.FindGameObjectsWithTag("LevelResettable").ToList();
        ResettableObjects.AddRange(FindObjectsOfType<LevelResettable>().Select(lr => lr.gameObject)
            .ToList());
        foreach (GameObject resettableObj in ResettableObjects) {
            resettableObj.SetActive(false);
            resettableObj.SetActive(true);
        }

        PlayerCamera.Instance.target = player.CameraTarget;

        GamePanel.SetActive(true);
        PauseMenuPanel.SetActive(false);
        LevelCompletePanel.SetActive(false);
        LevelCompleteDemoPanel.SetActive(false);
        // The first restart since the flag was last set calls AdShowVideoAd; later in-level
        // restarts call AdShowFailed.
        if (isFirstStart)
        {
            AndroidModel.AdShowVideoAd();
            isFirstStart = false;
        }
        else
        {
            AndroidModel.AdShowFailed();
        }
    }

    public void DoGameOver() {

        // Clearing the target stops the camera from following the player.
        PlayerCamera.Instance.target = null;


        GamePanel.SetActive(false);
        PauseMenuPanel.SetActive(false);
        LevelCompletePanel.SetActive(false);
        Debug.LogError("游戏结束");
    }

    public void EnableTimer() {
        // Starts accumulation in Update; RestartGame turns it off again.
        timerStarted = true;
    }

    public void DisableTimer() {
        timerStarted = false;
    }

    public void LoadMenuScene() {
        // Tells MusicManager to open the menu on level select, fades out this world's music and
        // the screen, and sets isFirstStart so the next level start calls AdShowVideoAd.
        MusicManager.Instance.NextMenuLoadState = LoadMenuIntoPanel.LevelSelect;
        MusicManager.Instance.FadeOutMusic_World(worldNumber);
        ScreenFader.Instance.FadeOutToScene(0f, FadeOutTime, "Menu");
        isFirstStart = true;
        AndroidModel.AdShowFailed();
    }

    public void LoadMenuScene_BuyScreen() {
        // Same as LoadMenuScene but opens the purchase screen and makes no AndroidModel call.
        MusicManager.Instance.FadeOutMusic_World(worldNumber);
        MusicManager.Instance.NextMenuLoadState = LoadMenuIntoPanel.PurchaseScreen;
        ScreenFader.Instance.FadeOutToScene(0f, FadeOutTime, "Menu");
        isFirstStart = true;
    }

    public void PauseGame() {
        // A timeScale of 0 freezes the Update timer and any scaled-time motion; the current time
        // label is copied to the pause panel.
        Time.timeScale = 0f;
        PausedTimeText.text = TimeText.text;

        GamePanel.SetActive(false);
        PauseMenuPanel.SetActive(true);
        LevelCompletePanel.SetActive(false);
        AndroidModel.AdShowFailed();
    }

    public void ResumeGame() {
        Time.timeScale = 1f;
        GamePanel.SetActive(true);
        PauseMenuPanel.SetActive(false);
        LevelCompletePanel.SetActive(false);
    }

    void LoadBadges() {
        // Each pause-screen slot image is the inverse of its badge, so exactly one of each pair
        // shows.
        Pause_Badge_Completion.enabled = SaveLoad.PlayerHasCompletionBadgeOnLevel(LevelNumber);
        Pause_Badge_TimeAttack.enabled = SaveLoad.PlayerHasTimeAttackBadgeOnLevel(LevelNumber);
        Pause_Badge_HiddenToken.enabled = SaveLoad.PlayerHasHiddenTokenBadgeOnLevel(LevelNumber);
        Pause_BadgeSlot_Completion.enabled = !Pause_Badge_Completion.enabled;
        Pause_BadgeSlot_TimeAttack.enabled = !Pause_Badge_TimeAttack.enabled;
        Pause_BadgeSlot_HiddenToken.enabled = !Pause_Badge_HiddenToken.enabled;
    }

    public void CompleteLevel() {
        GamePanel.SetActive(false);
        PauseMenuPanel.SetActive(false);
        // Badges are set in three steps: completion from the record check, then time attack, then
        // hidden token. A badge already saved shows without animation, while one earned now
        // animates, is saved and sends a BadgeAchieve analytics event.
        Badge_Completion.enabled = true;
        Badge_TimeAttack.enabled = false;
        Badge_HiddenToken.enabled = false;

        if (LevelNumber == 10 && MusicManager.Instance.fullGameUnlocked != 1.3f) {
            LevelCompleteDemoPanel.SetActive(true);
        }
        else {
            LevelCompletePanel.SetActive(true);
        }

        // Disabled first and only re-enabled by the badge-count check at the end.
        NextLevelButton.interactable = false;
        LevelCompleteTimeText.text = TimeConverter.ConvertMillisecondsToStopwatchString((int) PlayTime_ms);
        Badge_TimeAttackTime.text =
            TimeConverter.ConvertMillisecondsToStopwatchString(LevelManager.Levels[LevelNumber].Goal_Time_ms);
        TokenImage.gameObject.SetActive(false);

        // A negative stored record is treated as no earlier completion.
        int recordTime = SaveLoad.LoadLevelTimeRecord_ms(LevelNumber);

        // Example: a record of 12000 and a play time of 10500.4 give a new record shown as minus
        // 1500 ms and saved as 10500. A play time of 13000 gives plus 1000 in red and nothing is
        // saved. Equal times leave the status text as it was.
        if (recordTime < 0 || recordTime > PlayTime_ms) {
            // New Record
            if (recordTime < 0) {
                // The completion badge only animates on the first completion, when no record
                // existed; the badge itself was already enabled above for every completion.
                Timing.StartProcess(DoBadgeAwardAnim_Completion());
                RecordStatusText.text = "新纪录!";
                RecordStatusText.color = Color.green;

                Dictionary<string, object> dicA = new Dictionary<string, object>();
                dicA.Add("BadgeCompletion", LevelNumber);
                Analytics.CustomEvent("BadgeAchieve", dicA);
            }
            else {
                RecordStatusText.text = "新纪录!" + '\n' + "-" +
                                        TimeConverter.ConvertMillisecondsToStopwatchString(
                                            (int) Mathf.Abs(recordTime - PlayTime_ms));
                RecordStatusText.color = Color.green;
            }

            SaveLoad.SaveLevelTimeRecord_ms(LevelNumber, (int) PlayTime_ms);
        }
        else if (recordTime < PlayTime_ms) {
            RecordStatusText.text = "+" + TimeConverter.ConvertMillisecondsToStopwatchString(
                (int) Mathf.Abs(recordTime - PlayTime_ms));
            RecordStatusText.color = Color.red;
        }
        else {
            // You got the record time
        }


        // The goal comparison below is strict: with a goal of 3000 ms, 2999.9 earns the badge and
        // 3000 does not.
        if (SaveLoad.PlayerHasTimeAttackBadgeOnLevel(LevelNumber)) {
            // Set the time attack badge. No animation
            Badge_TimeAttack.enabled = true;
        }
        else if (PlayTime_ms < LevelManager.Levels[LevelNumber].Goal_Time_ms) {
            // Set the time attack badge. With animation!!
            Badge_TimeAttack.enabled = true;
            Timing.StartProcess(DoBadgeAwardAnim_TimeAttack());
            SaveLoad.SaveLevelTimeAttackBadge(LevelNumber);

            Dictionary<string, object> dicB = new Dictionary<string, object>();
            dicB.Add("BadgeTimeAttack", LevelNumber);
            Analytics.CustomEvent("BadgeAchieve", dicB);
        }
        else {
            // Don't set the time attack badge
            Badge_TimeAttack.enabled = false;
        }


        if (SaveLoad.PlayerHasHiddenTokenBadgeOnLevel(LevelNumber)) {
            // Set the hidden token badge. No animation
            Badge_HiddenToken.enabled = true;
        }
        else if (HiddenTokenFound) {
            // Set the hidden token badge. With animation!!
            Badge_HiddenToken.enabled = true;
            Timing.StartProcess(DoBadgeAwardAnim_HiddenToken());
            SaveLoad.SaveLevelHiddenTokenBadge(LevelNumber);

            Dictionary<string, object> dicC = new Dictionary<string, object>();
            dicC.Add("BadgeHiddenToken", LevelNumber);
            Analytics.CustomEvent("BadgeAchieve", dicC);
        }
        else {
            // Don't set the hidden token badge
            Badge_HiddenToken.enabled = false;
        }

        // If the player has enough badges, they can progress deeper
        if (LevelNumber + 1 < LevelManager.Levels.Length &&
            SaveLoad.GetBadgeCount() >= LevelManager.Levels[LevelNumber + 1].BadgeRequirement) {
            // This check runs after the time-attack and hidden-token saves above; level 40 has no
            // next entry, so its button stays disabled.
            NextLevelButton.interactable = true;
        }
        // Setting isFirstStart means the next RestartGame, whether a retry or the next level's
        // Start, calls AdShowVideoAd.
        AndroidModel.AdShowFailed();
        isFirstStart = true;
    }

    public void AwardHiddenToken() {
        // Set by HiddenToken once its pickup animation ends; CompleteLevel reads this flag for the
        // hidden-token badge.
        HiddenTokenFound = true;

        Timing.StartProcess(MoveTokenToScreen());
    }

    public void UnawardHiddenToken() {
        // Clearing the flag means a later CompleteLevel awards no hidden-token badge; the loss
        // sound plays and the on-screen token fades.
        HiddenTokenFound = false;
        audioSource.PlayOneShot(SE_TokenLost, TokenLostVolume);

        Timing.StartProcess(FadeAwayToken());
    }

    /// <summary>
    /// Lerps only the alpha to zero over tokenLerpDuration, starting from the image's current
    /// color, and hides the image once the ratio reaches 1. With a duration of 1 s, after half a
    /// second the alpha is half its starting value.
    /// </summary>
    IEnumerator<float> FadeAwayToken() {
        tokenLerpElapsed = 0f;
        Color startColor = TokenImage.color;
        Color endColor = new Color(startColor.r, startColor.g, startColor.b, 0f);

        do {
            tokenLerpElapsed += Time.deltaTime;
            TokenImage.color = Color.Lerp(startColor, endColor, tokenLerpElapsed / tokenLerpDuration);

            if (tokenLerpElapsed / tokenLerpDuration >= 1f) {
                TokenImage.gameObject.SetActive(false);
            }

            yield return 0;
        } while (tokenLerpElapsed < tokenLerpDuration);
    }

    /// <summary>
    /// Flies the token image from the pickup's on-screen spot to tokenLerpDestination over
    /// tokenLerpDuration, sizing it from TokenImageScaleVsLerp_T at each ratio.
    /// </summary>
    IEnumerator<float> MoveTokenToScreen() {
        tokenLerpElapsed = 0f;

        TokenImage.color = Color.white;

        Vector3 TokenObj_WorldPos = FindObjectOfType<HiddenToken>().transform.position;
        RectTransform UI_Transform = TokenImage.GetComponentInParent<RectTransform>();
        Vector2 ViewportPosition = Camera.main.WorldToViewportPoint(TokenObj_WorldPos);
        // Viewport coordinates run from 0 to 1, so this maps them into the range minus size to 0:
        // viewport (0.5, 0.5) with a sizeDelta of (800, 600) gives (-400, -300).
        Vector2 TokenObj_ScreenPosition =
            new Vector2(
                ViewportPosition.x * UI_Transform.sizeDelta.x - UI_Transform.sizeDelta.x,
                ViewportPosition.y * UI_Transform.sizeDelta.y - UI_Transform.sizeDelta.y);

        TokenImage.gameObject.SetActive(true);

        do {
            tokenLerpElapsed += Time.deltaTime;
            TokenImage.rectTransform.anchoredPosition = Vector2.Lerp(TokenObj_ScreenPosition, tokenLerpDestination,
                tokenLerpElapsed / tokenLerpDuration);
            TokenImage.rectTransform.sizeDelta =
                Vector2.one * TokenImageScaleVsLerp_T.Evaluate(tokenLerpElapsed / tokenLerpDuration);

            // If the player dies mid-flight the image stays where it stopped; RestartGame hides
            // it.
            if (!player.Alive) {
                break;
            }

            yield return 0;
        } while (tokenLerpElapsed < tokenLerpDuration);
    }

    /// <summary>
    /// Slides the completion badge by the curve's X offset until the elapsed time reaches the last
    /// key's time, then plays the award sound.
    /// </summary>
    IEnumerator<float> DoBadgeAwardAnim_Completion() {
        float elapsed = 0f;
        float duration = TimeAfterLCVsBadgeAwardDistance_X.keys[TimeAfterLCVsBadgeAwardDistance_X.length - 1].time;

        do {
            elapsed += Time.deltaTime;
            Badge_Completion.rectTransform.anchoredPosition = Badge_Completion_DefaultPos +
                                                              new Vector2(
                                                                  TimeAfterLCVsBadgeAwardDistance_X.Evaluate(
                                                                      elapsed),
                                                                  0f);
            yield return 0f;
        } while (elapsed / duration < 1f);

        audioSource.PlayOneShot(SE_BadgeAwardAnim_End);
    }

    /// <summary>
    /// Same loop as the completion animation, but moves the time-attack badge from its own default
    /// position.
    /// </summary>
    IEnumerator<float> DoBadgeAwardAnim_TimeAttack() {
        float elapsed = 0f;
        float duration = TimeAfterLCVsBadgeAwardDistance_X.keys[TimeAfterLCVsBadgeAwardDistance_X.length - 1].time;

        do {
            elapsed += Time.deltaTime;
            Badge_TimeAttack.rectTransform.anchoredPosition = Badge_TimeAttack_DefaultPos +
                                                              new Vector2(
                                                                  TimeAfterLCVsBadgeAwardDistance_X.Evaluate(
                                                                      elapsed),
                                                                  0f);
            yield return 0f;
        } while (elapsed / duration < 1f);

        audioSource.PlayOneShot(SE_BadgeAwardAnim_End);
    }

    /// <summary>
    /// Same loop again, applied to the hidden-token badge.
    /// </summary>
    IEnumerator<float> DoBadgeAwardAnim_HiddenToken() {
        float elapsed = 0f;
        float duration = TimeAfterLCVsBadgeAwardDistance_X.keys[TimeAfterLCVsBadgeAwardDistance_X.length - 1].time;

        do {
            elapsed += Time.deltaTime;
            Badge_HiddenToken.rectTransform.anchoredPosition = Badge_HiddenToken_DefaultPos +
                                                               new Vector2(
                                                                   TimeAfterLCVsBadgeAwardDistance_X.Evaluate(
                                                                       elapsed),
                                                                   0f);
            yield return 0f;
        } while (elapsed / duration < 1f);

        audioSource.PlayOneShot(SE_BadgeAwardAnim_End);
    }

    public void LoadNextLevel() {
        // Levels has 41 entries, so every level from 0 to 40 passes this check.
        if (LevelManager.Levels.Count() > LevelNumber) {
            // Music fades only when the next level is in another world; for example, level 10
            // (world 1) to level 11 (world 2) fades, and the next scene loaded is Level_11.
            if (LevelManager.GetLevelWorld(LevelNumber + 1) != worldNumber) {
                MusicManager.Instance.FadeOutMusic_World(worldNumber);
            }
            ScreenFader.Instance.FadeOutToScene(0f, FadeOutTime, ("Level_" + (LevelNumber + 1)));
        }
    }
}
