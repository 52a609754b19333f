using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Each test starts a new program on a reset engine stand-in with its own data folder, loads the
/// example's scenes and runs frames.
/// </summary>
public abstract class GameTest : IDisposable
{
    readonly string dataFolder = Path.Combine(Path.GetTempPath(), "game-test-" + Guid.NewGuid());

    /// <summary>The game's static fields as a new start of the program has them.</summary>
    static readonly Dictionary<FieldInfo, object> firstValues = typeof(GameManager).Assembly.GetTypes()
        .Where(t => !t.IsGenericTypeDefinition)
        .SelectMany(t => t.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
        .Where(f => !f.IsLiteral && !f.IsInitOnly)
        .ToDictionary(f => f, f => f.GetValue(null));

    protected GameTest() { RestartProgram(); }

    public void Dispose() { Host.Reset(); Directory.Delete(dataFolder, true); }

    /// <summary>A new start of the program: the stand-in and the game's static state are reset; the data folder stays.</summary>
    protected void RestartProgram()
    {
        Host.Reset();
        foreach (KeyValuePair<FieldInfo, object> field in firstValues) field.Key.SetValue(null, field.Value);
        Host.SetDataFolder(dataFolder);
        Scenes.Register();
    }

    protected static void Load(string scene) { Host.LoadScene(scene); }

    protected static void Frames(int count, params KeyCode[] keys)
    {
        for (int i = 0; i < count; i++) Host.RunFrame(keys);
    }

    protected static T Find<T>() where T : UnityEngine.Object { return UnityEngine.Object.FindObjectOfType<T>(); }

    protected static T Get<T>(object target, string field)
    {
        return (T)target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).GetValue(target);
    }

    protected static GameObject Named(string name) { return UnityEngine.Object.FindObjectsOfType<Transform>().First(t => t.name == name).gameObject; }

    protected static bool Active(object target, string field)
    {
        object value = target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).GetValue(target);
        return (value as GameObject ?? ((Component)value).gameObject).activeSelf;
    }

    protected static void AssertAt(RectTransform panel, float x, float y)
    {
        Assert.Equal(x, panel.anchoredPosition.x, 2);
        Assert.Equal(y, panel.anchoredPosition.y, 2);
    }

    protected static string Text(string name) { return UnityEngine.Object.FindObjectsOfType<Text>().First(t => t.name == name).text; }

    protected static string ActiveScene { get { return UnityEngine.SceneManagement.SceneManager.GetActiveScene().name; } }
}
