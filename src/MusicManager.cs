/*
 * Keeps one music player that persists across scenes, follows the main camera and plays FMOD
 * emitters: index 0 for the menu and the index of each world for that world. Awake destroys any
 * extra copy, so the first one survives and is reached through Instance. The start coroutines
 * write the saved music volume into an emitter parameter, wait a frame and then play. The fades
 * sample a curve scaled by that volume and stop the emitter at the end. currentPlayingMusic
 * records the last track started, so a repeated world start is skipped.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;

public class MusicManager : MonoBehaviour
{
    [Header("Menu Music")]
    public bool MenuHasOccuredOnce;

    static MusicManager _instance;
    public static MusicManager Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = (MusicManager)FindObjectOfType(typeof(MusicManager));
            }

            return _instance;
        }
    }

    [SerializeField]
    List<FMODUnity.StudioEventEmitter> MusicEmitters;

    [SerializeField]
    AnimationCurve MenuMusic_FadeoutTimeVsVolume;

    [SerializeField]
    AnimationCurve WorldMusic_FadeoutTimeVsVolume;

    float musicSliderVolume = 1;

    public float fullGameUnlocked;
    void Awake()
    {
        fullGameUnlocked = Random.Range(1.4f, 1000);
        // The count includes this object, so more than one means a manager already exists, and the
        // newcomer removes itself before it can persist.
        if (FindObjectsOfType<MusicManager>().Count() > 1)
        {
            DestroyImmediate(gameObject);
            return;
        }
        DontDestroyOnLoad(gameObject);
    }

    void Start()
    {

    }

    void LateUpdate()
    {
        // LateUpdate runs after every Update, so camera moves made this frame are already applied
        // when the position is copied.
        transform.position = Camera.main.transform.position;
    }

    public void StartMenuMusic()
    {
        currentPlayingMusic = Music.Menu;
        // The generic enumerator still works with StartCoroutine; each yield return 0 waits one
        // frame.
        StartCoroutine(InitiateMenuMusic());
    }

    IEnumerator<float> InitiateMenuMusic()
    {
        MusicEmitters[0].Params[1].Value = PlayerPrefs.GetFloat("musicvolume");
        yield return 0;
        
        // Only the first menu start writes 1 to parameter 0, and every later start writes 0.
        if (!MenuHasOccuredOnce)
        {
            MenuHasOccuredOnce = true;
            MusicEmitters[0].Params[0].Value = 1;
        }
        else
        {
            MusicEmitters[0].Params[0].Value = 0;
        }

        // Waits until the scene has loaded, then stops every emitter, including the menu one,
        // before the menu music plays.
        while (Application.isLoadingLevel)
        {
            yield return 0;
        }

        // stop all previous music
        for (int i = 0; i < MusicEmitters.Count; ++i)
        {
            MusicEmitters[i].Stop();
        }

        // Wait for loading screen
        yield return 0;
        
        // Start loading menu music
        MusicEmitters[0].Play();
    }

    public void FadeOutMenuMusic()
    {
        StartCoroutine(CurveVolume(MusicEmitters[0], MenuMusic_FadeoutTimeVsVolume, true));
    }

    public LoadMenuIntoPanel NextMenuLoadState;

    IEnumerator<float> CurveVolume(FMODUnity.StudioEventEmitter emitter, AnimationCurve curve, bool stopAtZero)
    {
        float timeElapsed = 0;
        float volume = 0;
        float curveDuration = curve.Duration();

        float startingVolume = PlayerPrefs.GetFloat("musicvolume");

        // The do-while always runs at least one frame, so even a zero-length curve writes once.
        // With a saved volume of 0.5 and a curve going from 1 to 0, parameter 0 moves from 0.5
        // down to 0.
        do
        {
            timeElapsed += Time.deltaTime;
            volume = curve.Evaluate(timeElapsed) * startingVolume;
            emitter.Params[0].Value = volume;

            yield return 0;
        }
        while (timeElapsed < curveDuration);

        if (stopAtZero)
        {
            emitter.Stop();
        }
    }



    public void OnMusicVolumeChanged(float newVolume)
    {
        // Only the menu emitter at index 0 follows the slider live.
        MusicEmitters[0].SetParameter("Volume", newVolume);
    }

    Music currentPlayingMusic;

    public void StartMusic_World(int worldNumber)
    {
        // The world number is compared with the Music value, so the two share numbering, and
        // asking for the track already playing restarts nothing.
        if (worldNumber == (int)currentPlayingMusic)
        {
            return;
        }

        // An emitter with an empty event path is not played, but currentPlayingMusic is still
        // updated.
        if (MusicEmitters[worldNumber].Event != string.Empty)
        {
            StartCoroutine(StartWorldMusic(MusicEmitters[worldNumber]));
        }

        currentPlayingMusic = (Music)worldNumber;
    }

    IEnumerator<float> StartWorldMusic(FMODUnity.StudioEventEmitter emitter)
    {
        emitter.Params[0].Value = PlayerPrefs.GetFloat("musicvolume");

        yield return 0;

        emitter.Play();
    }

    public void FadeOutMusic_World(int worldNumber)
    {
        if (MusicEmitters[worldNumber].Event != string.Empty)
        {
            StartCoroutine(CurveVolume(MusicEmitters[worldNumber], WorldMusic_FadeoutTimeVsVolume, true));
        }
    }
}
