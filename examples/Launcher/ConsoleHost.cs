using System;
using System.Collections.Concurrent;
using TALMEDOR.Uplink;
using UnityEngine;

/// <summary>
/// Host-side script standing in for the user at the screen. Standard input is read on a
/// background thread; each line is one click or key press: "ConfirmSystemUpdate(true)",
/// "ConfirmSystemUpdate(false)", "ConfirmPackageUpdate()" or "Tab". Lines are taken one per
/// frame and only while an update prompt is shown, so a script can list its answers up front.
///
/// Stop rule: the run ends when the launcher calls Application.Quit, or once standard input has
/// been closed and either no coroutine is left running (the launcher flow has ended) or a prompt
/// is shown with no line left to answer it. A request the server never answers keeps it running.
/// </summary>
public class ConsoleHost : MonoBehaviour
{
    private readonly ConcurrentQueue<string> lines = new ConcurrentQueue<string>();
    private volatile bool inputClosed;

    private readonly Bootstrapper bootstrapper;
    private readonly AdvancedPackageManagerResultVisual resultVisual;

    private bool systemUpdateShown;
    private bool packageUpdateShown;
    private bool skipButtonShown;
    private bool popupShown;

    public ConsoleHost(Bootstrapper bootstrapper, AdvancedPackageManagerResultVisual resultVisual)
    {
        this.bootstrapper = bootstrapper;
        this.resultVisual = resultVisual;
    }

    public void ReadInput()
    {
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            if (line.Trim().Length > 0)
            {
                lines.Enqueue(line.Trim());
            }
        }
        inputClosed = true;
    }

    void Update()
    {
        systemUpdateShown = Report(bootstrapper.systemUpdatePrompt, systemUpdateShown,
            "[prompt] Launcher update available: ConfirmSystemUpdate(true) or ConfirmSystemUpdate(false)");
        packageUpdateShown = Report(bootstrapper.packageUpdatePrompt, packageUpdateShown,
            "[prompt] " + bootstrapper.packageUpdateText.text + " ConfirmPackageUpdate()");
        skipButtonShown = Report(bootstrapper.skipButton, skipButtonShown,
            "[prompt] " + bootstrapper.systemUpdateText.text.Replace("\n", " ") + " (skip: ConfirmSystemUpdate(false))");
        popupShown = Report(resultVisual.popup, popupShown,
            "[popup] " + resultVisual.title.text + ": " + resultVisual.message.text);

        if (Prompting() && lines.TryDequeue(out string line))
        {
            Console.WriteLine("> " + line);
            Handle(line);
        }
        else if (inputClosed && (Player.RunningCoroutines == 0 || (Prompting() && lines.IsEmpty)))
        {
            Console.WriteLine("[host] Input ended, stopping");
            Player.Stop();
        }
    }

    private bool Prompting()
    {
        return bootstrapper.systemUpdatePrompt.activeSelf || bootstrapper.packageUpdatePrompt.activeSelf;
    }

    private void Handle(string line)
    {
        switch (line)
        {
            case "ConfirmSystemUpdate(true)":
                bootstrapper.ConfirmSystemUpdate(true);
                break;
            case "ConfirmSystemUpdate(false)":
                bootstrapper.ConfirmSystemUpdate(false);
                break;
            case "ConfirmPackageUpdate()":
                bootstrapper.ConfirmPackageUpdate();
                break;
            case "Tab":
                Input.PressKey(KeyCode.Tab);
                break;
            default:
                Console.WriteLine("[host] Unknown command: " + line);
                break;
        }
    }

    private static bool Report(GameObject gameObject, bool wasShown, string message)
    {
        if (gameObject.activeSelf && !wasShown)
        {
            Console.WriteLine(message);
        }
        return gameObject.activeSelf;
    }
}
