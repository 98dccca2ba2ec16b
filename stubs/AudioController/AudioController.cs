// Stands in for ClockStone Audio Toolkit's AudioController (global namespace).
// Plain stand-in: no sound. It remembers category volumes, the music track and the sounds started.
using System.Collections.Generic;
using UnityEngine;

/// <summary>Sound front door: play by audio id, music, category volumes. Nothing is heard.</summary>
public class AudioController : MonoBehaviour
{
    private static readonly Dictionary<string, float> _categoryVolumes = new Dictionary<string, float>();
    private static readonly HashSet<string> _playing = new HashSet<string>();
    private static string _music;

    /// <summary>Starts a sound; it counts as playing until Stop(audioID).</summary>
    public static void Play(string audioID)
    {
        _playing.Add(audioID);
    }

    public static void Play(string audioID, bool playWithoutAudioObject)
    {
        Play(audioID);
    }

    public static void Play(string audioID, float volume, float delay = 0f, float startTime = 0f)
    {
        Play(audioID);
    }

    /// <summary>Starts a music track in place of the current one.</summary>
    public static void PlayMusic(string audioID)
    {
        StopMusic();
        _music = audioID;
        _playing.Add(audioID);
    }

    public static void StopMusic()
    {
        if (_music != null)
        {
            _playing.Remove(_music);
            _music = null;
        }
    }

    public static void Stop(string audioID)
    {
        _playing.Remove(audioID);
        if (_music == audioID)
        {
            _music = null;
        }
    }

    /// <summary>True for the current music and for sounds started and not stopped.</summary>
    public static bool IsPlaying(string audioID)
    {
        return _playing.Contains(audioID);
    }

    public static void SetCategoryVolume(string name, float volume)
    {
        _categoryVolumes[name] = volume;
    }

    /// <summary>Not Audio Toolkit API (test hook): nothing playing, every volume back to 1.</summary>
    public static void ResetStandIn()
    {
        _categoryVolumes.Clear();
        _playing.Clear();
        _music = null;
    }

    /// <summary>The volume last set for the category, 1 when never set.</summary>
    public static float GetCategoryVolume(string name)
    {
        return _categoryVolumes.TryGetValue(name, out float volume) ? volume : 1f;
    }
}
