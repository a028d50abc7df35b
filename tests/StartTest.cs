using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using Photon.Pun;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Each test starts the program as a user does, on fresh save data, and reads the log and the screen.
public abstract class StartTest : IDisposable
{
    protected readonly List<string> Log = new List<string>();

    protected StartTest()
    {
        Application.streamingAssetsPath = Path.Combine(Path.GetDirectoryName(SourceFile()), "..", "StreamingAssets");
        EngineLoop.Reset();
        PhotonStandIn.Reset();
        Application.persistentDataPath = Directory.CreateTempSubdirectory("start-test").FullName;
        Debug.Logged += Log.Add;
    }

    protected void Boot(string scene = Scenes.TITLE)
    {
        Program.Boot(scene);
    }

    protected void Type(params string[] commands)
    {
        foreach (string command in commands)
        {
            Program.Execute(command);
            EngineLoop.Tick(0f);
        }
    }

    // Starts the title on a first run and steps through the what's-new pages; options, when given, are changed in that
    // sub-menu of the options panel as a user does.
    protected void Title(string subMenu = null, params string[] options)
    {
        Boot();
        Type("wait 9", "press 1", "wait 1", "press 1", "wait 1", "press 1", "wait 1");
        if (options.Length > 0)
        {
            Type("call LocalPlayWebMenu OpenOptionsPanel", "wait 3", "call OptionsMenu " + subMenu, "wait 2");
            Type(options);
            Type("press 0", "wait 2", "press 0", "wait 3");
        }
    }

    protected bool Logged(string text)
    {
        return Log.Exists(line => line.Contains(text));
    }

    private static string SourceFile([CallerFilePath] string path = "")
    {
        return path;
    }

    public void Dispose()
    {
        Debug.Logged -= Log.Add;
        EngineLoop.Reset();
    }
}
