using PrileNia.VRHub.Audio.EventProcessing;
using PrileNia.VRHub.Audio.Unity;
using PrileNia.VRHub.Client.EventProcessing;
using UnityEngine;

/// <summary>
/// The listening side as a Unity script would be (Start, Update each frame, OnDestroy): watches
/// the world's audio streams and plays the first speaker that appears through its AudioSource
/// until that speaker disappears.
/// </summary>
public class Listener
{
    public EventBus eventBus;
    public AudioSource audioSource;
    public bool mute;

    private AudioDiscovery audioDiscovery;
    private AudioOutputEventReader audioOutputReader;
    private AudioOutput audioOutput;

    /// <summary>
    /// The entity name of the speaker played, or null.
    /// </summary>
    public string Speaker { get; private set; }

    public void Start()
    {
        audioDiscovery = new AudioDiscovery(eventBus);
    }

    public void Update()
    {
        foreach (AudioDiscovery.DiscoverItem item in audioDiscovery.Discover())
        {
            Debug.Log("listener: " + item.EntityName + " " + item.State);
            if (item.State == AudioDiscovery.DiscoverState.APPEARED && Speaker == null)
            {
                Speaker = item.EntityName;
                audioOutputReader = new AudioOutputEventReader(eventBus, item.WorldId, item.EntityName);
                audioOutput = AudioOutput.NewAudioOutput()
                    .WithAudioPlayerLowLatency(audioSource, mute)
                    .WithAudioOutputReader(audioOutputReader)
                    .Build();
            }
            else if (item.State == AudioDiscovery.DiscoverState.DISAPPEARED && item.EntityName == Speaker)
            {
                Close();
            }
        }
        if (audioOutput != null)
        {
            audioOutput.Process();
        }
    }

    public void OnDestroy()
    {
        if (Speaker != null)
        {
            Close();
        }
        audioDiscovery.Dispose();
    }

    private void Close()
    {
        Debug.Log("listener: " + Speaker + " sent " + audioOutputReader.EventCounter + " audio events");
        audioOutput.Dispose();
        audioOutputReader.Dispose();
        audioOutput = null;
        audioOutputReader = null;
        Speaker = null;
    }
}
