// The start: does the engine's part and no more. It registers the two scenes with the engine
// stand-in, loads the splash scene (0), runs frames until the preload scene's GameManager has
// started, then reads the player's commands (see Commands) until "quit" or the end of the input.
//
// Entries for tests:
//   Boot.RegisterScenes()   registers scene 0 (splash) and scene 1 (preload)
//   Boot.Start()            RegisterScenes, LoadScene(0), frames of Boot.FrameTime until loaded
//   Commands.Execute(line)  runs one command and returns what it prints
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Threading;
using UnityEngine;
using UnityEngine.SceneManagement;

public static class Boot
{
    /// <summary>
    /// Game time of one frame when frames do not follow the clock: 30 frames a second.
    /// </summary>
    public const float FrameTime = 1f / 30f;

    static Stopwatch clock;
    static double lastFrame;

    public static void RegisterScenes()
    {
        Commands.Quit = false;
        EngineHost.RegisterScene(0, () => new GameObject("Splash").AddComponent<SplashScene>());
        EngineHost.RegisterScene(DDOL.SceneBuildIndex_preload, PreloadScene.Build);
    }

    /// <summary>
    /// Registers the scenes, loads scene 0 and runs frames until GameManager has started (the main
    /// menu is up). Frames are FrameTime long, or follow the clock when followClock is set. False
    /// when it has not loaded within maxSeconds of game time.
    /// </summary>
    public static bool Start(bool followClock = false, float maxSeconds = 30f)
    {
        RegisterScenes();
        SceneManager.LoadScene(0);
        float elapsed = 0f;
        while (!IsLoaded() && elapsed < maxSeconds)
        {
            elapsed += followClock ? RunFrameFollowingClock() : RunFrame();
        }
        return IsLoaded();
    }

    public static bool IsLoaded()
    {
        return PreloadScene.GameManager != null && PreloadScene.GameManager.GameStateManager != null;
    }

    public static float RunFrame()
    {
        EngineHost.RunFrame(FrameTime);
        return FrameTime;
    }

    /// <summary>
    /// Waits for the next frame time (30 a second), then runs a frame: as long as the real time
    /// since the last one (at most 0.1 s), or FrameTime long when fixedStep is set.
    /// </summary>
    public static float RunFrameFollowingClock(bool fixedStep = false)
    {
        if (clock == null)
        {
            clock = Stopwatch.StartNew();
        }
        double wait = lastFrame + FrameTime - clock.Elapsed.TotalSeconds;
        if (wait > 0)
        {
            Thread.Sleep(TimeSpan.FromSeconds(wait));
        }
        double now = clock.Elapsed.TotalSeconds;
        float dt = fixedStep ? FrameTime : (float)Math.Min(now - lastFrame, 0.1);
        lastFrame = now;
        EngineHost.RunFrame(dt);
        return dt;
    }
}

public static class Program
{
    public static int Main(string[] args)
    {
        Console.WriteLine(Commands.Help);
        if (!Boot.Start(true))
        {
            Console.WriteLine("The game did not load.");
            return 1;
        }
        if (Console.IsInputRedirected)
        {
            // Piped commands run one after another; frames run only when a command asks for them
            string line;
            while (!Commands.Quit && (line = Console.ReadLine()) != null)
            {
                Console.WriteLine("> " + line);
                Write(Commands.Execute(line));
            }
            return 0;
        }

        // At a terminal the frames keep following the clock while the player types
        ConcurrentQueue<string> lines = new ConcurrentQueue<string>();
        Thread reader = new Thread(() =>
        {
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                lines.Enqueue(line);
            }
            lines.Enqueue(null);
        });
        reader.IsBackground = true;
        reader.Start();
        while (!Commands.Quit)
        {
            string line;
            if (lines.TryDequeue(out line))
            {
                if (line == null)
                {
                    break;
                }
                Write(Commands.Execute(line));
            }
            else
            {
                Boot.RunFrameFollowingClock();
            }
        }
        return 0;
    }

    static void Write(string text)
    {
        if (text.Length > 0)
        {
            Console.Write(text);
        }
    }
}
