using System;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Host
{
    /// <summary>
    /// The start: plays Unity's part. Starts the game server stand-in unless GAME_SERVER is set,
    /// registers the scene loaders, loads scene 0 and runs frames until Application.Quit or for
    /// `--frames N`.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            int maxFrames = -1;
            for (int i = 0; i < args.Length - 1; i++)
            {
                if (args[i] == "--frames")
                {
                    maxFrames = int.Parse(args[i + 1]);
                }
            }

            GameServer.Server server = null;
            if (string.IsNullOrEmpty(Engine.Setting("GAME_SERVER", null)))
            {
                server = new GameServer.Server();
                string url = server.Start();
                Environment.SetEnvironmentVariable("GAME_SERVER", url);
            }

            GameScenes.RegisterAll();
            SceneManager.LoadScene(0);

            int frames = 0;
            string scene = null;
            while (!Engine.QuitRequested && (maxFrames < 0 || frames < maxFrames))
            {
                Engine.Frame();
                frames++;
                if (SceneManager.GetActiveScene().name != scene)
                {
                    scene = SceneManager.GetActiveScene().name;
                    Console.WriteLine("[Scene] " + scene);
                }
            }
            server?.Stop();
            return 0;
        }
    }
}
