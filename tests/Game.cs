// The scene of the example, started as the phone would start it, for each test: a fresh prefs file,
// the stand-in servers, the player loop run until the menu is up.
using System;
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class Game : IDisposable
{
    public Scene scene;
    public Host host;
    /// <summary>
    /// A new file for each Game, so no test sees another's save. Start reuses it for a second run.
    /// </summary>
    public string prefsFile = Path.Combine(Path.GetTempPath(), "ww-test-" + Guid.NewGuid().ToString("N") + ".prefs");

    public Game()
    {
        PlayerPrefs.FilePath = prefsFile;
        // A fixed seed gives every test the same boards.
        UnityEngine.Random.seed = 1;
        Start();
    }

    /// Starts the game (again, on the same prefs file, as a second run of the example would).
    public void Start()
    {
        Program.StartServers();
        FlurryAgent.Calls.Clear();
        Application.OpenedURLs.Clear();
        scene = Scene.Build();
        host = new Host(scene);
        host.Wait(2f);
    }

    /// Leaves the game as the phone does when it is closed.
    public void Quit()
    {
        Engine.Broadcast("OnApplicationQuit", null);
    }

    /// Fails the test when a script threw (the engine logs it and goes on, as Unity does).
    public void Dispose()
    {
        // Deleted first, so the file is removed even when the assertion below fails.
        File.Delete(prefsFile);
        Assert.Empty(Engine.Errors);
    }
}
