/*
 * Runs the launcher's startup as one coroutine. It checks the launcher's own version against the
 * server, then asks the server which version of the configured package to run. It finds that
 * version in the package manager's listing, installs it if needed, removes other installed
 * versions and starts it. Each asynchronous call reports through callbacks that clear a local
 * flag, and the coroutine polls that flag every frame, so the steps run strictly in order. User
 * prompts pause the sequence with WaitUntil on systemUpdateAvailable and packageUpdateAvailable,
 * which the Confirm methods clear. The shared progress field is written by the coroutine and drawn
 * by LateUpdate as the loading bar's width.
 */
using Jalmemex.AdvancedPackageManager;
using System;
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Jalmemex.AdvancedPackageManager.Client.Model;
using AdvancedPackageManager = Jalmemex.AdvancedPackageManager.Client.Model.AdvancedPackageManager;
using System.Collections.Generic;
using Jalmemex.AdvancedPackageManager.Client;
using Jalmemex.AdvancedPackageManager.PackageManagement;
using Debug = UnityEngine.Debug;
using Jalmemex.Service.Web;
using Jalmemex.Service.Web.V1;

public class Bootstrapper : MonoBehaviour
{
    [Header("Launcher settings")]
    public string launcherPackageName = "jalmemex-uplink-launcher-windowsamd64";
    /// <summary>
    /// Opened with Application.OpenURL when the user accepts a launcher update, just before the
    /// application quits.
    /// </summary>
    public string launcherUpdateURL = "https://download.example/download-software/";

    [Header("Package settings")]
    public string packageName = string.Empty;

    [Header("Version settings")]
    public string versionUrl = string.Empty;
    /// <summary>
    /// In the editor only, this replaces whatever version the server returned, even when that
    /// request failed.
    /// </summary>
    public string editorOverrideVersion = string.Empty;

    public bool enableEscapeHatch = false;

    /// <summary>
    /// Passed into the list, install and uninstall options, so all three act on the same
    /// repository.
    /// </summary>
    public AdvancedPackageManagerFacadeConfig.RepositoryType selectedRepository;

    private INetworkWebRequestService networkWebRequestService = new NetworkWebRequestService();

    /// <summary>
    /// Target width of the loading bar, from 0 to 1. The coroutine sets it to 0.15 after the
    /// version request and 0.3 after listing. It rises from 0.3 to 0.8 during install, is 0.9 while
    /// removing old versions, and is 1 at the end.
    /// </summary>
    private float progress = 0f;

    [Header("UI")]
    public TMP_Text feedbackText;
    public TMP_Text packageUpdateText;
    public TMP_Text systemUpdateText;
    public TMP_Text versionText;

    public GameObject systemUpdatePrompt;
    public GameObject packageUpdatePrompt;
    public GameObject skipButton;
    public RectTransform loadingBarRectTransform;

    [Header("Systems")]
    public PackageStarter packageStarter;

    /// <summary>
    /// Set when the launcher's version differs from the server's, and cleared by
    /// ConfirmSystemUpdate(false); the coroutine waits on it.
    /// </summary>
    private bool systemUpdateAvailable = false;
    /// <summary>
    /// Set before the package update prompt is shown, and cleared by ConfirmPackageUpdate; the
    /// coroutine waits on it.
    /// </summary>
    private bool packageUpdateAvailable = false;

    /// <summary>
    /// Awake runs before Start, so the context and the static package reader factory are in place
    /// before the coroutine makes any package manager call.
    /// </summary>
    void Awake()
    {
        AdvancedPackageManagerContext.Initialize();

        var packageManagementAssembly = PackageManagementAssembly.GetPackageManagementAssemblyUnity();
        var packageReaderFactory = packageManagementAssembly.GetPackageReaderFactory();

        StaticPackageReaderFactoryBinder
            .GetInstance()
            .SetPackageReaderFactory(packageReaderFactory);

        versionText.text = Application.version;
    }

    void Start()
    {
        StartCoroutine(BootstrapperProcess());
    }

    /// <summary>
    /// Counts Tab presses for the whole session; nothing resets it.
    /// </summary>
    private int keyCounter = 0;
    /// <summary>
    /// Restarted just before each of the three polling loops, so each request gets its own
    /// ten-second mark.
    /// </summary>
    private DateTime timeOutStamp;
    void Update()
    {
        // With the hatch enabled, the third Tab press shows skipButton and rewrites the launcher
        // update prompt text; later presses change nothing while the button is active.
        if (enableEscapeHatch)
        {
            if (Input.GetKeyDown(KeyCode.Tab))
            {
                keyCounter++;
            }

            if (keyCounter >= 3 && !skipButton.activeSelf)
            {
                skipButton.SetActive(true);
                systemUpdateText.text = "Continue without updating?\nThis is not recommended!";
            }
        }
    }

    /// <summary>
    /// Turns a version string into integer parts, treating '-' like '.'. For example, "1.2.3-4"
    /// becomes [1,2,3,4] and "1.x.3" becomes [1,0,3]. Any exception, such as from a null string,
    /// yields an empty array, which the caller's length check then rejects.
    /// </summary>
    private int[] ParseVersion(string _version)
    {
        try
        {
            string[] versionParts = _version.Replace("-", ".").Split('.', StringSplitOptions.None);

            int[] versions = new int[versionParts.Length];

            for (int i = 0; i < versionParts.Length; i++)
            {
                if (int.TryParse(versionParts[i], out int result))
                {
                    versions[i] = result;
                }
                else
                {
                    versions[i] = 0;
                }
            }
            return versions;
        }
        catch
        {
            return new int[0];
        }
    }

    /// <summary>
    /// Returns 1, -1 or 0 by the first differing part among indices 0 to 3. For example, local
    /// [1,2,0,5] against remote [1,3,0,0] stops at index 1 and returns -1. Both arrays need at
    /// least four parts; the only caller checks for exactly four.
    /// </summary>
    private int CompareTo(int[] _local, int[] _remote)
    {
        for (int i = 0, range = 4; i < range; i++)
        {
            if (_local[i] > _remote[i])
            {
                return 1;
            }
            else if (_local[i] < _remote[i])
            {
                return -1;
            }
        }
        return 0;
    }

    private IEnumerator BootstrapperProcess()
    {
        var version = string.Empty;

        SetFeedback("Connecting...");

        // Waits one frame so "Connecting..." can be drawn before the work starts.
        yield return null;
        Uri versionCheckUri = new Uri(versionUrl);
        bool requesting;

        var localVersion = ParseVersion(Application.version);
        Debug.Log("Local launcher version " + Application.version);

        SetFeedback("Checking for system updates...");

        // Cleared by whichever callback runs; the loop below polls it.
        requesting = true;
        networkWebRequestService.PostWebRequest<PrileNia.BlueCloud.Client.Model.DefaultResult>(
            versionCheckUri,
            new Dictionary<object, object> { { "name", launcherPackageName } },
            (_sender, _result) =>
            {
                if (_result.Success)
                {
                    Debug.Log("Online launcher version " + _result.Message);

                    var remoteVersion = ParseVersion(_result.Message);

                    // A version with other than four parts, such as "1.2.3", skips the comparison,
                    // so systemUpdateAvailable stays false and no prompt appears.
                    if (localVersion.Length == 4 && remoteVersion.Length == 4)
                    {
                        var comparisonResult = CompareTo(localVersion, remoteVersion);

                        if (comparisonResult == -1)
                        {
                            Debug.Log("An update is available");
                        }
                        else if (comparisonResult == 1)
                        {
                            Debug.Log("A rollback is suggested");
                        }
                        else if (comparisonResult == 0)
                        {
                            Debug.Log("Launcher is up-to-date");
                        }

                        // A server version that is older also counts, so both updates and
                        // rollbacks bring up the same prompt.
                        systemUpdateAvailable = comparisonResult != 0;
                    }
                    else
                    {
                        Debug.Log("Unable to compare versions as one of their parts where not valid (<4)");
                    }
                }
                else
                {
                    // A failed launcher check is only logged; startup then goes on to the package
                    // check.
                    Debug.Log("Failed launcher version check for '" + launcherPackageName + "': " + _result.Message);
                }

                requesting = false;
            },
            (_sender, _error) =>
            {
                Debug.Log("Failed launcher version check for '" + launcherPackageName + "': " + _error.Message);
                requesting = false;
            });
        timeOutStamp = System.DateTime.Now;

        // Past ten seconds the red timeout message appears, but the loop keeps polling; only a
        // callback clearing requesting ends it.
        while (requesting)
        {
            if ((System.DateTime.Now - timeOutStamp).Seconds >= 10)
            {
                SetFeedback("The server is not responding", true);
            }
            yield return null;
        }

        if (systemUpdateAvailable)
        {
            Debug.Log("Prompting update option");
            PromptSystemUpdate();
        }

        // Passes at once when no prompt was shown. Otherwise it waits for
        // ConfirmSystemUpdate(false), because confirming with true quits the application.
        yield return new WaitUntil(() => !systemUpdateAvailable);

        requesting = true;

        SetFeedback("Checking for package updates...");

        // Shared by the version request, the install and the final check, so a message stored here
        // at any of those points stops the launch.
        string error = string.Empty;
        networkWebRequestService.PostWebRequest<PrileNia.BlueCloud.Client.Model.DefaultResult>(
            versionCheckUri,
            new Dictionary<object, object> { { "name", packageName } },
            (_sender, _result) =>
            {
                if (_result.Success)
                {
                    // The reply's Message carries the version string on success and the error text
                    // on failure.
                    version = _result.Message;
                }
                else
                {
                    error = _result.Message;
                }

                requesting = false;
            },
            (_sender, _innerError) =>
            {
                error = _innerError.Error;
                requesting = false;
            });
        timeOutStamp = System.DateTime.Now;

        while (requesting)
        {
            if ((System.DateTime.Now - timeOutStamp).Seconds >= 10)
            {
                SetFeedback("The server is not responding", true);
            }
            yield return null;
        }

        if (Application.isEditor && !string.IsNullOrEmpty(editorOverrideVersion))
        {
            Debug.Log("! Using Editor-only override version: " + editorOverrideVersion);
            version = editorOverrideVersion;
        }

        progress = 0.15f;

        // An empty version, from a failed request with no editor override, leads to the final else
        // branch, which shows the request's error.
        if (!string.IsNullOrEmpty(version))
        {
            AdvancedPackageManager.Options.Builder optionsBuilder = AdvancedPackageManager.Options.NewOptions();
            optionsBuilder.WithRepositoryType(selectedRepository);
            optionsBuilder.WithProperty("name", packageName);

            AdvancedPackageManager.ListPackagesParameters.Builder listPackagesParamBuilder =
                AdvancedPackageManager.ListPackagesParameters.NewListPackagesParameters();
            listPackagesParamBuilder.WithOptions(optionsBuilder.Build());

            SetFeedback("Retrieving packages...");

            bool listingPackages = true;

            var packages = new List<AdvancedPackageManager.ListPackagesResult.PackageItem>();

            AdvancedPackageManagerAdapter.ListPackages(listPackagesParamBuilder.Build(),
                (_sender, _result) =>
                {
                    // Only exact name matches are kept; a failed listing leaves the list empty,
                    // and that ends in "cannot be found".
                    foreach (var queryPackage in _result.Items)
                    {
                        if (queryPackage.Package.Name == packageName)
                            packages.Add(queryPackage);
                    }

                    listingPackages = false;
                },
                (_sender, _error) =>
                {
                    listingPackages = false;
                });
            timeOutStamp = System.DateTime.Now;

            while (listingPackages)
            {
                if ((System.DateTime.Now - timeOutStamp).Seconds >= 10)
                {
                    SetFeedback("The server is not responding", true);
                }
                yield return null;
            }

            Debug.Log("Found " + packages.Count + " packages");

            AdvancedPackageManager.ListPackagesResult.PackageItem selectedPackage = null;
            // Picks the first entry whose version string equals the server's exactly; "1.0" does
            // not match "1.0.0", because ParseVersion is not used here.
            for (int i = 0; i < packages.Count; i++)
            {
                var package = packages[i];
                if (package.Package.Version == version)
                {
                    selectedPackage = package;
                    Debug.Log("Selected package version " + version);
                    break;
                }
            }

            progress = 0.3f;

            if (selectedPackage != null)
            {
                Debug.Log("Package status: " + selectedPackage.InstallationStatus);

                // A package that is already installed skips both the prompt and the install and
                // goes straight to removing other versions.
                if (selectedPackage.InstallationStatus != AdvancedPackageManager.InstallationStatus.INSTALLED)
                {
                    packageUpdateAvailable = true;
                    PromptPackageUpdate(selectedPackage.Package);

                    // Waits until ConfirmPackageUpdate clears the flag.
                    yield return new WaitUntil(() => !packageUpdateAvailable);

                    bool installing = true;
                    float installProgress = 0f;
                    // The progress callback sets tick and stores the latest value; the loop
                    // handles it at most once a frame, so intermediate values that arrive within
                    // one frame are dropped.
                    bool tick = false;
                    int lastLoggedPercentage = 0;

                    AdvancedPackageManager.InstallPackageParameters.Builder builder =
                        AdvancedPackageManager.InstallPackageParameters.NewInstallPackageParameters();
                    builder.WithName(packageName);
                    builder.WithVersion(version);
                    builder.WithOptions(AdvancedPackageManager.Options.NewOptions()
                        .WithRepositoryType(selectedRepository)
                        .WithInstallAsUser(true)
                        .Build());

                    Debug.Log("Started installation...");

                    AdvancedPackageManagerAdapter.InstallPackage(builder.Build(),
                        (_sender, _result) =>
                        {
                            installing = false;
                        },
                        (_sender, _error) =>
                        {
                            error = _error.Message;
                            installing = false;
                        },
                        (_sender, _progress) =>
                        {
                            tick = true;
                            installProgress = (float)_progress.Value;
                        });

                    Debug.Log("Downloading package...");

                    while (installing)
                    {
                        if (tick)
                        {
                            // Maps install progress onto the 0.3–0.8 span of the bar: an
                            // installProgress of 0.5 gives 0.3 + 0.25 = 0.55, and 1.0 gives 0.8.
                            progress = 0.3f + RemapClamped(installProgress, 0f, 1f, 0f, 0.5f);

                            int currentPercentage = Mathf.RoundToInt(installProgress * 100f);
                            // Logs only when the rounded percentage changes, so repeated callbacks
                            // with the same value add no log lines.
                            if (currentPercentage != lastLoggedPercentage)
                            {
                                Debug.Log("Download " + currentPercentage + "%");
                                if(currentPercentage == 100)
                                {
                                    Debug.Log("Installing package...");
                                }
                                lastLoggedPercentage = currentPercentage;
                            }

                            // The shown percentage is the overall bar value, so an installProgress
                            // of 0.5 reads "55%". Above 0.99 the text switches to the install
                            // message.
                            if(installProgress <= 0.99f)
                            {
                                SetFeedback("Downloading update... " + Mathf.RoundToInt(progress * 100f) + "%");
                            }
                            else
                            {
                                SetFeedback("Installing update, please wait...");
                            }

                            tick = false;
                        }
                        yield return null;
                    }

                    Debug.Log("Package is installed");

                    progress = 1f;
                }

                // Every other installed version of this package is uninstalled one at a time, and
                // the selected one is kept; after a failed install they all stay.
                foreach (var package in packages)
                {
                    if (package == selectedPackage || !string.IsNullOrEmpty(error))
                        continue;

                    if (package.InstallationStatus == AdvancedPackageManager.InstallationStatus.INSTALLED)
                    {
                        progress = 0.9f;

                        Debug.Log("Removing version (" + package.Package.Version + ")...");

                        SetFeedback("Finalizing...");

                        bool uninstalling = true;

                        AdvancedPackageManager.UninstallPackageParameters.Builder uninstallBuilder =
                            AdvancedPackageManager.UninstallPackageParameters.NewUninstallPackageParameters();
                        uninstallBuilder.WithName(package.Package.Name);
                        uninstallBuilder.WithVersion(package.Package.Version);
                        uninstallBuilder.WithOptions(AdvancedPackageManager.Options.NewOptions()
                            .WithRepositoryType(selectedRepository)
                            .WithInstallAsUser(true)
                            .Build());

                        AdvancedPackageManagerAdapter.UninstallPackage(uninstallBuilder.Build(),
                            (_sender, _result) =>
                            {
                                Debug.Log("Package (" + package.Package.Version + ") is uninstalled");
                                uninstalling = false;
                            },
                            (_sender, _error) =>
                            {
                                Debug.Log("Failed to uninstall package (" + package.Package.Version + "): " + _error.Message);
                                uninstalling = false;
                            });

                        // Each removal finishes before the next starts, and there is no time
                        // limit. A failed removal is only logged and does not set error.
                        yield return new WaitUntil(() => !uninstalling);
                    }
                }

                progress = 1f;

                // Because error is shared with the version request, a failed request followed by
                // an editor override also ends here, showing that error instead of launching.
                if (string.IsNullOrEmpty(error))
                {
                    LaunchPackage(selectedPackage.Package);
                }
                else
                {
                    Debug.Log("Error while installing package: " + error);

                    SetFeedback(error, true);
                }
            }
            else
            {
                Debug.Log("The requested version (" + version + ") could not be found in the package list");

                SetFeedback("Requested package cannot be found on the server", true);
            }
        }
        else
        {
            Debug.Log("Could not retrieve version from the server: " + error);

            SetFeedback(error, true);
        }
    }

    /// <summary>
    /// Hands the package to packageStarter; only a failure comes back here, and it is shown in red.
    /// </summary>
    public void LaunchPackage(AdvancedPackageManager.Package _package)
    {
        Debug.Log("Launching package...");

        SetFeedback("Launching...");

        packageStarter.StartPackage(_package, (sender, error) =>
        {
            SetFeedback(error, true);
        });
    }

    /// <summary>
    /// Text and its log line change only when the message differs, so the per-frame timeout calls
    /// log once.
    /// </summary>
    private void SetFeedback(string _feedback, bool _error = false)
    {
        if (feedbackText.text != _feedback)
        {
            feedbackText.text = _feedback;

            if (_error)
            {
                Debug.Log("Showing error to user: " + _feedback);
            }
        }

        // The colour is set on every call, so a later non-error message turns red text white
        // again.
        feedbackText.color = _error ? Color.red : Color.white;
    }

    void LateUpdate()
    {
        // Each frame the bar's x scale covers a share of the remaining distance equal to
        // Time.deltaTime * 10, about one sixth at 60 frames per second, so it eases toward
        // progress.
        loadingBarRectTransform.localScale = Vector3.Lerp(loadingBarRectTransform.localScale, new Vector3(progress, 1f, 1f), Time.deltaTime * 10f);
    }

    private void PromptSystemUpdate()
    {
        systemUpdatePrompt.SetActive(true);
    }

    /// <summary>
    /// Passing true opens the update page and quits. Passing false hides the prompt and releases
    /// the coroutine's wait.
    /// </summary>
    public void ConfirmSystemUpdate(bool _update)
    {
        if (_update)
        {
            Application.OpenURL(launcherUpdateURL);
            Application.Quit();
        }
        else
        {
            systemUpdateAvailable = false;
            systemUpdatePrompt.SetActive(false);
        }
    }

    void PromptPackageUpdate(AdvancedPackageManager.Package _package)
    {
        packageUpdateText.text = "An update is available.";

        // The "size" attribute is read as kilobytes; if it is missing or not an integer, the text
        // without a size stays.
        if (_package.HasAttributes && _package.Attributes.ContainsKey("size"))
        {
            int megaBytes = TryGetMegabytes(_package.Attributes["size"]);
            if (megaBytes != -1)
            {
                packageUpdateText.text = "An update is available (" + megaBytes + "MB).";
            }
        }

        packageUpdatePrompt.SetActive(true);
    }

    /// <summary>
    /// Rounds kilobytes up to whole megabytes: 1500 gives 1500 / 1024 ≈ 1.46, shown as 2. Text that
    /// is not an integer gives -1.
    /// </summary>
    int TryGetMegabytes(string _kiloBytes)
    {
        if (int.TryParse(_kiloBytes, out int kilobytes))
        {
            return Mathf.CeilToInt(kilobytes / 1024f);
        }
        else
        {
            return -1;
        }
    }

    /// <summary>
    /// Releases the coroutine's wait before the install.
    /// </summary>
    public void ConfirmPackageUpdate()
    {
        packageUpdatePrompt.SetActive(false);
        packageUpdateAvailable = false;
    }

    /// <summary>
    /// Linear map: Remap(0.5, 0, 1, 0, 0.5) = 0.5 / 1 * 0.5 + 0 = 0.25.
    /// </summary>
    float Remap(float value, float inMin, float inMax, float outMin, float outMax)
    {
        return (value - inMin) / (inMax - inMin) * (outMax - outMin) + outMin;
    }

    float RemapClamped(float value, float inMin, float inMax, float outMin, float outMax)
    {
        // Mathf.Clamp keeps the result between outMin and outMax even when value is outside inMin
        // to inMax.
        return Mathf.Clamp(Remap(value, inMin, inMax, outMin, outMax), outMin, outMax);
    }
}
