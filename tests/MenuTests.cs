/*
 * Drives the menu scene through Host. It covers start-up from saved data, world and level
 * selection under the badge locks and the full-game lock, panel slides, settings, purchase and
 * save deletion. Save data is written through SaveLoad and PlayerPrefs before RestartProgram or
 * the menu load, so start-up reads it as a fresh launch would. Private menu fields are read by
 * reflection, and panel positions are checked in anchored units after fixed frame counts.
 */
using System.Collections.Generic;
using System.Linq;
using FMODUnity;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class MenuTests : GameTest
{
    static MenuManager Menu { get { return MenuManager.Instance; } }

    /// <summary>
    /// Index 0 is the track that plays in the menu.
    /// </summary>
    static List<StudioEventEmitter> MusicEmitters { get { return Get<List<StudioEventEmitter>>(MusicManager.Instance, "MusicEmitters"); } }

    /// <summary>
    /// Finds the level button with that scene index among all loaded buttons; First throws if the
    /// menu has no button for that level.
    /// </summary>
    static Toggle LevelToggle(int level)
    {
        return Object.FindObjectsOfType<LevelButton>().First(b => b.LevelSceneIndex == level).GetComponent<Toggle>();
    }

    [Fact]
    public void MenuStartShowsSaveSettingsAndTheLastLevel()
    {
        // Levels 1 to 3 each get a record, of 2000, 4000 and 6000 ms, and a time-attack badge, and
        // level 1 also gets a token badge. With completions counting too, that makes 3 + 3 + 1 =
        // 7, shown as x07.
        for (int level = 1; level <= 3; level++)
        {
            SaveLoad.SaveLevelTimeRecord_ms(level, 2000 * level);
            SaveLoad.SaveLevelTimeAttackBadge(level);
        }
        SaveLoad.SaveLevelHiddenTokenBadge(1);
        // Restarting after saving makes the menu's start read the saves as it would on a new
        // launch.
        RestartProgram();
        Load("Menu");
        Frames(40);

        Assert.Equal("x07", Text("BadgeCountText"));
        // With nothing set, start-up stores music and sound volume 1 and blood 0, and hides the
        // blood setting.
        Assert.Equal(1f, PlayerPrefs.GetFloat("musicvolume"));
        Assert.Equal(1f, PlayerPrefs.GetFloat("soundvolume"));
        Assert.Equal(0, PlayerPrefs.GetInt("blood"));
        Assert.False(Active(Menu, "Settings_Blood"));
        Assert.True(Active(Menu, "WorldPanel_1"));
        // With no last level saved, world 1 opens with level 1 selected, showing its 2000 ms
        // record as 00:02:00.
        Assert.Equal(1, Menu.SelectedLevelButton.LevelSceneIndex);
        Assert.Equal("00:02:00", Text("LocalUserRecordText"));
        Assert.Equal("00:03:00", Text("TimeChallengeText"));
        Assert.True(Active(Menu, "BuyButton"));
        Assert.False(Get<Image>(ScreenFader.Instance, "FadeImage").enabled);
        Assert.True(MusicEmitters[0].IsPlaying);
    }

    [Fact]
    public void MenuStartHidesBuyButtonOnlyWithTheFullGameAndOpensOnTheLastLevel()
    {
        // With full_game set the buy button is hidden. A saved last level of 14 opens world 2 with
        // that level selected, and its empty record shows as dashes.
        PlayerPrefs.SetInt("full_game", 1);
        PlayerPrefs.SetInt("lastlevel", 14);
        Load("Menu");
        Frames(1);

        Assert.False(Active(Menu, "BuyButton"));
        Assert.True(Active(Menu, "WorldPanel_2"));
        Assert.False(Active(Menu, "WorldPanel_1"));
        Assert.Equal(14, Menu.SelectedLevelButton.LevelSceneIndex);
        Assert.Equal("--:--:--", Text("LocalUserRecordText"));
        Assert.Equal("00:23:00", Text("TimeChallengeText"));
    }

    [Fact]
    public void WorldArrowsAndClickedLevelButtonsUpdateTheSelection()
    {
        Load("Menu");
        Frames(1);
        Button decrement = Get<Button>(Menu, "WorldDecrementButton"), increment = Get<Button>(Menu, "WorldIncrementButton");
        Button go = Get<Button>(Menu, "GoToLevelButton");
        // On world 1 the decrement arrow is hidden and Go can be used.
        Assert.False(decrement.gameObject.activeSelf);
        Assert.True(go.interactable);

        // Stepping to world 2 without the full game covers it with the lock overlay and disables
        // Go.
        Menu.IncrementSelectedLevel();
        Assert.True(Active(Menu, "WorldPanel_2"));
        Assert.False(Active(Menu, "WorldPanel_1"));
        Assert.True(decrement.gameObject.activeSelf);
        Assert.True(Active(Menu, "LockOverlayPanel"));
        Assert.False(go.interactable);
        // Three steps from world 1 reach the last world, where the increment arrow hides; three
        // steps back clear the overlay.
        Menu.IncrementSelectedLevel();
        Menu.IncrementSelectedLevel();
        Assert.False(increment.gameObject.activeSelf);
        Menu.DecrementSelectedLevel();
        Menu.DecrementSelectedLevel();
        Menu.DecrementSelectedLevel();
        Assert.False(Active(Menu, "LockOverlayPanel"));

        // With no badges, level 3 is locked with a requirement of two, shown as x02, and Go is
        // disabled; level 1 stays open.
        LevelToggle(3).isOn = true;
        Frames(1);
        Assert.Equal(3, Menu.SelectedLevelButton.LevelSceneIndex);
        Assert.Equal("00:07:00", Text("TimeChallengeText"));
        Assert.True(Menu.SelectedLevelButton.locked);
        Assert.Equal("x02", Text("SelectionStatusBadgeReqText"));
        Assert.True(Active(Menu, "SelectionStatusObject"));
        Assert.False(go.interactable);

        LevelToggle(1).isOn = true;
        Assert.False(Menu.SelectedLevelButton.locked);
        Assert.False(Active(Menu, "SelectionStatusObject"));
        Assert.True(go.interactable);
    }

    [Fact]
    public void LevelsPastTenStayLockedWithoutTheFullGameWhateverTheBadges()
    {
        // Ten levels with a record and both badges give 30 badges, well over the x12 that level 11
        // asks for.
        for (int level = 1; level <= 10; level++)
        {
            SaveLoad.SaveLevelTimeRecord_ms(level, 1000);
            SaveLoad.SaveLevelTimeAttackBadge(level);
            SaveLoad.SaveLevelHiddenTokenBadge(level);
        }
        PlayerPrefs.SetInt("lastlevel", 11);
        RestartProgram();
        Load("Menu");
        Frames(1);

        Assert.True(Active(Menu, "LockOverlayPanel"));
        Assert.Equal(11, Menu.SelectedLevelButton.LevelSceneIndex);
        // Level 11 is not badge-locked, yet the full-game overlay keeps Go disabled, and
        // LoadSelectedLevel leaves the menu in place for 130 frames.
        Assert.False(Menu.SelectedLevelButton.locked);
        Assert.Equal("x12", Text("SelectionStatusBadgeReqText"));
        Assert.False(Get<Button>(Menu, "GoToLevelButton").interactable);

        Menu.LoadSelectedLevel();
        Frames(130);
        Assert.Equal("Menu", ActiveScene);

        // Once the full game is unlocked, level 12 can be selected and loads within 130 frames.
        Menu.SetMenuState_FullGameUnlocked();
        LevelToggle(12).isOn = true;
        Assert.True(Get<Button>(Menu, "GoToLevelButton").interactable);
        Menu.LoadSelectedLevel();
        Frames(130);
        Assert.Equal("Level_12", ActiveScene);
    }

    [Fact]
    public void LoadSelectedLevelPlaysTheExitEffectThenLoadsTheLevel()
    {
        Load("Menu");
        Frames(3);
        // LoadSelectedLevel hides level select at once and starts the goal effect with its sound.
        // After 30 frames the menu ragdoll looks scared and the camera's field of view is 45. The
        // music stops by frame 70 while the menu is still the active scene, and Level_1 is active
        // by frame 130.
        Menu.LoadSelectedLevel();
        LevelGoal effect = Get<LevelGoal>(Menu, "TransitionEffectLevelGoal");
        Assert.False(Active(Menu, "LevelSelectPanel"));
        Assert.True(effect.gameObject.activeSelf);
        Assert.True(effect.GetComponent<StudioEventEmitter>().IsPlaying);

        Frames(30);
        Assert.True(Active(Object.FindObjectOfType<RagdollMenu>(), "Face_Scared"));
        Assert.Equal(45f, Get<Camera>(Menu, "MenuCamera").fov, 3);
        Frames(40);
        Assert.False(MusicEmitters[0].IsPlaying);
        Assert.Equal("Menu", ActiveScene);
        Frames(60);
        Assert.Equal("Level_1", ActiveScene);
    }

    [Fact]
    public void TransitionsSlideTheirPanelsAndThePurchasePanelIsOnOnlyWhileUsed()
    {
        Load("Menu");
        Frames(1);
        RectTransform main = Get<RectTransform>(Menu, "MainMenuPanel"), select = Get<RectTransform>(Menu, "LevelSelectPanel");
        RectTransform settings = Get<RectTransform>(Menu, "SettingsPanel"), purchase = Get<RectTransform>(Menu, "PurchasePanel");
        Assert.False(purchase.gameObject.activeSelf);

        // Each slide takes 61 frames across 1280 units; at 30 frames level select is at 640, half
        // the distance.
        Menu.TransitionToLevelSelectPanel();
        Frames(30);
        AssertAt(select, 640, 0);
        Frames(31);
        AssertAt(select, 0, 0);
        AssertAt(main, -1280, 0);
        // Level select and settings leave to opposite sides, 1280 and -1280, with the main panel
        // moving the other way.
        Menu.TransitionLevelSelectToMainMenuPanel();
        Frames(61);
        AssertAt(select, 1280, 0);
        AssertAt(main, 0, 0);
        Menu.TransitionToSettingsPanel();
        Frames(61);
        AssertAt(settings, 0, 0);
        AssertAt(main, 1280, 0);
        Menu.TransitionSettingsToMainMenuPanel();
        Frames(61);
        AssertAt(settings, -1280, 0);
        AssertAt(main, 0, 0);
        // The purchase panel slides in vertically and pushes the main panel up to 720; it is
        // enabled only while it is in use.
        Menu.TransitionMainMenuToPurchasePanel();
        Frames(61);
        Assert.True(purchase.gameObject.activeSelf);
        AssertAt(purchase, 0, 0);
        AssertAt(main, 0, 720);
        Menu.TransitionPurchasePanelToMainMenu();
        // On the way back the purchase panel stays active through the slide and is switched off
        // only when the slide ends, 61 frames in.
        Frames(30);
        Assert.True(purchase.gameObject.activeSelf);
        Frames(31);
        Assert.False(purchase.gameObject.activeSelf);
        AssertAt(main, 0, 0);
        Menu.TransitionLevelSelectToPurchasePanel();
        Frames(61);
        Assert.True(purchase.gameObject.activeSelf);
        AssertAt(purchase, 0, 0);
        AssertAt(select, 0, 720);
    }

    [Fact]
    public void SettingsAreSavedAndTheSoundVolumeReachesTheNextLevel()
    {
        Load("Menu");
        Frames(1);
        RagdollMenu ragdoll = Object.FindObjectOfType<RagdollMenu>();

        // Each setting is saved to PlayerPrefs at once. Music volume also reaches the menu
        // emitter's Volume parameter and sets the ragdoll's face, WTF at 0 and cheese grin at 0.5.
        Menu.Settings_OnToggle_Blood(true);
        Assert.Equal(1, PlayerPrefs.GetInt("blood"));
        Menu.Settings_OnSlider_MusicVolume(0);
        Assert.Equal(0f, PlayerPrefs.GetFloat("musicvolume"));
        Assert.Equal(0f, MusicEmitters[0].Parameters["Volume"]);
        Assert.True(Active(ragdoll, "Face_WTF"));
        Menu.Settings_OnSlider_MusicVolume(0.5f);
        Assert.Equal(0.5f, MusicEmitters[0].Parameters["Volume"]);
        Assert.True(Active(ragdoll, "Face_CheeseGrin"));
        Assert.False(Active(ragdoll, "Face_WTF"));
        Menu.Settings_OnSlider_SoundVolume(0.3f);

        // The next level loaded takes sound volume 0.3 on every AudioSource and on the player's
        // emitter.
        Load("Level_1");
        Frames(1);
        Assert.All(Object.FindObjectsOfType<AudioSource>(), source => Assert.Equal(0.3f, source.volume));
        Assert.Equal(0.3f, Object.FindObjectOfType<Player>().GetComponent<StudioEventEmitter>().Parameters["Volume"]);
        // The portal scales it by its MasterVolume, 0.75.
        Assert.Equal(0.3f * 0.75f, Object.FindObjectOfType<LevelGoal>().GetComponent<StudioEventEmitter>().Parameters["Volume"]);
    }

    [Fact]
    public void OnlyThePurchaseUnlocksTheFullGameAndItLastsAcrossRestarts()
    {
        Load("Menu");
        Frames(1);
        // Level 11, the first of world 2, is behind the lock overlay before buying.
        Menu.IncrementSelectedLevel();
        Assert.True(Active(Menu, "LockOverlayPanel"));
        Menu.TransitionMainMenuToPurchasePanel();
        Frames(61);

        // Acknowledging the purchase saves full_game, removes the buy button and the overlay, and
        // shows the success panel; the purchase panel closes after 61 frames.
        Menu.AcknowledgePurchase();
        Assert.Equal(1, PlayerPrefs.GetInt("full_game"));
        Assert.False(Active(Menu, "BuyButton"));
        Assert.False(Active(Menu, "LockOverlayPanel"));
        Assert.True(Active(Menu, "BuySuccessPanel"));
        Frames(61);
        Assert.False(Active(Menu, "PurchasePanel"));

        // The unlock still holds after a restart because the flag is saved.
        RestartProgram();
        Load("Menu");
        Frames(1);
        Assert.False(Active(Menu, "BuyButton"));
        Menu.IncrementSelectedLevel();
        Assert.False(Active(Menu, "LockOverlayPanel"));
        Assert.Equal(11, Menu.SelectedLevelButton.LevelSceneIndex);
    }

    [Fact]
    public void DeleteSaveDataRemovesBadgesAndRecordsForGood()
    {
        // A record and a time-attack badge on level 1 count as two badges.
        SaveLoad.SaveLevelTimeRecord_ms(1, 2500);
        SaveLoad.SaveLevelTimeAttackBadge(1);
        Load("Menu");
        Frames(1);
        Assert.Equal("x02", Text("BadgeCountText"));

        // Deletion clears the count at once, and after a restart the menu shows no badges and no
        // record.
        Menu.DeleteSaveData();
        Assert.Equal(0, SaveLoad.GetBadgeCount());
        RestartProgram();
        Load("Menu");
        Frames(1);
        Assert.Equal("x00", Text("BadgeCountText"));
        Assert.Equal("--:--:--", Text("LocalUserRecordText"));
    }
}
