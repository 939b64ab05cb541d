/*
 * Finds a package's executable and starts it, then quits the launcher. It tries two candidates:
 * first the raw "executable" attribute with its placeholders filled in, then the "executable"
 * entry of ResolvedAttributes. Whichever exists first is started; if neither exists, the caller's
 * error handler is called. Starting runs in a coroutine, so the launcher can wait a second before
 * quitting.
 */
using Jalmemex.AdvancedPackageManager.Client.Model;
using AdvancedPackageManager = Jalmemex.AdvancedPackageManager.Client.Model.AdvancedPackageManager;
using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using UnityEngine;
using Debug = UnityEngine.Debug;

public class PackageStarter : MonoBehaviour
{
    public string localPackageName = "JalmemexUplink_d0rdpbqxnvqze";

    public void StartPackage(AdvancedPackageManager.Package _package, EventHandler<string> _error)
    {
        var folderPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData); // C:\Users\XXX\AppData\Roaming
        Debug.Log("Environment.SpecialFolder.ApplicationData: " + folderPath);

        string path = _package.ResolvedAttributes["executable"];

        // Goes three folders up from persistentDataPath, then into
        // Local\Packages\<localPackageName>\LocalCache\Roaming; this replaces ${env.APPDATA}
        // below.
        string appDataPath = (Application.persistentDataPath + "\\..\\..\\..\\Local\\Packages\\" + localPackageName + "\\LocalCache\\Roaming");

        string localScope = _package.Attributes["executable"];
        // For example, "${env.APPDATA}/A/${package.version}/x.exe" becomes
        // appDataPath\A\<version>\x.exe, with every '/' turned into '\'.
        localScope = localScope.Replace("${env.APPDATA}", appDataPath);
        localScope = localScope.Replace("${package.author}", _package.Author);
        localScope = localScope.Replace("${package.name}", _package.Name);
        localScope = localScope.Replace("${package.version}", _package.Version);
        localScope = localScope.Replace('/', '\\');

        Debug.Log("File path: " + path);
        Debug.Log("Local scope: " + localScope);

        // The substituted path wins when both files exist.
        if (File.Exists(localScope))
        {
            StartCoroutine(StartProcess(localScope));
        }
        else if (File.Exists(path))
        {
            StartCoroutine(StartProcess(path));
        }
        else
        {
            _error.Invoke(this, "Executable not found");
        }
    }

    /// <summary>
    /// Starts the file as a process and, one second later, quits the launcher; the started process
    /// keeps running on its own.
    /// </summary>
    IEnumerator StartProcess(string _path)
    {
        Process process = new Process();
        Debug.Log("Starting: " + _path);

        ProcessStartInfo startInfo = new ProcessStartInfo
        {
            WindowStyle = ProcessWindowStyle.Normal,
            FileName = _path,
            // The launcher reads none of the package's output: it goes where the launcher's does.
            RedirectStandardOutput = false,
            RedirectStandardError = false,
            UseShellExecute = false
        };
        process.StartInfo = startInfo;

        process.Start();

        Debug.Log("Process started, quitting launcher in 1 sec...");

        yield return new WaitForSeconds(1f);

        Debug.Log("Shutting down launcher");
        Application.Quit();
    }
}
