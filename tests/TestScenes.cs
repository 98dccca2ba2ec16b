using System;
using System.IO;
using ExitGames.Client.Photon.LoadBalancing;
using Facebook.Unity;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.SceneManagement;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Starts each test on a fresh engine with its own saved data folder, and launches the game
/// through the host's scene loaders against a fresh game server stand-in.
/// </summary>
public static class TestScenes
{
    static GameServer.Server _server;

    /// <summary>The game server stand-in of the last launch.</summary>
    public static GameServer.Server Server { get { return _server; } }

    public static void ResetEngine()
    {
        string folder = Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(folder);
        Engine.Reset(folder);
        UnityEngine.Random.InitState(1);
        LocalPhotonServer.Reset();
        FB.ResetStandIn();
        StoreSimulator.Reset();
        AudioController.ResetStandIn();
    }

    /// <summary>
    /// A fresh engine, saved data and game server (none when withServer is false), the host's
    /// loaders registered, and scene 0 loaded; a player who played the tutorial goes on to the
    /// main scene.
    /// </summary>
    public static void Launch(bool playedTutorial, bool withServer = true)
    {
        ResetEngine();
        if (_server != null)
        {
            _server.Stop();
            _server = null;
        }
        if (withServer)
        {
            _server = new GameServer.Server();
            Environment.SetEnvironmentVariable("GAME_SERVER", _server.Start());
        }
        else
        {
            Environment.SetEnvironmentVariable("GAME_SERVER", null);
        }
        PlayerPrefs.SetInt("playedTutorial", playedTutorial ? 1 : 0);
        Host.GameScenes.RegisterAll();
        SceneManager.LoadScene(0);
    }

    /// <summary>Runs frames until the named scene is active; false when it never came.</summary>
    public static bool RunUntilScene(string sceneName, int maxFrames = 3000)
    {
        return Engine.RunUntil(() => SceneManager.GetActiveScene().name == sceneName, maxFrames);
    }
}
