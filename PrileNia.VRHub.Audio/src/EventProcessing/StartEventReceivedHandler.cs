/*
 * Defines a callback signature that takes a sender and an AudioOutputEventReader.
 */
namespace PrileNia.VRHub.Audio.EventProcessing
{
    public delegate void StartEventReceivedHandler(object sender, AudioOutputEventReader audioOutputEventReader);
}
