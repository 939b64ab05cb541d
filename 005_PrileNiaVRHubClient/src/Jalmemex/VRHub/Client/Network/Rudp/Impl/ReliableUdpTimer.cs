namespace Jalmemex.VRHub.Client.Network.Rudp.Impl
{
	/// <summary>
	/// Work run when the timer fires.
	/// </summary>
	public delegate void TimerRun();
}
