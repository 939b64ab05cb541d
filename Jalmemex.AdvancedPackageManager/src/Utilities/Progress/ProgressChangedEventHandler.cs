/*
 * Callback signature for progress notifications, receiving the sender and a progress event.
 */
namespace Jalmemex.AdvancedPackageManager.Utilities.Progress
{
    public delegate void ProgressChangedEventHandler(object sender, ProgressChangedEvent evt);

}
