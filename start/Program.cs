using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using Object = UnityEngine.Object;

// The start: does the engine's part (loads a scene, runs the player loop) and turns typed commands into what a person does.
public static class Program
{
    public static int Main(string[] args)
    {
        Application.persistentDataPath = Option(ref args, "--data") ?? Application.persistentDataPath;
        Scenes.BotToken = Option(ref args, "--bot-token") ?? Scenes.BotToken;
        Boot(args.Length > 0 ? args[0] : Scenes.TITLE);

        var commands = new BlockingCollection<string>();
        var reader = new Thread(() =>
        {
            string line;
            while ((line = Console.In.ReadLine()) != null)
            {
                commands.Add(line);
            }
            commands.CompleteAdding();
        }) { IsBackground = true };
        reader.Start();

        var clock = Stopwatch.StartNew();
        while (!Application.isQuitting)
        {
            if (commands.TryTake(out string command, 15))
            {
                Console.WriteLine("> " + command);
                Execute(command);
            }
            else if (commands.IsCompleted)
            {
                break;
            }
            float elapsed = (float)clock.Elapsed.TotalSeconds;
            clock.Restart();
            EngineLoop.Tick(Math.Min(elapsed, 0.1f));
        }
        return 0;
    }

    private static string Option(ref string[] args, string name)
    {
        int at = Array.IndexOf(args, name);
        if (at < 0)
        {
            return null;
        }
        string value = args[at + 1];
        args = args.Where((_, i) => i != at && i != at + 1).ToArray();
        return value;
    }

    public static void Boot(string scene)
    {
        Scenes.Register();
        SceneManager.LoadScene(scene);
        EngineLoop.Tick(0f);
    }

    public static void Execute(string line)
    {
        string[] words = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 0)
        {
            return;
        }
        string rest = words.Length > 1 ? line.Trim().Substring(line.Trim().IndexOf(' ') + 1) : "";
        try
        {
            switch (words[0])
            {
                case "call":
                    Call(words[1], words[2], words.Skip(3).ToArray());
                    break;
                case "press":
                    Press(words[1]);
                    break;
                case "key":
                    Input.PressKey(Enum.Parse<KeyCode>(words[1], true));
                    break;
                case "wait":
                    EngineLoop.Run(float.Parse(words[1], System.Globalization.CultureInfo.InvariantCulture));
                    break;
                case "screen":
                    Console.WriteLine(Screen());
                    break;
                case "quit":
                    Application.Quit();
                    break;
                default:
                    if (!Phones.Execute(words, rest))
                    {
                        Console.WriteLine("unknown command: " + words[0]);
                    }
                    break;
            }
        }
        catch (Exception e)
        {
            Console.WriteLine("command failed: " + (e.InnerException ?? e).Message);
        }
    }

    // The renderer's stand-in: the texts and the visible images' sprites of every active object, by its path in the hierarchy.
    public static string Screen()
    {
        var lines = Object.FindObjectsOfType<UnityEngine.UI.Graphic>()
            .Where(g => g.isActiveAndEnabled)
            .Select(g => (g, text: g is TMP_Text t ? t.text : g is UnityEngine.UI.Image i && i.sprite && i.color.a > 0f ? $"[image {i.sprite.name}]" : null))
            .Where(x => !string.IsNullOrEmpty(x.text))
            .Select(x => $"{Path(x.g.transform)}: {x.text}");
        return string.Join(Environment.NewLine, lines);
    }

    private static string Path(Transform t)
    {
        return t.parent == null ? t.name : Path(t.parent) + "/" + t.name;
    }

    private static void Press(string button)
    {
        FieldInfo constant = typeof(InputDeviceManager).GetField(button, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static);
        Rewired.Player.Press(constant != null ? System.Convert.ToInt32(constant.GetValue(null)) : int.Parse(button));
    }

    private static void Call(string objectName, string methodName, string[] args)
    {
        Component[] shown = Object.FindObjectsOfType<Component>(true).OrderBy(c => !c.gameObject.activeInHierarchy).ToArray();
        Component target = shown
            .FirstOrDefault(c => c.GetType().Name == objectName && c.GetType().GetMethods(Flags).Any(m => m.Name == methodName))
            ?? shown.OfType<MonoBehaviour>()
            .FirstOrDefault(c => (c.name == objectName || Path(c.transform).EndsWith("/" + objectName)) && c.GetType().GetMethods(Flags).Any(m => m.Name == methodName));
        if (target == null)
        {
            Console.WriteLine($"no object {objectName} with {methodName}");
            return;
        }
        MethodInfo method = target.GetType().GetMethods(Flags).Where(m => m.Name == methodName).OrderBy(m => m.GetParameters().Length < args.Length).First();
        ParameterInfo[] parameters = method.GetParameters();
        if (args.Length > parameters.Length && parameters.Length > 0)
        {
            args = args.Take(parameters.Length - 1).Append(string.Join(" ", args.Skip(parameters.Length - 1))).ToArray();
        }
        object[] values = parameters.Select((p, i) => i < args.Length ? Convert(args[i], p.ParameterType) : p.HasDefaultValue ? p.DefaultValue : null).ToArray();
        object result = method.Invoke(target, values);
        if (result is System.Collections.IEnumerator routine && target is MonoBehaviour behaviour)
        {
            behaviour.StartCoroutine(routine);
        }
    }

    private const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

    private static object Convert(string text, Type type)
    {
        if (type.IsEnum)
        {
            return Enum.Parse(type, text, true);
        }
        Type underlying = Nullable.GetUnderlyingType(type) ?? type;
        return underlying == typeof(string) ? text : System.Convert.ChangeType(text, underlying, System.Globalization.CultureInfo.InvariantCulture);
    }
}
