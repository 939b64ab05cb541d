using System;
using System.Collections.Generic;

namespace PrileNia.VRHub.Client
{
	/// <summary>
	/// What a VRHubClientInstance connects to and how it watches the connection.
	/// </summary>
	public class VRHubClientInstanceConfiguration
	{
		private string name;
		private string connectionUrl;
		private Dictionary<string, string> connectionParameters;
		private double pingIntervalInSec;
		private double watchdogIntervalInSec;
		private double inactiveTimeoutInSec;
		private double latencyThresholdInSec;

		private VRHubClientInstanceConfiguration(Builder builder)
		{
			name = builder.name;
			connectionUrl = builder.connectionUrl;
			connectionParameters = new Dictionary<string, string>(builder.connectionParameters);
			pingIntervalInSec = builder.pingIntervalInSec;
			watchdogIntervalInSec = builder.watchdogIntervalInSec;
			inactiveTimeoutInSec = builder.inactiveTimeoutInSec;
			latencyThresholdInSec = builder.latencyThresholdInSec;
		}

		public string Name
		{
			get { return name; }
		}

		public string ConnectionUrl
		{
			get { return connectionUrl; }
		}

		public Dictionary<string, string> ConnectionParameters
		{
			get { return connectionParameters; }
		}

		/// <summary>
		/// Seconds between pings; below the 10 s socket read timeout, so the pongs keep an idle
		/// connection alive.
		/// </summary>
		public double PingIntervalInSec
		{
			get { return pingIntervalInSec; }
		}

		public double WatchdogIntervalInSec
		{
			get { return watchdogIntervalInSec; }
		}

		/// <summary>
		/// Seconds without a received event after which the watchdog disconnects.
		/// </summary>
		public double InactiveTimeoutInSec
		{
			get { return inactiveTimeoutInSec; }
		}

		/// <summary>
		/// Smoothed latency (half the smoothed RTT) in seconds above which the watchdog disconnects.
		/// </summary>
		public double LatencyThresholdInSec
		{
			get { return latencyThresholdInSec; }
		}

		public static Builder NewVRHubInstanceConfiguration()
		{
			return new Builder();
		}

		public class Builder
		{
			internal string name;
			internal string connectionUrl;
			internal Dictionary<string, string> connectionParameters = new Dictionary<string, string>();
			internal double pingIntervalInSec = 5;
			internal double watchdogIntervalInSec = 1;
			internal double inactiveTimeoutInSec = 15;
			internal double latencyThresholdInSec = 5;

			internal Builder()
			{
			}

			public Builder WithName(string name)
			{
				this.name = name;
				return this;
			}

			public Builder WithConnectionUrl(string connectionUrl)
			{
				this.connectionUrl = connectionUrl;
				return this;
			}

			/// <summary>
			/// Adds the parameters to those given before; a repeated key takes the new value.
			/// </summary>
			public Builder WithConnectionParameters(Dictionary<string, string> connectionParameters)
			{
				if (connectionParameters != null)
				{
					foreach (KeyValuePair<string, string> parameter in connectionParameters)
					{
						this.connectionParameters[parameter.Key] = parameter.Value;
					}
				}
				return this;
			}

			public Builder WithPingIntervalInSec(double pingIntervalInSec)
			{
				this.pingIntervalInSec = pingIntervalInSec;
				return this;
			}

			public Builder WithWatchdogIntervalInSec(double watchdogIntervalInSec)
			{
				this.watchdogIntervalInSec = watchdogIntervalInSec;
				return this;
			}

			public Builder WithInactiveTimeoutInSec(double inactiveTimeoutInSec)
			{
				this.inactiveTimeoutInSec = inactiveTimeoutInSec;
				return this;
			}

			public Builder WithLatencyThresholdInSec(double latencyThresholdInSec)
			{
				this.latencyThresholdInSec = latencyThresholdInSec;
				return this;
			}

			public VRHubClientInstanceConfiguration Build()
			{
				return new VRHubClientInstanceConfiguration(this);
			}
		}
	}
}
