/*
 * Two lock states, plus a handler delegate receiving a sender and a GlobalLock.
 */
namespace PrileNia.VRHub.Client.EventProcessing.Concurrent
{
	public delegate void GlobalLockChangedHandler(object sender, GlobalLock globalLock);

	public enum GlobalLockState
	{
		UNLOCKED,
		LOCKED
	}
}
