/*
 * Start builds the sending chain: microphone samples pass through voice activity detection, the
 * level meter and the resampler, and the writer posts them as events on the bus. Update must then
 * be called each frame, since nothing is sent except through Process. OnDestroy needs Start to
 * have run first, and it leaves Update a no-op.
 */
using PrileNia.BlueCloud.Audio.Filter.LevelMeter;
using PrileNia.BlueCloud.Audio.Filter.VoiceActivityDetection;
using PrileNia.VRHub.Audio;
using PrileNia.VRHub.Audio.EventProcessing;
using PrileNia.VRHub.Audio.Filter.Resampler;
using PrileNia.VRHub.Audio.Unity;
using PrileNia.VRHub.Audio.Unity.Source.Input;
using PrileNia.VRHub.Client.EventProcessing;
using UnityEngine;

/// <summary>
/// The speaking side as a Unity script would be (Start, Update each frame, OnDestroy): announces
/// an audio stream in the world and sends the microphone through voice activity detection, a
/// level meter and a resampler to the profile's 48 kHz, Opus-encoded.
/// </summary>
public class Speaker
{
    public EventBus eventBus;
    public long worldId;
    public string entityName;
    public bool mute;

    private AudioInputEventWriter audioInputWriter;
    private VoiceActivityDetection voiceActivityDetection;
    private LevelMeter levelMeter;
    private AudioInput audioInput;
    /// <summary>
    /// Counts only the Update calls that processed audio, which paces the status log.
    /// </summary>
    private int frames;

    public void Start()
    {
        AudioProfile profile = AudioProfile.GetProfile("Voice 48000 Hz Mono Opus codec 12000 bit/s");
        // Takes the first device; with an empty device list this indexing throws.
        string device = MicrophoneInputSource.GetDevices()[0];
        // The microphone's own format, found against the profile's; every filter ahead of the
        // resampler works in it.
        AudioInfo microphoneInfo = MicrophoneInputSource.GetAudioInfo(device, profile.AudioInfo);
        Debug.Log(entityName + ": microphone " + microphoneInfo + ", sending " + profile.AudioInfo);

        audioInputWriter = new AudioInputEventWriter(profile.AudioInfo, eventBus, worldId, entityName);
        // Given microphoneInfo, not the profile's format, because it is added before the
        // resampler.
        voiceActivityDetection = VoiceActivityDetection.NewVoiceActivityDetection()
            .WithAudioInfo(microphoneInfo)
            .WithVoiceActivityDetectionHandler((sender, info) => Debug.Log(entityName + ": voice " + (info.VoiceDetected ? "started" : "ended")))
            .Build();
        levelMeter = LevelMeter.NewLevelMeter().WithAudioInfo(microphoneInfo).Build();
        audioInput = AudioInput.NewAudioInput()
            .WithAudioProfile(profile)
            .WithMicrophone(device, mute, microphoneInfo)
            .WithAudioFilter(voiceActivityDetection)
            .WithAudioFilter(levelMeter)
            .WithAudioFilter(Resampler.NewResampler().WithSourceAudioInfo(microphoneInfo).WithTargetAudioInfo(profile.AudioInfo).Build())
            .WithAudioInputWriter(audioInputWriter)
            .Build();
        // The recording starts with silence: the threshold is set from its first 0.6 s.
        voiceActivityDetection.Calibrate(0.6f);
    }

    public void Update()
    {
        if (audioInput == null)
        {
            return;
        }
        audioInput.Process();
        // Logs on every 50th processed frame; with Program's 10 ms sleep that is at most about
        // twice a second.
        if (++frames % 50 == 0)
        {
            Debug.Log(string.Format("{0}: threshold {1:0.0000}, level {2:0.0000}, peak {3:0.0000}", entityName,
                voiceActivityDetection.Threshold, levelMeter.CurrentAverageAmplitude, levelMeter.CurrentPeakAmplitude));
        }
    }

    public void OnDestroy()
    {
        // Nulled so that the Update calls Program keeps making after alice leaves return at once
        // instead of touching a disposed input.
        audioInput.Dispose();
        audioInput = null;
        audioInputWriter.Dispose();
        Debug.Log(entityName + ": left");
    }
}
