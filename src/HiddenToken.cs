/*
 * Hidden pickup: once a live player touches it, it plays particles and a sound, then spins and
 * scales by curves over time. After EndTime seconds it hides its model and tells GameManager to
 * award the token. Found and TimeSinceFound drive the animation, and completed makes the award
 * happen once per pickup; Reset, called from GameManager's RestartGame, returns it to the unfound
 * state.
 */
using UnityEngine;

public class HiddenToken : MonoBehaviour {
    public bool Found;

    [SerializeField] private GameObject CarrotModel;
    [SerializeField] private GameObject FoundParticles;
    [SerializeField] private AudioClip SE_Pickup;

    [Header("Movement")]
    [SerializeField]
    private AnimationCurve RotRateVsTimeSinceFound;
    [SerializeField] private AnimationCurve ScaleVsTimeSinceFound;
    private AudioSource audioSource;
    private float TimeSinceFound = 0f;
    [SerializeField] private float volume = 1f;

    [Header("Ending")]
    [SerializeField] private float EndTime = 1.5f;
    private bool completed;

    void Start() {
        audioSource = GetComponent<AudioSource>();
    }

    void Update() {
        if (Found) {
            TimeSinceFound += Time.deltaTime;
        }
        else {
            // Clearing completed here, rather than in Reset, is what lets a reset token award
            // again on its next pickup.
            TimeSinceFound = 0f;
            completed = false;
        }

        // Rotate this object around it's center
        transform.Rotate(Vector3.up, RotRateVsTimeSinceFound.Evaluate(TimeSinceFound) * Time.deltaTime);

        // Scale this object down over a given time
        transform.localScale = Vector3.one * ScaleVsTimeSinceFound.Evaluate(TimeSinceFound);


        // With the default EndTime of 1.5, the award fires on the first frame that TimeSinceFound
        // reaches 1.5 s.
        if (TimeSinceFound >= EndTime) {
            CarrotModel.SetActive(false);
            if (!completed) {
                completed = true;
                GameManager.Instance.AwardHiddenToken();
            }
        }
        else {
            CarrotModel.SetActive(true);
        }
    }

    void OnTriggerEnter(Collider col) {
        if (Found) return;

        // Searches from the collider's root downwards, so a hit on any child collider of the
        // player counts.
        Player player = col.transform.root.GetComponentInChildren<Player>();
        if (player != null && player.Alive) {
            Found = true;
            FoundParticles.SetActive(true);
            audioSource.PlayOneShot(SE_Pickup, volume);
        }
    }

    public void Reset() {
        Found = false;
        FoundParticles.SetActive(false);
        TimeSinceFound = 0f;
        CarrotModel.SetActive(true);
    }
}
