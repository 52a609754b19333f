/*
 * Fades a full-screen black image in to reveal a scene, or out to black before loading another
 * scene. Each fade runs as a MovementEffects.Timing coroutine that moves the image to the last
 * sibling so it draws over its UI siblings. Awake makes the image opaque black, so a scene opens
 * covered until FadeIn is called.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ScreenFader : MonoBehaviour
{
    [SerializeField]
    Image FadeImage;
    [SerializeField]
    float transitionTimer;

    static ScreenFader _instance;
    public static ScreenFader Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = (ScreenFader)FindObjectOfType(typeof(ScreenFader));
            }

            return _instance;
        }
    }

    void Awake()
    {
        FadeImage = GetComponent<Image>();

        FadeImage.color = Color.black;
    }

    // Use this for initialization
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {

    }

    public void FadeIn(float fadeInDuration)
    {
        MovementEffects.Timing.StartProcess(ScreenFadeIn(fadeInDuration));
    }

    IEnumerator<float> ScreenFadeIn(float fadeInDuration)
    {
        gameObject.transform.SetAsLastSibling();
        // Forcing timeScale to 1 keeps deltaTime advancing, so the fade cannot stall if the game
        // was paused.
        Time.timeScale = 1;
        transitionTimer = 0;
        FadeImage.enabled = true;

        while (transitionTimer <= fadeInDuration)
        {
            transitionTimer += Time.deltaTime;

            FadeImage.color = Color.Lerp(Color.black, new Color(0, 0, 0, 0), Mathf.Clamp01(transitionTimer / fadeInDuration));

            // The image is disabled on the frame the fade finishes, so the clear overlay no longer
            // covers the screen.
            if (transitionTimer >= fadeInDuration)
            {
                FadeImage.enabled = false;
            }

            yield return 0;
        }

        // Sent back to first sibling, so other UI draws over it again.
        gameObject.transform.SetAsFirstSibling();
    }

    public void FadeOutToScene(float fadeStartTime, float fadeOutDuration, string sceneName)
    {
        MovementEffects.Timing.StartProcess(ScreenFadeOutToScene(fadeStartTime, fadeOutDuration, sceneName));
        Debug.LogError("切换场景："+ sceneName );
    }

    IEnumerator<float> ScreenFadeOutToScene(float fadeStartTime, float fadeOutDuration, string sceneName)
    {
        gameObject.transform.SetAsLastSibling();
        Time.timeScale = 1;
        transitionTimer = 0;
        FadeImage.enabled = true;

        yield return 0;

        // Stays clear for fadeStartTime, then darkens over fadeOutDuration. With a start time of
        // 0.5 and a duration of 1, it is half black at 1.0 s, then fully black at 1.5 s when the
        // scene loads.
        while (transitionTimer <= fadeStartTime + fadeOutDuration)
        {
            transitionTimer += Time.deltaTime;

            if (transitionTimer >= fadeStartTime)
            {
                FadeImage.color = Color.Lerp(new Color(0, 0, 0, 0), Color.black, Mathf.Clamp01((transitionTimer - fadeStartTime) / fadeOutDuration));

                if (transitionTimer >= fadeStartTime + fadeOutDuration)
                {
                    FadeImage.color = Color.black;
                    UnityEngine.SceneManagement.SceneManager.LoadScene(sceneName);
                }
            }

            yield return 0;
        }
    }
}
