/*
 * Drives a level's exit wormhole. While idle it spins and pulses its model and light, and it bends
 * a looping sound's pitch by the player's distance. When a player or a bare ragdoll enters its
 * trigger, OnTriggerEnter captures the ragdoll and sets endTransitionStarted. From then on, Update
 * samples the End* curves against endTimeElapsed each frame to pull, shrink and light everything,
 * and it calls GameManager.CompleteLevel once. Reset returns this state to idle, and it shares
 * interruptSoundParameterCurving with the sound curve coroutine so that a reset can cut the End
 * sweep short.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class LevelGoal : MonoBehaviour
{
    /// <summary>
    /// Filled on the first Instance read by searching the scene, then reused on later reads.
    /// </summary>
    static LevelGoal _instance;
    public static LevelGoal Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = (LevelGoal)FindObjectOfType(typeof(LevelGoal));
            }

            return _instance;
        }
    }

    [SerializeField]
    bool ActivatesLevelEnd = true;

    [SerializeField]
    [Header("Rotation/Movement")]
    Vector3 IdleRotationRate = new Vector3(-150, 70, -200);

    /// <summary>
    /// Live spin in degrees per second on each axis; it matches IdleRotationRate while idle and
    /// gains z speed during the end transition.
    /// </summary>
    Vector3 RotationRate = new Vector3(-150, 70, -200);

    [SerializeField]
    Vector3 EndRotationRate;
    [SerializeField]
    float EndGoalRotationSpeedUpRate = 5;
    [SerializeField]
    Transform PlayerLerpEndTarget;

    [SerializeField]
    AnimationCurve EndTimeVsPlayerLerpT;
    [SerializeField]
    AnimationCurve EndTimeVsWormholeScale;
    [SerializeField]
    AnimationCurve EndTimeVsRagdollScale;

    [Header("Model")]
    [SerializeField]
    GameObject Model;

    [SerializeField]
    float ScalePeriod = 1;
    [SerializeField]
    AnimationCurve TimeVsScaleX;
    [SerializeField]
    AnimationCurve TimeVsScaleY;
    float scaleElapsed = 0;

    [SerializeField]
    [Header("Light")]
    Light WormholeLight;
    [SerializeField]
    AnimationCurve WHL_TimeVsIntensity;
    [SerializeField]
    float WHL_Period = 1;
    [SerializeField]
    Light EndLight;
    [SerializeField]
    AnimationCurve EndTimeVsIntensity;
    float WHL_Elapsed = 0;

    [SerializeField]
    [Header("Effects")]
    EllipsoidParticleEmitter WormholeParticles;
    [SerializeField]
    ParticleSystem EndParticles;
    [SerializeField]
    ParticleSystem FinaleParticles;
    [SerializeField]
    float ParticleFinaleTime = 1.75f;

    [SerializeField]
    [Header("Sound")]
    [FMODUnity.EventRef]
    string EventPath_SE_Wormhole;
    [SerializeField]
    float MasterVolume = 0.75f;

    [SerializeField]
    AnimationCurve DistanceVsPitch;

    [SerializeField]
    AnimationCurve EndTimeVsVolume;
    [SerializeField]
    AnimationCurve EndTimeVsEndParam;

    FMODUnity.StudioEventEmitter audioEmitter;

    Vector3 ragdollLerpStartPos;
    /// <summary>
    /// Progress of the pull from ragdollLerpStartPos to PlayerLerpEndTarget, where 0 is the
    /// captured start and 1 is the target.
    /// </summary>
    float vacuumTransition_t;

    Player player;
    PlayerRagdoll ragdoll;

    /// <summary>
    /// Set by the first trigger entry and cleared only by Reset; it switches Update between the
    /// idle animation and the end sequence, and it blocks further entries.
    /// </summary>
    bool endTransitionStarted;

    float endTimeElapsed;
    bool playedFinaleSound;

    bool levelCompleted;

    bool interruptSoundParameterCurving; // if false, continue. If true, break current coroutine

    /// <summary>
    /// Fetches the emitter itself, so it does not rely on Start having run. Setting the interrupt
    /// flag makes any running End sweep stop and restore the emitter on its next step, while
    /// ResetAudioEmitter restarts the sound at once.
    /// </summary>
    public void Reset()
    {
        RotationRate = IdleRotationRate;

        endTransitionStarted = false;
        playedFinaleSound = false;
        endTimeElapsed = 0;

        Model.transform.parent.localScale = Vector3.one;
        Model.transform.localEulerAngles = new Vector3(0, 180, 0);

        WormholeParticles.emit = true;
        EndParticles.enableEmission = true;
        EndParticles.gameObject.SetActive(false);
        FinaleParticles.gameObject.SetActive(false);

        FindObjectOfType<PlayerRagdoll>().LockZPosition = true;
        EndLight.intensity = 0;
        vacuumTransition_t = 0;
        levelCompleted = false;

        audioEmitter = GetComponent<FMODUnity.StudioEventEmitter>();
        interruptSoundParameterCurving = true;
        ResetAudioEmitter();
    }

    void Start()
    {
        audioEmitter = GetComponent<FMODUnity.StudioEventEmitter>();

        // Written straight into the parameter before Play, so the first playback already has the
        // saved volume; for example, a saved 0.8 times the default 0.75 gives 0.6.
        audioEmitter.Params[2].Value = PlayerPrefs.GetFloat("soundvolume") * MasterVolume; // master volume
        audioEmitter.Play();

        // Can find nothing; Update then skips the pitch until OnTriggerEnter supplies a player.
        player = FindObjectOfType<Player>();
    }

    void Update()
    {
        WHL_Elapsed += Time.deltaTime;
        // Wraps the timer so the intensity curve is sampled over 0 to 1 each period; with a period
        // of 1, 0.25 s in samples the curve at 0.25. Setting it to 0 instead of subtracting drops
        // the time that ran past the period.
        if (WHL_Elapsed >= WHL_Period)
        {
            WHL_Elapsed = 0;
        }
        WormholeLight.intensity = WHL_TimeVsIntensity.Evaluate(WHL_Elapsed / WHL_Period);

        if (endTransitionStarted)
        {
            endTimeElapsed += Time.deltaTime;

            // The z spin grows linearly: with rate 5 and idle z of -200, the z rate is -190
            // degrees per second after 2 s.
            RotationRate += new Vector3(0, 0, EndGoalRotationSpeedUpRate) * Time.deltaTime;

            // These curves take seconds since entry, not a 0 to 1 fraction, so the length of each
            // effect comes from the curve's own time axis.
            vacuumTransition_t = EndTimeVsPlayerLerpT.Evaluate(endTimeElapsed);

            Model.transform.parent.localScale = Vector3.one * EndTimeVsWormholeScale.Evaluate(endTimeElapsed);

            EndLight.intensity = EndTimeVsIntensity.Evaluate(endTimeElapsed);

            ragdoll.transform.localScale = Vector3.one * EndTimeVsRagdollScale.Evaluate(endTimeElapsed);
            // The chest was made kinematic on entry, so setting its position here is not undone by
            // physics.
            ragdoll.Chest.transform.position = Vector3.Lerp(ragdollLerpStartPos, PlayerLerpEndTarget.position, vacuumTransition_t);
            ragdoll.Chest.transform.localEulerAngles += EndRotationRate * Time.deltaTime;

            if (vacuumTransition_t >= 1 && ActivatesLevelEnd && !levelCompleted)
            {
                levelCompleted = true;
            }

            // After ParticleFinaleTime (1.75 s by default), emission is switched off every frame,
            // but playedFinaleSound lets CompleteLevel run only once.
            if (endTimeElapsed >= ParticleFinaleTime)
            {
                WormholeParticles.emit = false;
                EndParticles.enableEmission = false;

                if (!playedFinaleSound)
                {
                    playedFinaleSound = true;

                    if (ActivatesLevelEnd)
                    {
                        GameManager.Instance.CompleteLevel();
                    }
                }
            }
        }
        else
        {
            // Reassigned on every idle frame, so a z speed-up from an earlier transition never
            // carries into the idle spin.
            RotationRate = IdleRotationRate;

            // Same wrap as the light timer, here driving the x and y scale while keeping z.
            scaleElapsed += Time.deltaTime;
            if (scaleElapsed >= ScalePeriod)
            {
                scaleElapsed = 0;
            }

            float evaluateX = TimeVsScaleX.Evaluate(scaleElapsed / ScalePeriod);
            float evaluateY = TimeVsScaleY.Evaluate(scaleElapsed / ScalePeriod);
            Model.transform.localScale = new Vector3(evaluateX, evaluateY, Model.transform.localScale.z);
        }

        // Post-multiplying applies the step in the model's local axes, so RotationRate acts as
        // degrees per second about those axes.
        Model.transform.rotation *= Quaternion.Euler(RotationRate * Time.deltaTime);


        // Set sound parameters based off player distance
        float playerDistance;
        // player stays null until Start finds one or a player enters, and the pitch is left as it
        // is until then.
        if (player != null)
        {
            playerDistance = Vector3.Distance(player.transform.position, transform.position);

            audioEmitter.SetParameter("Parameter 1", DistanceVsPitch.Evaluate(playerDistance));
        }

    }

    void OnTriggerEnter(Collider col)
    {
        if (!endTransitionStarted)
        {
            // Searches from the collider's root, so a hit on any child collider still finds the
            // Player.
            Player enteringPlayer = col.transform.root.GetComponentInChildren<Player>();
            if (enteringPlayer != null)
            {
                player = enteringPlayer;
                endTransitionStarted = true;

                ragdoll = player.Ragdoll;
                // The chest is made kinematic so only Update's lerp moves it, and the z lock is
                // lifted so its z position can follow the lerp too.
                player.ActivateRagdollMode();
                player.InputEnabled = false;
                ragdoll.Chest.GetComponent<Rigidbody>().isKinematic = true;
                ragdoll.LockZPosition = false;
                ragdollLerpStartPos = ragdoll.Chest.transform.position;

                EndParticles.gameObject.SetActive(true);

                MovementEffects.Timing.StartProcess(CurveSoundParameter("End", EndTimeVsEndParam));

                // LevelComplete is raised at once, while CompleteLevel waits in Update until
                // ParticleFinaleTime has passed.
                if (ActivatesLevelEnd)
                {
                    GameManager.Instance.LevelComplete = true;
                }
            }
            else
            {
                // With no Player on that root, a PlayerRagdoll alone still starts the same pull,
                // without the ragdoll-mode and input changes.
                ragdoll = col.transform.root.GetComponentInChildren<PlayerRagdoll>();
                if (ragdoll != null)
                {
                    endTransitionStarted = true;

                    ragdoll.Chest.GetComponent<Rigidbody>().isKinematic = true;
                    ragdoll.LockZPosition = false;
                    ragdollLerpStartPos = ragdoll.Chest.transform.position;

                    EndParticles.gameObject.SetActive(true);

                    MovementEffects.Timing.StartProcess(CurveSoundParameter("End", EndTimeVsEndParam));

                    if (ActivatesLevelEnd)
                    {
                        GameManager.Instance.LevelComplete = true;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Steps the named FMOD parameter along the curve once per frame under MovementEffects.Timing,
    /// until the curve's duration has elapsed.
    /// </summary>
    IEnumerator<float> CurveSoundParameter(string paramName, AnimationCurve curve)
    {
        // Clears a flag that Reset may have left set with no sweep running; otherwise that stale
        // true would stop this new sweep on its first frame.
        interruptSoundParameterCurving = false;

        float curveDuration = curve.Duration();
        float timeElapsed = 0;

        while (timeElapsed / curveDuration < 1)
        {
            timeElapsed += Time.deltaTime;
            audioEmitter.SetParameter(paramName, curve.Evaluate(timeElapsed));

            // Reset raises this flag, and the sweep then restores the emitter and ends instead of
            // writing End again.
            if (interruptSoundParameterCurving)
            {
                interruptSoundParameterCurving = false;

                ResetAudioEmitter();
                break;
            }

            yield return 0;
        }
    }

    void OnDestroy()
    {
        audioEmitter.Stop();
    }

    /// <summary>
    /// Restarts the looping emitter with the saved sound volume times MasterVolume and the pitch and
    /// End parameters at zero.
    /// </summary>
    void ResetAudioEmitter()
    {
        audioEmitter.Stop();
        audioEmitter.SetParameter("Volume", PlayerPrefs.GetFloat("soundvolume") * MasterVolume);
        audioEmitter.SetParameter("Parameter 1", 0);
        audioEmitter.SetParameter("End", 0);
        audioEmitter.Play();
    }


}
