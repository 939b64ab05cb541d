using System;
using System.Collections.Generic;
using System.Threading;
using Jalmemex.AdvancedPackageManager;
using TALMEDOR.Uplink;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Plays the host's part for the launcher scene: builds its objects, sets the serialized fields
/// from "--name value" arguments and runs frames on the Unity stand-in until the launcher quits.
/// Feedback text changes, Debug lines, prompts, popups and opened URLs go to standard output;
/// standard input lines answer the prompts (see <see cref="ConsoleHost"/>).
///
/// Example (the package manager reads JALMEMEX_HOME and JALMEMEX_SERVER, see its config file):
///   printf 'ConfirmPackageUpdate()\n' | dotnet run --project examples/Launcher -- \
///       --versionUrl http://127.0.0.1:5080/version --packageName demo-app --selectedRepository HTTP \
///       --version 1.0.0.0
/// </summary>
public static class Program
{
    private const string Usage =
        "usage: Launcher --versionUrl URL --packageName NAME [--launcherPackageName NAME]\n" +
        "                [--selectedRepository FILE|HTTP] [--version A.B.C.D] [--enableEscapeHatch true|false]";

    public static int Main(string[] args)
    {
        Dictionary<string, string> options = new Dictionary<string, string>();
        for (int i = 0; i < args.Length; i += 2)
        {
            if (!args[i].StartsWith("--") || i + 1 == args.Length)
            {
                Console.Error.WriteLine(Usage);
                return 2;
            }
            options[args[i].Substring(2)] = args[i + 1];
        }
        if (!options.ContainsKey("versionUrl") || !options.ContainsKey("packageName"))
        {
            Console.Error.WriteLine(Usage);
            return 2;
        }

        var bootstrapper = new Bootstrapper
        {
            versionUrl = options["versionUrl"],
            packageName = options["packageName"],
            feedbackText = new TMP_Text(),
            packageUpdateText = new TMP_Text(),
            systemUpdateText = new TMP_Text(),
            versionText = new TMP_Text(),
            systemUpdatePrompt = Hidden(),
            packageUpdatePrompt = Hidden(),
            skipButton = Hidden(),
            loadingBarRectTransform = new RectTransform { localScale = new Vector3(0f, 1f, 1f) },
            packageStarter = new PackageStarter()
        };
        if (options.TryGetValue("launcherPackageName", out string launcherPackageName))
        {
            bootstrapper.launcherPackageName = launcherPackageName;
        }
        if (options.TryGetValue("selectedRepository", out string repository))
        {
            bootstrapper.selectedRepository = (AdvancedPackageManagerFacadeConfig.RepositoryType)Enum.Parse(
                typeof(AdvancedPackageManagerFacadeConfig.RepositoryType), repository);
        }
        if (options.TryGetValue("enableEscapeHatch", out string enableEscapeHatch))
        {
            bootstrapper.enableEscapeHatch = bool.Parse(enableEscapeHatch);
        }
        if (options.TryGetValue("version", out string version))
        {
            Application.version = version;
        }

        var resultVisual = new AdvancedPackageManagerResultVisual
        {
            title = new Text(),
            message = new Text(),
            closeButton = Hidden(),
            popup = Hidden()
        };

        Debug.Logged += (type, message) => Console.WriteLine("[" + type + "] " + message);
        Application.URLOpened += url => Console.WriteLine("[OpenURL] " + url);
        bootstrapper.feedbackText.TextChanged += text => Console.WriteLine("[feedback] " + text);

        var host = new ConsoleHost(bootstrapper, resultVisual);
        new Thread(host.ReadInput) { IsBackground = true }.Start();

        // The host script goes last so it sees each frame's changes made by the scene's scripts.
        Player.Run(bootstrapper, bootstrapper.packageStarter, resultVisual, host);
        return 0;
    }

    private static GameObject Hidden()
    {
        var gameObject = new GameObject();
        gameObject.SetActive(false);
        return gameObject;
    }
}
