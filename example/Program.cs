using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Does the host's part on the engine stand-in: loads the scene named by the first argument
/// (default "Menu"), runs one frame per line of standard input with the keys named on it held
/// (KeyCode names such as "D UpArrow"), then prints every active Text.
/// The data folder is GAME_DATA_DIR, or SaveData in the working directory.
/// </summary>
public static class Program
{
    public static int Main(string[] args)
    {
        Host.SetDataFolder(Environment.GetEnvironmentVariable("GAME_DATA_DIR") ?? Path.Combine(Directory.GetCurrentDirectory(), "SaveData"));
        Scenes.Register();
        Host.LoadScene(args.Length > 0 ? args[0] : "Menu");

        string line;
        while ((line = Console.ReadLine()) != null)
        {
            Host.RunFrame(line.Split(' ', StringSplitOptions.RemoveEmptyEntries).Select(Enum.Parse<KeyCode>).ToArray());
        }

        foreach (Text text in UnityEngine.Object.FindObjectsOfType<Text>())
        {
            Console.WriteLine(text.name + ": " + text.text);
        }
        return 0;
    }
}
