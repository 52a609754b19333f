/*
 * These tests play scenes through whole frames. One checks that a single music manager carries
 * over from a level to the menu and switches which of its emitters plays. The other checks that
 * the badge count, selected level, record time and sound volume from a finished level outlast a
 * restart of the program.
 */
using System.Collections.Generic;
using FMODUnity;
using UnityEngine;
using Xunit;

public class AcrossScenesTests : GameTest
{
    /// <summary>
    /// Read afresh on each use, so after a scene change it follows whatever MusicManager.Instance
    /// is then.
    /// </summary>
    static List<StudioEventEmitter> MusicEmitters { get { return Get<List<StudioEventEmitter>>(MusicManager.Instance, "MusicEmitters"); } }

    [Fact]
    public void OneMusicManagerPlaysWorldMusicInLevelsAndMenuMusicInTheMenu()
    {
        Load("Level_1");
        Frames(3);
        MusicManager music = MusicManager.Instance;
        Assert.True(MusicEmitters[1].IsPlaying);
        Assert.False(MusicEmitters[0].IsPlaying);

        GameManager.Instance.LoadMenuScene();
        Frames(3);
        Assert.Equal("Menu", ActiveScene);
        Assert.Same(music, Object.FindObjectOfType<MusicManager>());
        Assert.Single(Object.FindObjectsOfType<MusicManager>());
        Assert.False(MusicEmitters[1].IsPlaying);
        Assert.True(MusicEmitters[0].IsPlaying);
    }

    [Fact]
    public void RecordsBadgesAndSettingsSurviveARestartOfTheProgram()
    {
        Load("Menu");
        Frames(1);
        MenuManager.Instance.Settings_OnSlider_SoundVolume(0.7f);
        Load("Level_2");
        Frames(2);
        Frames(30, KeyCode.D);
        // Fires the goal's trigger directly with the player's collider, so completing the level
        // doesn't depend on where the player has moved.
        Object.FindObjectOfType<LevelGoal>().gameObject.SendMessage("OnTriggerEnter", Object.FindObjectOfType<Player>().GetComponent<Collider>());
        Frames(110);
        // Kept so the record the menu shows after the restart can be compared with this completion
        // time.
        string time = Text("LevelCompleteTimeText");

        RestartProgram();
        Load("Menu");
        Frames(1);
        Assert.Equal("x02", Text("BadgeCountText"));
        Assert.Equal(2, MenuManager.Instance.SelectedLevelButton.LevelSceneIndex);
        Assert.Equal(time, Text("LocalUserRecordText"));
        Assert.Equal(0.7f, PlayerPrefs.GetFloat("soundvolume"));
        Assert.Equal(1f, PlayerPrefs.GetFloat("musicvolume"));
    }
}
