using System;

namespace PrileNia.VRHub.Client.Network
{
	public delegate void NetworkConnectionHandler(object sender, INetworkConnection connection);

	/// <summary>
	/// Connect, disconnect and connection request callbacks that INetworkClient also exposes as
	/// events.
	/// </summary>
	public interface NetworkClientHandler
	{
		void HandleConnect(object sender, INetworkConnection connection);

		void HandleDisconnect(object sender, INetworkConnection connection);

		void HandleConnection(object sender, INetworkConnection connection);
	}

	public interface INetworkClient : NetworkClientHandler, IDisposable
	{
		/// <summary>
		/// Connection established event handler.
		/// </summary>
		event NetworkConnectionHandler Connected;

		/// <summary>
		/// Connection closed event handler.
		/// </summary>
		event NetworkConnectionHandler Disconnected;

		/// <summary>
		/// Connection request event handler.
		/// </summary>
		event NetworkConnectionHandler Connection;

		/// <summary>
		/// Address the client connects to.
		/// </summary>
		Uri ConnectionUrl { get; }

		/// <summary>
		/// Connect to VR Hub.
		/// </summary>
		/// <returns>The established connection.</returns>
		INetworkConnection Connect();
	}
}
