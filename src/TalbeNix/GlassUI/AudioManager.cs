/*
 * Keeps one shared AudioManager that plays UI, music and sound-effect clips through three audio
 * sources. Music and win/lose effects are chosen from ResourceManager.Audios by id. Volumes are
 * read from PlayerPrefs whenever RefreshSettings runs, and the music methods call it. Instance is
 * set in Awake, so other scripts can reach it only after this component has woken.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.Audio;

namespace TalbeNix.GlassUI
{
    public class AudioManager : MonoBehaviour
    {
        public static AudioManager Instance;
        
        [Header("UI")]
        public AudioSource uiSource;
        public AudioClip[] uiHoverClips;
        public AudioClip[] uiPressClips;
        
        [HideInInspector]
        public AudioSource musicSource;
        [HideInInspector]
        public AudioSource sfxSource;
        public AudioClip gemSfx;

        void Awake()
        {
            // A second instance destroys its own GameObject. The rest of Awake, including the loop
            // setting, still runs on it before it is removed.
            if (Instance == null)
            {
                Instance = this;
            }
            else if(Instance != this)
            {
                Destroy(this.gameObject);
            }

            musicSource.loop = true;
        }

        public void PlayUIHover()
        {
            // GetRandomElement returns null for an empty clip array.
            uiSource.PlayOneShot(uiHoverClips.GetRandomElement());
        }
        
        public void PlayUIPress()
        {
            uiSource.PlayOneShot(uiPressClips.GetRandomElement());
        }

        public void PlayMusic(int audioID)
        {
            RefreshSettings();
            // This takes the first Audios entry with a matching id, so any later entry with the
            // same id is never used.
            musicSource.clip = ResourceManager.Audios.Where((a) => a.id == audioID).FirstOrDefault().music;
            musicSource.Play();
        }

        public void StopMusic()
        {
            musicSource.Stop();
            RefreshSettings();
        }
        
        public void PauseMusic()
        {
            musicSource.Pause();
            RefreshSettings();
        }
        
        public void UnpauseMusic()
        {
            musicSource.UnPause();
            RefreshSettings();
        }

        public void SetMusicTempo(float multiplier)
        {
            // AudioSource pitch changes playback speed and pitch together: 1 is normal, and 1.5
            // plays half again as fast.
            musicSource.pitch = multiplier;
        }
        
        public void PlayWinSFX(int audioID)
        {
            sfxSource.PlayOneShot(ResourceManager.Audios.Where((a) => a.id == audioID).FirstOrDefault().winSfx);
        }
        
        public void PlayLoseSFX(int audioID)
        {
            sfxSource.PlayOneShot(ResourceManager.Audios.Where((a) => a.id == audioID).FirstOrDefault().loseSfx);
        }

        public void PlayGemSFX()
        {
            sfxSource.PlayOneShot(gemSfx);
        }

        public void RefreshSettings()
        {
            // PlayerPrefs.GetFloat returns 0 for a key that was never saved, so an unset volume
            // plays silently.
            uiSource.volume = PlayerPrefs.GetFloat("UIVolume");
            musicSource.volume = PlayerPrefs.GetFloat("MusicVolume");
            sfxSource.volume = PlayerPrefs.GetFloat("SFXVolume");
        }
    }
}
