/*
 * Runs the tutorial scene. On wake it enables physics simulation, starts music id 0, fades out the
 * load screen, and gives the popup UI references to the TutorialManager. LevelCompleted and
 * LevelFailed share the hasFinished flag, so only the first of them takes effect until Retry
 * clears it. Each of them fades the music out in a coroutine and plays the matching effect for
 * audio id 0. Pause and Unpause set Time.timeScale alongside the music and banner calls, and
 * GoBack unpauses before loading the GlassUI scene.
 */
using System.Collections;
using MoreMountains.NiceVibrations;
using TalbeNix.GlassUI;
using TalbeNix.GlassUI.Custom;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.EnhancedTouch;
using UnityEngine.SceneManagement;
using Input = UnityEngine.Input;

public class TutorialEvents : MonoBehaviour
{
    public Player player;

    public UnityEvent onFail;
    public UnityEvent onWin;
    
    public TutorialManager tutorialManager;
    public Showable tutorialPopup;
    public TextMeshProUGUI tutorialPopupTitle;
    public TextMeshProUGUI tutorialPopupText;
    
    
    bool hasFinished = false;

    Coroutine musicFade;

    public GameObject loadScreen;
    public CanvasGroup loadScreenCanvasGroup;
    
    void Awake()
    {
        Physics.autoSimulation = true;
        Application.targetFrameRate = 300;
        PlayMusic();
        StartCoroutine(FadeOutTitle(1.5f, 0.5f));

        // TutorialManager uses these three references in ShowSegment and its popup methods, so
        // they have to be set before any trigger fires.
        tutorialManager.popup = tutorialPopup;
        tutorialManager.popupTitle = tutorialPopupTitle;
        tutorialManager.popupText = tutorialPopupText;
    }

    public void PlayMusic()
    {
        // A running fade is stopped first, so it can't keep lowering the volume or call StopMusic
        // on the newly started track.
        if (musicFade != null) StopCoroutine(musicFade);
        AudioManager.Instance.StopMusic();
        AudioManager.Instance.PlayMusic(0);
    }

    public void LevelCompleted()
    {
        // After a win or a fail, any later win or fail call returns here until Retry resets the
        // flag.
        if (hasFinished) return;
        hasFinished = true;
        onWin.Invoke();
        AdvertManager.Instance.CheckCounterAndShowAd();
        AdvertManager.Instance.ShowBannerAd();
        
        musicFade = StartCoroutine(FadeOutMusic());
        AudioManager.Instance.PlayWinSFX(0);
    }
    public void LevelFailed()
    {
        if (hasFinished) return;
        hasFinished = true;
        onFail.Invoke();

        MMVibrationManager.Haptic(HapticTypes.Failure);

        musicFade = StartCoroutine(FadeOutMusic());
        AudioManager.Instance.PlayLoseSFX(0);
        AdvertManager.Instance.CheckCounterAndShowAd();
    }
    
    public void Pause()
    {
        // A timeScale of 0 freezes Time.time. A FadeOutMusic already running therefore holds its
        // volume until Unpause.
        Time.timeScale = 0;
        AudioManager.Instance.PauseMusic();
        AdvertManager.Instance.ShowBannerAd();
    }
    
    
    public void Unpause()
    {
        Time.timeScale = 1;
        AudioManager.Instance.UnpauseMusic();
        AdvertManager.Instance.HideBannerAd();
    }
    
    public void Retry(bool didWin)
    {
        hasFinished = false;
        AdvertManager.Instance.HideBannerAd();
        player.Retry();
    }

    public void GoBack()
    {
        Unpause();
        // The listener is registered before the scene load, so when GlassUIEvents.OnShow is
        // invoked the level browser's Showable is shown.
        GlassUIEvents.OnShow.AddListener(() =>
        {
            GlassUIEvents.Instance.levelBrowserShowable.Show();
        });
        SceneManager.LoadSceneAsync("GlassUI");
    }
    
    public IEnumerator FadeOutMusic(float duration = 1.0f)
    {
        float timeSinceStartedLerping = Time.time;
        float t = (Time.time - timeSinceStartedLerping) / duration;
        
        float initialMusicVolume = AudioManager.Instance.musicSource.volume;
        
        // Lerp runs from the starting volume to 0 over duration seconds. Starting at 0.8 with a
        // duration of 1, half a second in gives 0.4. The loop ends once the volume is 0.05 or
        // lower.
        while (AudioManager.Instance.musicSource.volume > .05f)
        {
            t = (Time.time - timeSinceStartedLerping) / duration;
            float newValue = Mathf.Lerp(initialMusicVolume, 0, t);
            AudioManager.Instance.musicSource.volume = newValue;
            yield return new WaitForEndOfFrame();
        }
        
        // The volume is forced to exactly 0 before StopMusic. StopMusic calls RefreshSettings,
        // which restores the saved MusicVolume for the next track.
        AudioManager.Instance.musicSource.volume = 0;
        AudioManager.Instance.StopMusic();
    }

    IEnumerator FadeOutTitle(float wait, float duration)
    {
        yield return new WaitForSeconds(wait);
        
        // The blur fade and the alpha loop below run side by side, and the blur fade's callback
        // switches the load screen off.
        BlurManager.Instance.FadeOut(duration, () =>
        {
            loadScreen.SetActive(false);
        });
        
        float timeSinceStartedLerping = Time.time;
        float t = (Time.time - timeSinceStartedLerping) / duration;
        
        while (loadScreenCanvasGroup.alpha > 0)
        {
            t = (Time.time - timeSinceStartedLerping) / duration;
            // Alpha starts at 0.8 whatever its earlier value was. At 0.25 s of a 0.5 s fade it is
            // 0.4, and Lerp clamps t at 1, so the loop ends at alpha 0.
            float newValue = Mathf.Lerp(0.8f, 0, t);
            loadScreenCanvasGroup.alpha = newValue;
            yield return new WaitForEndOfFrame();
        }
    }
}
