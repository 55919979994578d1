/*
 * Toggles background music on the AudioSource on this object and stores the choice in PlayerPrefs
 * under "background" as 1 or 0. Start reads the saved value, defaulting to off and saving that on
 * first run, then applies it; SwitchMusic flips the state, applies it and saves.
 */
using UnityEngine;
using UnityEngine.UI;
using MEC;

namespace TwoWorldsProject
{
    public class UIBackgroundMusicController : MonoBehaviour
    {
        public Sprite musciOnSprite;
        public Sprite musciOffSprite;

        public Image buttonImage;

        AudioSource backAudio;

        bool isPlay;

        private void Start()
        {
            backAudio = GetComponent<AudioSource>();
            if (PlayerPrefs.HasKey("background"))
            {
                isPlay = PlayerPrefs.GetInt("background") == 1;
            }
            else
            {
                isPlay = false;
                SaveToPrefs();
            }
            if (isPlay)
            {
                StartPlay();
            }
            else
            {
                StopPlay();
            }
        }

        void SaveToPrefs()
        {
            // SetInt alone does not write to disk; Unity saves on a normal quit or on
            // PlayerPrefs.Save.
            PlayerPrefs.SetInt("background", isPlay ? 1 : 0);
        }

        public void SwitchMusic()
        {
            isPlay = !isPlay;
            if (isPlay)
            {
                StartPlay();
            }
            else
            {
                StopPlay();
            }
            SaveToPrefs();
        }

        public void StopPlay()
        {
            backAudio.Stop();
            // The button sprite always matches the state just applied.
            buttonImage.sprite = musciOffSprite;
        }

        public void StartPlay()
        {
            backAudio.Play();
            buttonImage.sprite = musciOnSprite;
        }
    }
}
