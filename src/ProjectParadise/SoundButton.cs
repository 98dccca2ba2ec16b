/*
 * Shows and applies the stored sound setting on a UI button. The button swaps its sprite, sets the
 * Music and SFX category volumes, starts or stops the scene's music and logs an analytics event.
 * Only the main and gameplay scenes react; in any other scene CheckSound changes nothing.
 */
using ProjectParadise;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

namespace ProjectParadise
{
public class SoundButton : MonoBehaviour {

    [SerializeField]
    private Sprite audioOn;

    [SerializeField]
    private Sprite audioOff;
	
	void Start () {
		
	}

    public void CheckSound()
    {
        if (Database.Instance.CheckSoundState())
        {
            if ("01_Main_Scene" == (SceneManager.GetActiveScene().name))
            {
                GetComponent<Image>().sprite = audioOn;
                // On means Music at 0.75 and SFX at full volume; off mutes both to 0.
                AudioController.SetCategoryVolume("Music", 0.75f);
                AudioController.SetCategoryVolume("SFX", 1f);
                AudioController.PlayMusic("162_full_boss-move_0144");
                Prime31.FlurryAnalytics.logEvent("[initial screen] Sound On");

            }
        }

        else
        {
            if ("01_Main_Scene" == (SceneManager.GetActiveScene().name))
            {
                GetComponent<Image>().sprite = audioOff;
                AudioController.SetCategoryVolume("Music", 0f);
                AudioController.SetCategoryVolume("SFX", 0f);
                AudioController.StopMusic();
                Prime31.FlurryAnalytics.logEvent("[initial screen] Sound Off");
            }
        }

        if (Database.Instance.CheckSoundState())
        {
            // Unlike the main-scene branch, this branch stops the current music before raising the
            // volumes and starting its own track.
            if ("02_Gameplay_Scene" == (SceneManager.GetActiveScene().name))
            {

                GetComponent<Image>().sprite = audioOn;

                AudioController.StopMusic();
                AudioController.SetCategoryVolume("Music", 0.75f);
                AudioController.SetCategoryVolume("SFX", 1f);
                AudioController.PlayMusic("170_full_wise-planning_0157");
                Prime31.FlurryAnalytics.logEvent("[initial screen] Sound On");

            }
        }

        else if ("02_Gameplay_Scene" == (SceneManager.GetActiveScene().name))
        {
            GetComponent<Image>().sprite = audioOff;
            AudioController.SetCategoryVolume("Music", 0f);
            AudioController.SetCategoryVolume("SFX", 0f);
            AudioController.StopMusic();
            Prime31.FlurryAnalytics.logEvent("[initial screen] Sound Off");
        }
    }

    public void ChangeSound()
    {
        // The toggle must come first: CheckSound reads the stored state, so calling it afterwards
        // makes the button and audio match the new setting.
        Database.Instance.ChangeSound();
        CheckSound();
	}
}
}
