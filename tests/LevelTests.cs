/*
 * Drives whole levels through Host and checks how the game reacts. It covers scene set-up, rolling
 * and jumping, the timer, pause, restart, deaths, the hidden token and the goal, and what follows
 * from the goal: records, badges and scene changes. Each test loads a level scene with StartLevel
 * and runs frames with keys held. In places it sends trigger or collision messages straight to
 * objects rather than letting physics raise them. State is read back from the active scene, from
 * saves through SaveLoad and PlayerPrefs, and from private fields by reflection, so the frame
 * counts and field names here are tied to the game's timings and member names.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts;
using FMODUnity;
using UnityEngine;
using UnityEngine.Analytics;
using UnityEngine.UI;
using Xunit;

public class LevelTests : GameTest
{
    static GameManager Game { get { return GameManager.Instance; } }

    /// <summary>
    /// Looked up anew on every access, so after a restart, a scene load or a kill it returns
    /// whichever Player is in the scene at that moment.
    /// </summary>
    static Player Body { get { return Object.FindObjectOfType<Player>(); } }

    static Collider BodyCollider { get { return Body.GetComponent<Collider>(); } }

    /// <summary>
    /// Reads the music manager's private list by reflection. Index 0 is the emitter heard in the
    /// menu, 1 the one heard on level 4 and 2 the one heard on levels 11 and 12.
    /// </summary>
    static List<StudioEventEmitter> MusicEmitters { get { return Get<List<StudioEventEmitter>>(MusicManager.Instance, "MusicEmitters"); } }

    static void StartLevel(string scene)
    {
        Load(scene);
        // Every level test reads the scene only after these two frames, so start-up asserts assume
        // that much has run.
        Frames(2);
    }

    /// <summary>
    /// Delivers OnTriggerEnter directly, so contact happens at once without the bodies having to
    /// overlap; the collider passed is what the target sees as the other party.
    /// </summary>
    static void Touch(Component target, Collider collider) { target.gameObject.SendMessage("OnTriggerEnter", collider); }

    /// <summary>Rolls right for the given frames, then enters the goal and waits for the complete panel.</summary>
    static void FinishLevel(int rollFrames, bool withToken = false)
    {
        // The roll length sets the finish time: in the tests below, 30 frames earns level 2's
        // time-attack badge and 250 frames misses it.
        Frames(rollFrames, KeyCode.D);
        if (withToken)
        {
            Touch(Object.FindObjectOfType<HiddenToken>(), BodyCollider);
            // Waits the 95 frames the token needs after pickup before the game counts it, so the
            // goal sees it already awarded.
            Frames(95);
        }
        Touch(Object.FindObjectOfType<LevelGoal>(), BodyCollider);
        // 110 frames covers the pull into the goal; the complete panel is still hidden at 100
        // frames and shown by 110.
        Frames(110);
    }

    static string Stopwatch(int ms) { return TimeConverter.ConvertMillisecondsToStopwatchString(ms); }

    /// <summary>
    /// The game's private float play time, truncated toward zero to whole milliseconds; for example
    /// 1016.7 becomes 1016.
    /// </summary>
    static int PlayTime { get { return (int)Get<float>(Game, "PlayTime_ms"); } }

    [Fact]
    public void LevelStartSetsUpTheLevelFromItsSceneName()
    {
        // Set before the load so start-up finds it; afterwards every AudioSource in the level is
        // expected to carry 0.4.
        PlayerPrefs.SetFloat("soundvolume", 0.4f);
        StartLevel("Level_12");

        Assert.Equal(12, Game.LevelNumber);
        Assert.Equal("Level 12", Text("LevelTitleText"));
        Assert.Equal("Level 12", Text("Pause_LevelTitleText"));
        Assert.Equal("00:25:00", Text("Pause_Badge_TimeAttackTime"));
        Assert.Equal("--:--:--", Text("Pause_RecordTimeText"));
        // The player starts at (0, 0.5, 0), and the camera starts at the same height.
        Assert.Equal(new[] { 0f, 0.5f, 0f }, new[] { Body.transform.position.x, Body.transform.position.y, Body.transform.position.z });
        Assert.Equal(0.5f, Camera.main.transform.position.y);
        Assert.False(Get<Image>(ScreenFader.Instance, "FadeImage").enabled);
        Assert.Equal(12, PlayerPrefs.GetInt("lastlevel"));
        Assert.All(Object.FindObjectsOfType<AudioSource>(), source => Assert.Equal(0.4f, source.volume));
        // Level 12 plays the third music emitter, the same one heard after moving on to level 11
        // further down.
        Assert.True(MusicEmitters[2].IsPlaying);
        // Starting the level leaves exactly one request to the Android side, an ad show.
        Assert.Equal(new[] { "AdShowVideoAd" }, AndroidModel.Requests);

        // Restarting with R after that makes an AdShowFailed report the latest request.
        Frames(1, KeyCode.R);
        Assert.Equal("AdShowFailed", AndroidModel.Requests.Last());
    }

    [Fact]
    public void ASceneNotNamedLevelNCountsAsLevelZero()
    {
        // Registers an extra scene built the same way as the numbered levels, so only its name
        // differs. A name without the Level_N pattern gives 0 for the level number, the title and
        // the saved last level.
        Host.RegisterScene("Bonus", Scenes.BuildLevel);
        StartLevel("Bonus");

        Assert.Equal(0, Game.LevelNumber);
        Assert.Equal("Level 0", Text("LevelTitleText"));
        Assert.Equal(0, PlayerPrefs.GetInt("lastlevel"));
    }

    [Fact]
    public void KeysRollAndJumpAndTheFirstInputStartsTheTimer()
    {
        StartLevel("Level_1");
        Rigidbody body = Body.GetComponent<Rigidbody>();
        // The body stays kinematic, and the timer stays at zero, through ten idle frames; the
        // first key press makes the body dynamic and starts timing.
        Assert.True(body.isKinematic);
        Frames(10);
        Assert.Equal("00:00:00", Text("TimeText"));

        Frames(1, KeyCode.D);
        Assert.False(body.isKinematic);
        // One frame of D gives a z angular velocity of -10000/60, about -166.67, with angular drag
        // 1.
        Assert.Equal(-10000f / 60, body.angularVelocity.z, 1);
        Assert.Equal(1f, body.angularDrag);
        Frames(59, KeyCode.D);
        // After 60 frames of input the time text matches the formatted PlayTime and begins with
        // 00:01, one second.
        Assert.Equal(Stopwatch(PlayTime), Text("TimeText"));
        Assert.Equal("00:01", Text("TimeText").Substring(0, 5));

        body.angularVelocity = Vector3.zero;
        // This jump fails because no ground contact has been reported yet: it plays SE_JumpFail
        // and leaves JumpCount at 0.
        Frames(1, KeyCode.UpArrow, KeyCode.A);
        // With Up and A held, the z spin becomes +5000/60, about 83.33, and angular drag rises to
        // 100.
        Assert.Equal(5000f / 60, body.angularVelocity.z, 1);
        Assert.Equal(100f, body.angularDrag);
        Assert.Equal(Get<AudioClip>(Body, "SE_JumpFail"), Body.GetComponent<AudioSource>().oneShots.Last());
        Assert.Equal(0, Body.JumpCount);

        // A frame with no keys after the failed jump leaves the Crouched flag set.
        Frames(1);
        Assert.True(Get<bool>(Body, "Crouched"));
        Frames(15);
        // Ground contact is reported only after 15 further frames. The jump that follows sets
        // vertical velocity to 20, counts one jump, and plays SE_Jump together with the first
        // success voice.
        Touch(Object.FindObjectOfType<CollisionChecker>(), Named("Floor").GetComponent<Collider>());
        Frames(1, KeyCode.UpArrow);
        Assert.Equal(20f, body.velocity.y);
        Assert.Equal(1, Body.JumpCount);
        Assert.Equal(Get<AudioClip>(Body, "SE_Jump"), Body.GetComponent<AudioSource>().oneShots.Last());
        Assert.Equal(Get<List<AudioClip>>(Body, "V_JumpSuccess")[0], Get<AudioSource>(Body, "VoiceAudioSource").clip);

        Frames(1);
        // Pressing Up again a frame later, with no new ground contact, does not count another
        // jump.
        Frames(1, KeyCode.UpArrow);
        Assert.Equal(1, Body.JumpCount);
    }

    [Fact]
    public void WaterCountsAsGroundAndAWallJumpableGivesTheAssist()
    {
        StartLevel("Level_1");
        Rigidbody body = Body.GetComponent<Rigidbody>();
        // Feet in water let the jump succeed without any floor contact being reported.
        Body.SetWaterState_Feet(true);
        Frames(1, KeyCode.UpArrow);
        Assert.Equal(20f, body.velocity.y);
        Assert.Equal(1, Body.JumpCount);

        Body.SetWaterState_Feet(false);
        Frames(15);
        // With a WallJumpable on the touched collider and the body falling at -5, the jump lifts
        // it to 24 instead of the plain 20, and the x velocity of 1 is kept.
        Named("Floor").AddComponent<WallJumpable>();
        Touch(Object.FindObjectOfType<CollisionChecker>(), Named("Floor").GetComponent<Collider>());
        body.velocity = new Vector3(1, -5, 0);
        Frames(1, KeyCode.UpArrow);
        Assert.Equal(24f, body.velocity.y);
        Assert.Equal(1f, body.velocity.x);
    }

    [Fact]
    public void PauseStopsTimeUntilResumed()
    {
        StartLevel("Level_1");
        Frames(30, KeyCode.D);
        // Escape sets the time scale to 0 and swaps the game panel for the pause panel. The paused
        // time text matches the running one, and neither changes during 30 more frames of input.
        Frames(1, KeyCode.Escape);
        Assert.Equal(0f, Time.timeScale);
        Assert.True(Active(Game, "PauseMenuPanel"));
        Assert.False(Active(Game, "GamePanel"));
        string paused = Text("TimeText");
        Assert.Equal(paused, Text("PausedTimeText"));
        Frames(30, KeyCode.D);
        Assert.Equal(paused, Text("TimeText"));

        // ResumeGame restores time scale 1 and the game panel, and the timer moves on again.
        Game.ResumeGame();
        Frames(30, KeyCode.D);
        Assert.Equal(1f, Time.timeScale);
        Assert.True(Active(Game, "GamePanel"));
        Assert.False(Active(Game, "PauseMenuPanel"));
        Assert.NotEqual(paused, Text("TimeText"));
    }

    [Fact]
    public void RestartPutsTheLevelBackAsItStarted()
    {
        StartLevel("Level_1");
        GameObject crate = Named("Crate");
        Frames(30, KeyCode.D);
        // The player, the crate, the token and the goal are all disturbed, including a goal touch
        // that starts the end transition, before R is pressed five frames later.
        Body.transform.position = new Vector3(4, 2, 0);
        crate.transform.position = new Vector3(5, 5, 0);
        crate.GetComponent<Rigidbody>().velocity = new Vector3(1, 1, 0);
        Touch(Object.FindObjectOfType<HiddenToken>(), BodyCollider);
        Touch(Object.FindObjectOfType<LevelGoal>(), BodyCollider);
        Frames(5);

        // R puts back the timer, the player at (0, 0.5), input, the crate at rest at x 3, the
        // token and the goal's transition flag.
        Frames(1, KeyCode.R);
        Assert.Equal("00:00:00", Text("TimeText"));
        Assert.Equal(0.5f, Body.transform.position.y);
        Assert.Equal(0f, Body.transform.position.x);
        Assert.True(Body.InputEnabled);
        Assert.Equal(3f, crate.transform.position.x);
        Assert.Equal(0f, crate.GetComponent<Rigidbody>().velocity.magnitude);
        Assert.False(Object.FindObjectOfType<HiddenToken>().Found);
        Assert.False(Get<bool>(Object.FindObjectOfType<LevelGoal>(), "endTransitionStarted"));
    }

    [Fact]
    public void KillSwapsToTheRagdollReportsTheDeathAndRestarts()
    {
        StartLevel("Level_3");
        // A centre body apart from the root body, as the game's player has.
        Body.CenterRigidBody = new GameObject("Center").AddComponent<Rigidbody>();
        // Ten frames of D start the timer before the kill.
        Frames(10, KeyCode.D);
        Body.Chest.transform.position = new Vector3(1, 2, 0);
        // The second Kill, made while already dead, adds no second PlayerDeath event, as the
        // Single lookup below requires.
        Body.Kill(2f, VoiceType.ScreamLong, DeathType.Drowning);
        Body.Kill(4f, VoiceType.ScreamShort, DeathType.Drowning);

        Assert.False(Body.Alive);
        // The ragdoll's chest takes the position the player's chest had, (1, 2), and the two
        // objects swap between the Default and HideFromPhysicsAndRender layers.
        Assert.Equal(1f, Body.Ragdoll.Chest.transform.position.x);
        Assert.Equal(2f, Body.Ragdoll.Chest.transform.position.y);
        Assert.Equal(LayerMask.NameToLayer("Default"), Body.Ragdoll.gameObject.layer);
        Assert.Equal(LayerMask.NameToLayer("HideFromPhysicsAndRender"), Body.gameObject.layer);
        string time = Text("TimeText");
        // The timer stays frozen while the player is dead.
        Frames(10);
        Assert.Equal(time, Text("TimeText"));
        // The death event carries the level number, the death type by name and the player's x
        // position.
        IDictionary<string, object> death = Analytics.Events.Single(e => e.Key == "PlayerDeath").Value;
        Assert.Equal(3, death["Level"]);
        Assert.Equal("Drowning", death["DeathType"]);
        Assert.Equal(Body.transform.position.x, death["PosX"]);

        // 125 frames after the kill the player is alive again, the timer is reset and the Default
        // layer is back. D now spins the separate centre body with negative z angular velocity.
        Frames(115);
        Assert.True(Body.Alive);
        Assert.Equal("00:00:00", Text("TimeText"));
        Assert.Equal(LayerMask.NameToLayer("Default"), Body.gameObject.layer);
        Body.CenterRigidBody.angularVelocity = Vector3.zero;
        Frames(1, KeyCode.D);
        Assert.True(Body.CenterRigidBody.angularVelocity.z < 0);
    }

    [Fact]
    public void HeadUnderWaterDrownsAfterTheBubbleCurveAndRestartsAfterFourSeconds()
    {
        StartLevel("Level_1");
        Body.SetWaterState_Head(true);
        // Under water the player survives 55 frames with no bubble spawned. By frame 65 the player
        // is dead, a bubble clone exists and a single drowning event has been reported.
        Frames(55);
        Assert.True(Body.Alive);
        Assert.DoesNotContain(Object.FindObjectsOfType<Transform>(), t => t.name == "BubblePrefab(Clone)");
        Frames(10);
        Assert.False(Body.Alive);
        Assert.Equal("Drowning", Analytics.Events.Single().Value["DeathType"]);
        Assert.Contains(Object.FindObjectsOfType<Transform>(), t => t.name == "BubblePrefab(Clone)");

        Body.SetWaterState_Head(false);
        // Lifting the head out after death does not revive the player, who is still dead 200
        // frames on and alive within 50 more.
        Frames(200);
        Assert.False(Body.Alive);
        Frames(50);
        Assert.True(Body.Alive);
    }

    [Fact]
    public void BleedingAndScreamsAreRateLimitedAndBloodNeedsTheSetting()
    {
        StartLevel("Level_1");
        EllipsoidParticleEmitter blood = Get<EllipsoidParticleEmitter>(Body, "BloodEmitter");
        AudioSource voice = Get<AudioSource>(Body, "VoiceAudioSource");
        PlayerPrefs.SetInt("blood", 1);
        // Called straight after start-up, bleeding emits nothing. After 10 frames the same call
        // emits 5 particles and plays the first short scream, and an immediate repeat is refused.
        Body.InflictBleeding(new Vector3(1, 1, 0), 5, VoiceType.ScreamShort);
        Assert.Equal(0, blood.particleCount);

        Frames(10);
        Body.InflictBleeding(new Vector3(1, 1, 0), 5, VoiceType.ScreamShort);
        Assert.Equal(5, blood.particleCount);
        Assert.Equal(Get<List<AudioClip>>(Body, "V_ScreamShort")[0], voice.clip);
        Body.InflictBleeding(new Vector3(1, 1, 0), 5, VoiceType.ScreamShort);
        Assert.Equal(5, blood.particleCount);

        Frames(10);
        voice.Stop();
        // Another 10 frames later bleeding is allowed again and adds 5 more, for 10.
        // ImpaleNonLethal starts no voice once the source has been stopped.
        Body.InflictBleeding(new Vector3(1, 1, 0), 5, VoiceType.ImpaleNonLethal);
        Assert.Equal(10, blood.particleCount);
        Assert.False(voice.isPlaying);

        // With blood set to 0 no particles are added, yet the emitter still moves to the wound
        // position, x 2.
        PlayerPrefs.SetInt("blood", 0);
        Frames(10);
        Body.InflictBleeding(new Vector3(2, 3, 0), 5, VoiceType.ScreamShort);
        Assert.Equal(10, blood.particleCount);
        Assert.Equal(2f, blood.transform.position.x);
    }

    [Fact]
    public void ImpactsPlayTheirSoundAndAVoiceFromTheThresholdUp()
    {
        StartLevel("Level_1");
        AudioSource voice = Get<AudioSource>(Body, "VoiceAudioSource");
        // A relative speed of 3 plays only SE_Collision, while a downward 8 also plays the first
        // impact voice. The voice threshold therefore lies above 3 and no higher than 8.
        Body.gameObject.SendMessage("OnCollisionEnter", new Collision { relativeVelocity = new Vector3(3, 0, 0) });
        Assert.Equal(Get<AudioClip>(Body, "SE_Collision"), Body.GetComponent<AudioSource>().oneShots.Last());
        Assert.False(voice.isPlaying);

        Body.gameObject.SendMessage("OnCollisionEnter", new Collision { relativeVelocity = new Vector3(0, -8, 0) });
        Assert.Equal(Get<List<AudioClip>>(Body, "V_Impact")[0], voice.clip);
        Assert.True(voice.isPlaying);
    }

    [Fact]
    public void GameOverHidesThePanelsAndStopsTheCamera()
    {
        StartLevel("Level_1");
        // DoGameOver hides all three panels and clears the camera's target.
        Game.DoGameOver();
        Assert.False(Active(Game, "GamePanel"));
        Assert.False(Active(Game, "PauseMenuPanel"));
        Assert.False(Active(Game, "LevelCompletePanel"));
        Assert.Null(PlayerCamera.Instance.target);
    }

    [Fact]
    public void TheHiddenTokenIsFoundThenAwarded()
    {
        StartLevel("Level_1");
        HiddenToken token = Object.FindObjectOfType<HiddenToken>();
        // The token reacts to the touch at once, with its sound and particles, but the game
        // records it only after 95 frames. At that point the carrot model is hidden and the token
        // image shows.
        Touch(token, BodyCollider);
        Assert.True(token.Found);
        Assert.Equal(Get<AudioClip>(token, "SE_Pickup"), token.GetComponent<AudioSource>().oneShots.Single());
        Assert.True(Active(token, "FoundParticles"));
        Assert.False(Game.HiddenTokenFound);

        Frames(95);
        Assert.False(Active(token, "CarrotModel"));
        Assert.True(Game.HiddenTokenFound);
        Assert.True(Active(Game, "TokenImage"));
    }

    [Fact]
    public void TheTokenIsAwardedOnceWithdrawnOnDeathAndIgnoresADeadPlayer()
    {
        StartLevel("Level_1");
        HiddenToken token = Object.FindObjectOfType<HiddenToken>();
        Touch(token, BodyCollider);
        Frames(95);
        // Dying after the award withdraws the token within a frame and plays SE_TokenLost, and it
        // is not given back during the 70 frames that follow.
        Body.Kill(2f, VoiceType.Silence, DeathType.Drowning);
        Frames(1);
        Assert.False(Game.HiddenTokenFound);
        Assert.Equal(Get<AudioClip>(Game, "SE_TokenLost"), Game.GetComponent<AudioSource>().oneShots.Last());
        Frames(70);
        Assert.False(Game.HiddenTokenFound);
        Assert.False(Active(Game, "TokenImage"));

        // After Reset the token ignores touches from the player, who is still dead 71 frames after
        // the kill.
        token.Reset();
        Touch(token, BodyCollider);
        Assert.False(token.Found);
    }

    [Fact]
    public void TheGoalPullsThePlayerInAndCompletesTheLevel()
    {
        StartLevel("Level_1");
        Frames(60, KeyCode.D);
        Touch(Object.FindObjectOfType<LevelGoal>(), BodyCollider);
        // Touching the goal disables input and marks the level complete at once, which freezes the
        // timer.
        Assert.False(Body.InputEnabled);
        Assert.True(Game.LevelComplete);
        string time = Text("TimeText");
        // The complete panel is still hidden at 100 frames and shown by 110, with the chest pulled
        // to the goal's end target x.
        Frames(100);
        Assert.False(Active(Game, "LevelCompletePanel"));
        Frames(10);

        Assert.Equal(Get<Transform>(Object.FindObjectOfType<LevelGoal>(), "PlayerLerpEndTarget").position.x, Body.Ragdoll.Chest.transform.position.x);
        Assert.Equal(time, Text("TimeText"));
        Assert.True(Active(Game, "LevelCompletePanel"));
        Assert.Equal(time, Text("LevelCompleteTimeText"));
        // A first finish shows the new-record text in green, the completion and time-attack badges
        // but no token badge. It also saves PlayTime as the record and enables Next.
        Assert.Equal("新纪录!", Text("RecordStatusText"));
        Assert.Equal(Color.green, Get<Text>(Game, "RecordStatusText").color);
        Assert.True(Get<Image>(Game, "Badge_Completion").enabled);
        Assert.True(Get<Image>(Game, "Badge_TimeAttack").enabled);
        Assert.False(Get<Image>(Game, "Badge_HiddenToken").enabled);
        Assert.Equal(PlayTime, SaveLoad.LoadLevelTimeRecord_ms(1));
        Assert.True(SaveLoad.PlayerHasTimeAttackBadgeOnLevel(1));
        Assert.True(Get<Button>(Game, "NextLevelButton").interactable);
    }

    [Fact]
    public void TheRecordTextShowsTheGainOrTheLoss()
    {
        // A saved record of 5000 ms is beaten by a 60-frame run. For example, a play time of 1000
        // ms would show the record text, a line break and -00:04:00 in green, and 1000 would
        // become the saved record.
        SaveLoad.SaveLevelTimeRecord_ms(1, 5000);
        StartLevel("Level_1");
        FinishLevel(60);
        int faster = PlayTime;
        Assert.Equal("新纪录!\n-" + Stopwatch((int)(5000 - Get<float>(Game, "PlayTime_ms"))), Text("RecordStatusText"));
        Assert.Equal(Color.green, Get<Text>(Game, "RecordStatusText").color);
        Assert.Equal(faster, SaveLoad.LoadLevelTimeRecord_ms(1));

        // A slower 120-frame run shows + and the gap to the new record in red, the record being
        // kept; for example 1500 against 1000 gives +00:00:50.
        Frames(1, KeyCode.R);
        FinishLevel(120);
        Assert.Equal("+" + Stopwatch((int)(Get<float>(Game, "PlayTime_ms") - faster)), Text("RecordStatusText"));
        Assert.Equal(Color.red, Get<Text>(Game, "RecordStatusText").color);
        Assert.Equal(faster, SaveLoad.LoadLevelTimeRecord_ms(1));
    }

    [Fact]
    public void EachBadgeIsAwardedOnceShownWhenHeldAndMissingWhenNotEarned()
    {
        StartLevel("Level_1");
        FinishLevel(30, withToken: true);
        // The fast run with the token reports three single-key analytics events in this order and
        // saves three badges.
        Assert.Equal(new[] { "BadgeCompletion", "BadgeTimeAttack", "BadgeHiddenToken" }, Analytics.Events.Select(e => e.Value.Keys.Single()));
        Assert.Equal(3, SaveLoad.GetBadgeCount());

        Frames(1, KeyCode.R);
        // Repeating the level slowly reports nothing new, yet the time-attack and token badges
        // already held still show.
        FinishLevel(200);
        Assert.Equal(3, Analytics.Events.Count);
        Assert.True(Get<Image>(Game, "Badge_TimeAttack").enabled);
        Assert.True(Get<Image>(Game, "Badge_HiddenToken").enabled);

        StartLevel("Level_2");
        // A slow level 2 finish earns only completion, which raises the count to 4, and its
        // missing badges are not shown.
        FinishLevel(250);
        Assert.False(Get<Image>(Game, "Badge_TimeAttack").enabled);
        Assert.False(Get<Image>(Game, "Badge_HiddenToken").enabled);
        Assert.False(SaveLoad.PlayerHasTimeAttackBadgeOnLevel(2));
        Assert.Equal(4, SaveLoad.GetBadgeCount());
    }

    [Fact]
    public void NextIsEnabledByTheNextLevelsBadgeRequirementAndHiddenOnTheLastLevel()
    {
        StartLevel("Level_2");
        // After the slow finish there is one badge in total, too few for level 3. The fast retry
        // adds level 2's time-attack badge for a total of two, the requirement the menu lists for
        // level 3, and Next is enabled.
        FinishLevel(300);
        Assert.False(Get<Button>(Game, "NextLevelButton").interactable);
        Frames(1, KeyCode.R);
        FinishLevel(30);
        Assert.True(Get<Button>(Game, "NextLevelButton").interactable);

        // 45 badges open level 30; World 4 asks for more than World 3 did.
        for (int level = 1; level <= 15; level++)
        {
            // Levels 1 to 15 each get a record and both badges, three apiece, 45 in total.
            SaveLoad.SaveLevelTimeRecord_ms(level, 2000);
            SaveLoad.SaveLevelTimeAttackBadge(level);
            SaveLoad.SaveLevelHiddenTokenBadge(level);
        }
        StartLevel("Level_30");
        FinishLevel(30);
        Assert.False(Get<Button>(Game, "NextLevelButton").interactable);

        StartLevel("Level_40");
        // On level 40 the Next button is hidden altogether.
        Assert.False(Active(Game, "NextLevelButton"));
    }

    [Fact]
    public void LevelTenWithoutTheFullGameCompletesOnTheDemoPanel()
    {
        StartLevel("Level_10");
        // The demo badge slot shares the completion badge's parent and starts hidden.
        Assert.Same(Get<Image>(Game, "BadgeSlot_Completion_Demo").transform.parent, Get<Image>(Game, "Badge_Completion").transform.parent);
        Assert.False(Active(Game, "BadgeSlot_Completion_Demo"));
        // Without full_game set, finishing level 10 opens the demo panel instead of the complete
        // panel.
        FinishLevel(30);
        Assert.True(Active(Game, "LevelCompleteDemoPanel"));
        Assert.False(Active(Game, "LevelCompletePanel"));

        // With full_game set and the level entered again by way of the menu, the normal complete
        // panel shows.
        PlayerPrefs.SetInt("full_game", 1);
        StartLevel("Menu");
        StartLevel("Level_10");
        FinishLevel(30);
        Assert.True(Active(Game, "LevelCompletePanel"));
        Assert.False(Active(Game, "LevelCompleteDemoPanel"));
    }

    [Fact]
    public void LeavingTheLevelFadesToTheNextLevelOrTheMenuPanels()
    {
        StartLevel("Level_3");
        // The music parameter set on level 3 survives the move to level 4 on the same emitter.
        MusicEmitters[1].Params[0].Value = 0.25f;
        Game.LoadNextLevel();
        // Three frames are enough for LoadNextLevel to switch the active scene; the music asserts
        // come 70 frames later.
        Frames(3);
        Assert.Equal("Level_4", ActiveScene);
        Frames(70);
        Assert.True(MusicEmitters[1].IsPlaying);
        Assert.Equal(0.25f, MusicEmitters[1].Params[0].Value);

        StartLevel("Level_10");
        Game.LoadNextLevel();
        Frames(3);
        Assert.Equal("Level_11", ActiveScene);
        Frames(70);
        // Moving from level 10 to level 11 hands the music from the second emitter to the third.
        Assert.False(MusicEmitters[1].IsPlaying);
        Assert.True(MusicEmitters[2].IsPlaying);

        // Back in the menu, the level-select panel is in place and the last level played, 11, is
        // selected.
        Game.LoadMenuScene();
        Frames(3);
        Assert.Equal("Menu", ActiveScene);
        AssertAt(Get<RectTransform>(MenuManager.Instance, "LevelSelectPanel"), 0, 0);
        Assert.Equal(11, MenuManager.Instance.SelectedLevelButton.LevelSceneIndex);

        StartLevel("Level_5");
        // The buy-screen variant opens the menu with the purchase panel active and centred.
        Game.LoadMenuScene_BuyScreen();
        Frames(3);
        Assert.Equal("Menu", ActiveScene);
        Assert.True(Active(MenuManager.Instance, "PurchasePanel"));
        AssertAt(Get<RectTransform>(MenuManager.Instance, "PurchasePanel"), 0, 0);
    }

    [Fact]
    public void TimeConverterPrintsMinutesSecondsAndHundredths()
    {
        // 83450 ms is 1 minute, 23 seconds and 45 hundredths, and 1010 ms gives 00:01:01.
        // 6,000,000 ms shows that minutes are not held to two digits.
        Assert.Equal("01:23:45", Stopwatch(83450));
        Assert.Equal("00:01:01", Stopwatch(1010));
        Assert.Equal("100:00:00", Stopwatch(100 * 60 * 1000));
    }
}
