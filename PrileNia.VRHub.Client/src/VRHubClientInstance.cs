using PrileNia.VRHub.Client.EventProcessing;
using PrileNia.VRHub.Client.Metric;
using PrileNia.VRHub.Client.Monitor;
using PrileNia.VRHub.Client.Network;
using PrileNia.VRHub.Client.Network.WebSocketClient;
using System;
using System.Threading;

namespace PrileNia.VRHub.Client
{
	/// <summary>
	/// A client of one hub instance. Connect creates the connection's VRHubClient, EventBus,
	/// ClientMonitor (ping) and ClientWatchdog; Disconnect, or the end of the connection, stops
	/// them again, so each connection has its own EventBus.
	/// </summary>
	public class VRHubClientInstance
	{
		private readonly object sync = new object();

		private readonly ClientMeter clientMeter = new ClientMeter();

		private VRHubClientInstanceConfiguration configuration;

		private volatile bool connected;

		private WebSocketClient networkClient;

		private INetworkConnection connection;

		private VRHubClient vrHubClient;

		private EventBus eventBus;

		private ClientMonitor clientMonitor;

		private ClientWatchdog clientWatchdog;

		private VRHubClientInstance(VRHubClientInstanceConfiguration configuration)
		{
			this.configuration = configuration;
		}

		public static VRHubClientInstance NewInstance(VRHubClientInstanceConfiguration configuration)
		{
			return new VRHubClientInstance(configuration);
		}

		/// <summary>
		/// Used by the next Connect.
		/// </summary>
		public VRHubClientInstanceConfiguration Configuration
		{
			get { return configuration; }
			set { configuration = value; }
		}

		/// <summary>
		/// True from Connect until Disconnect or the end of the connection; events published
		/// before the WebSocket upgrade is done are sent once it is.
		/// </summary>
		public bool Connected
		{
			get { return connected; }
		}

		/// <summary>
		/// The bus of the current (or last) connection; null before the first Connect.
		/// </summary>
		public EventBus EventBus
		{
			get { return eventBus; }
		}

		public VRHubClient VRHubClient
		{
			get { return vrHubClient; }
		}

		public ClientMeter ClientMeter
		{
			get { return clientMeter; }
		}

		public ClientMetric ClientMetric
		{
			get { return clientMeter.ClientMetric; }
		}

		/// <summary>
		/// Opens the transport connection and returns; the WebSocket upgrade and the reading run
		/// on the connection's thread. Does nothing when connected. Throws when the host cannot be
		/// reached.
		/// </summary>
		public void Connect()
		{
			if (connected)
			{
				return;
			}
			Disconnect(networkClient, false);

			lock (sync)
			{
				WebSocketClient client = new WebSocketClient(new Uri(configuration.ConnectionUrl), new NetworkConnectionParameters(configuration.ConnectionParameters));
				vrHubClient = new VRHubClient();
				eventBus = new EventBus();
				eventBus.SetSource(vrHubClient);
				client.Connection += vrHubClient.HandleConnection;
				client.Disconnected += HandleDisconnected;
				try
				{
					connection = client.Connect();
				}
				catch (Exception)
				{
					eventBus.Dispose();
					client.Dispose();
					throw;
				}
				networkClient = client;
				connected = true;

				clientMonitor = new ClientMonitor(configuration.PingIntervalInSec);
				clientMonitor.SetClientInstance(this);
				clientWatchdog = new ClientWatchdog(configuration.WatchdogIntervalInSec, configuration.InactiveTimeoutInSec, configuration.LatencyThresholdInSec);
				clientWatchdog.SetClientInstance(this);
			}
		}

		/// <summary>
		/// Stops ping and watchdog, lets the EventBus hand over what was published, closes the
		/// connection and waits for its thread (unless called from it).
		/// </summary>
		public void Disconnect()
		{
			Disconnect(false);
		}

		/// <summary>
		/// With asynchronous true the disconnect runs on a new thread and this returns at once; the
		/// watchdog uses it, since the disconnect stops the watchdog's own thread.
		/// </summary>
		public void Disconnect(bool asynchronous)
		{
			Disconnect(networkClient, asynchronous);
		}

		private void Disconnect(WebSocketClient client, bool asynchronous)
		{
			if (asynchronous)
			{
				new Thread(() => Disconnect(client, false)).Start();
				return;
			}

			INetworkConnection connection;
			EventBus eventBus;
			ClientMonitor clientMonitor;
			ClientWatchdog clientWatchdog;
			lock (sync)
			{
				if (client == null || client != networkClient)
				{
					return;
				}
				networkClient = null;
				connected = false;
				connection = this.connection;
				eventBus = this.eventBus;
				clientMonitor = this.clientMonitor;
				clientWatchdog = this.clientWatchdog;
			}

			clientMonitor.Dispose();
			clientWatchdog.Dispose();
			eventBus.Dispose();
			connection.Disconnect();
			client.Dispose();
			clientMeter.SetValid(false);
		}

		private void HandleDisconnected(object sender, INetworkConnection connection)
		{
			lock (sync)
			{
				if (sender == networkClient)
				{
					connected = false;
				}
			}
			Disconnect((WebSocketClient)sender, false);
		}
	}
}
