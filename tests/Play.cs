using System.IO;
using System.Linq;
using TMPro;
using UnityEngine;
using Xunit;

// The engine's state is static, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Starts the game as the start does, on a fresh engine with its own data folder.</summary>
public static class Play
{
    public static Commands Start(bool mobile = false, string dataPath = null)
    {
        Engine.Reset();
        UnloadBadWords();
        Application.persistentDataPath = dataPath ?? Directory.CreateTempSubdirectory().FullName;
        return Scenes.Start(mobile);
    }

    /// <summary>The bad-word list counts as not yet loaded (the filter loads once per run).</summary>
    public static void UnloadBadWords()
    {
        foreach (string loaded in new[] { "remoteLoaded", "remoteLoadFailed" })
            typeof(ProfanityFilter).GetField(loaded, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, false);
    }

    public static void Do(this Commands commands, params string[] lines)
    {
        foreach (string line in lines) commands.Run(line);
    }

    public static T Find<T>(string name) where T : Component => Engine.All<T>().First(c => c.name == name);

    public static bool Shown(string name) => Engine.All<Transform>().Any(t => t.name == name);

    public static string Text(string name) => Find<TMP_Text>(name).text;

    public static bool Playing(string clip) => Engine.All<AudioSource>().Any(s => s.playingClips.Contains(clip));

    /// <summary>Runs frames until the condition holds, for at most the given seconds.</summary>
    public static bool Until(System.Func<bool> condition, float seconds = 5f)
    {
        for (float t = 0f; !condition() && t < seconds; t += Engine.FrameTime) Engine.Frame();
        return condition();
    }
}

public static class Peek
{
    /// <summary>A serialized or private field, as the inspector would show it.</summary>
    public static T Field<T>(object target, string name) => (T)Scenes.FieldOf(target, name).GetValue(target);

    public static T Await<T>(System.Threading.Tasks.Task<T> task)
    {
        Play.Until(() => task.IsCompleted);
        return task.Result;
    }

    public static string Selected() => UnityEngine.EventSystems.EventSystem.current.currentSelectedGameObject?.name;

    public static int Bubbles(string system) => Play.Find<ParticleSystem>(system).particleCount;
}
