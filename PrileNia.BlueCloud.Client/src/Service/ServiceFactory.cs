using System;
using PrileNia.BlueCloud.Client.Web;
using PrileNia.VRHub.Client.Utilities;
using PrileNia.VRHub.Client.Utilities.Logging;
using PrileNia.VRHub.Client.NetworkConfiguration;

namespace PrileNia.BlueCloud.Client.Service
{
    /// <summary>
    /// Service factory to create service context and services defined by concrete impelentations
    /// </summary>
    public class ServiceFactory
	{
        private static readonly ILogger logger = LoggerFactory.GetLogger();

        /// <summary>
        /// Flag to enable or disable certificate validation for SSL/TLS (https)
        /// </summary>
        [System.ObsoleteAttribute("Use NetworkConfigurationManager")]
        public static bool SkipCertificateValidation
        {
            // Only passes through to NetworkConfigurationManager and keeps no state here.
            get { return NetworkConfigurationManager.SkipCertificateValidation; }  
            set { NetworkConfigurationManager.SkipCertificateValidation = value;  } 
        }

        /// <summary>
        /// Concurrent service connection limit
        /// </summary>
        [System.ObsoleteAttribute("Use NetworkConfigurationManager")]
        public static int ConnectionLimit
        {
            get { return NetworkConfigurationManager.ServiceConnectionLimit; }  
            set { NetworkConfigurationManager.ServiceConnectionLimit = value;  } 
        }

        /// <summary>Create a service context with connection url to use for creating services</summary>
        /// <param name="connectionUrl">Connection url to use to create a service context</param>
        /// <returns>ServiceContext - Service context created with connection url</returns>
        public static ServiceContext CreateServiceContext (Uri connectionUrl)
        {
            // connectionUrl.ToString throws on null before any context is built, so a null base
            // address fails here.
            logger.Debug ("Create service context with connection url '{0}'", connectionUrl.ToString());
            return ServiceContext.NewServiceContext().WithConnectionUrl (connectionUrl).Build();
        }

        /// <summary>Create a service instance with connection url to use for connecting to a remote service</summary>
        /// <typeparam name="T">Type of service that must be instanceable using empty constructor</typeparam>
        /// <returns>T - Created service instance, which could be directly used to call service methods.</returns>
        public static T CreateService<T>()
        {
            logger.Debug ("Create service with name '{0}'", typeof(T).FullName);
            // Each call makes a new instance, with no caching. T needs a public parameterless
            // constructor, or a MissingMethodException is thrown.
            return Activator.CreateInstance<T>();
        }
	}
}
