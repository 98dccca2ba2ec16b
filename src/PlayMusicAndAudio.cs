/*
 * Plays the inspector-set audio name through AudioController when PlaySFX is invoked.
 */
using UnityEngine;

public class PlayMusicAndAudio : MonoBehaviour
{
    [SerializeField] private string audioName;

    public void PlaySFX()
    {
        AudioController.Play(audioName);
    }
}
