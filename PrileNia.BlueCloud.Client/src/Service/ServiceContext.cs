using System;
using System.Collections.Generic;
using PrileNia.VRHub.Client.Utilities;
using PrileNia.VRHub.Client.Utilities.Collections;

namespace PrileNia.BlueCloud.Client.Service
{
    /// <summary>
    /// Context of the service
    /// Abstraction of the concrete basic service path
    /// Store and validate context attributes
    /// </summary>
    public class ServiceContext
    {
        /// <summary>
        /// Set once from the builder and never changed. It may be null if WithConnectionUrl was not
        /// called.
        /// </summary>
        private Uri connectionUrl;

        private TypeConverter typeConverter = new BasicTypeConverter();

        /// <summary>
        /// Plain Dictionary with no lock, so attributes are not meant to be set from several
        /// threads at once.
        /// </summary>
        private Dictionary<string, string> attributes = new Dictionary<string, string>();

        /// <summary>Constructs a new service context</summary>
        /// <param name="builder">Builder of service context</param>
        public ServiceContext(Builder builder)
        {
            this.connectionUrl = builder.connectionUrl;
        }

        /// <summary>Get basic connection url to use when creating ground services</summary>
        public Uri ConnectionUrl 
        {
            get { return this.connectionUrl; }
        }
            
        /// <summary>Create a concrete service url</summary>
        /// <param name="servicePathAndQuery">Service path and query</param>
        /// <returns>Uri - concrete serice url</returns>
        public Uri GetServiceUrl (string servicePathAndQuery)
        {
            return new Uri (connectionUrl, servicePathAndQuery);
        }

        /// <summary>Create a concrete service url</summary>
        /// <param name="servicePathAndQueryFormat">Service path and query format</param>
        /// <param name="servicePathAndQueryArgs">Null or non-empty argument array</param>
        /// <returns>Uri - concrete serice url</returns>
        public Uri GetServiceUrl(string servicePathAndQueryFormat, params object[] servicePathAndQueryArgs)
        {
            // The arguments are placed as they are, with no escaping, so reserved characters in
            // them change the path or query.
            return GetServiceUrl (string.Format(servicePathAndQueryFormat, servicePathAndQueryArgs));
        }

        /// <summary>Create a concrete service url with optional cross cloud connection url</summary>
        /// <param name="overrideConnectionUrl">Optional connection url to use in this context</param>
        /// <param name="servicePathAndQuery">Service path and query</param>
        /// <returns>Uri - concrete serice url</returns>
        public Uri GetServiceUrl (Uri overrideConnectionUrl, string servicePathAndQuery)
        {
            // Same resolution rules as above, but against the given base. The stored connection
            // url is not used.
            return new Uri (overrideConnectionUrl, servicePathAndQuery);
        }

        /// <summary>Create a concrete service url with optional cross cloud connection url</summary>
        /// <param name="overrideConnectionUrl">Optional connection url to use in this context</param>
        /// <param name="servicePathAndQueryFormat">Service path and query format</param>
        /// <param name="servicePathAndQueryArgs">Null or non-empty argument array</param>
        /// <returns>Uri - concrete serice url</returns>
        public Uri GetServiceUrl(Uri overrideConnectionUrl, string servicePathAndQueryFormat, params object[] servicePathAndQueryArgs)
        {
            return GetServiceUrl (overrideConnectionUrl, string.Format(servicePathAndQueryFormat, servicePathAndQueryArgs));
        }

        /// <summary>Check for attribute</summary>
        /// <param name="attributeName">Name of attribute</param>
        /// <returns>True if attribute exists otherwise false</returns>
        public bool ContainsAttribute(string attributeName)
        {
            return attributes.ContainsKey(attributeName);
        }

        /// <summary>Require a attribute</summary>
        /// <param name="attributeName">Name of attribute that must exists</param>
        public void RequireAttribute(string attributeName)
        {
            if(!attributes.ContainsKey(attributeName))
                throw new ArgumentException("Missing attribute '"+attributeName+"'");
        }

        /// <summary>Get typed attribute and return typed default for unknown attributes</summary>
        /// <typeparam name="T">Type of attribute value</typeparam>
        /// <param name="attributeName">Name of atrribute</param>
        /// <returns>T - Attribute value</returns>
        public T GetAttribute<T>(string attributeName)
        {
            return GetAttribute<T>(attributeName, default(T));
        }
            
        /// <summary>Get typed attribute and return typed defabult value for unnown attributes</summary>
        /// <typeparam name="T">Type of attribute value</typeparam>
        /// <param name="attributeName">Name of attribute</param>
        /// <param name="defaultValue">Value returned if attribute is not known</param>
        /// <returns>T - Attribute value or defaultValue</returns>
        public T GetAttribute<T>(string attributeName, T defaultValue)
        {
            // A missing key and a stored null both fall through to the default value.
            string value = CollectionUtil.GetValueOrDefault<string, string>(attributes, attributeName, null);

            // Attributes are stored as strings, so each read converts again, and a value that
            // cannot be converted fails at read time, not at set time.
            if(value != null)
                return typeConverter.Convert<T>(value, typeof(T));

            return defaultValue;
        }

        /// <summary>Set typed attribute value</summary>
        /// <typeparam name="T">Type of value to set</typeparam>
        /// <param name="attributeName">Name of attribute</param>
        /// <param name="value">Value to set</param>
        public void SetAttribute<T>(string attributeName, T value)
        {
            // Values are turned into strings when set, so writing and then reading back with the
            // same type depends on the converter handling both directions.
            attributes[attributeName] = typeConverter.Convert<string>(value, typeof(string));
        }

        /// <summary>Create new service context builder</summary>
        /// <returns>Builder of service context</returns>
        public static Builder NewServiceContext()
        {
            return new Builder();
        }

        /// <summary>Class representing a builder of ServiceContext</summary>
        public class Builder
        {
            internal Uri connectionUrl;
            /// <summary>
            /// Internal, so callers outside the assembly get a builder only through
            /// NewServiceContext.
            /// </summary>
            internal Builder()
            {
            }

            /// <summary>Define connection url</summary>
            /// <param name="connectionUrl">Connection url to use when creating ground services</param>
            /// <returns>Builder of service context to chain builder calls</returns>
            public Builder WithConnectionUrl(Uri connectionUrl)
            {
                this.connectionUrl = connectionUrl;
                return this;
            }

            /// <summary>Build service context from definitions</summary>
            /// <returns>Service context intance from builder</returns>
            public ServiceContext Build()
            {
                return new ServiceContext(this);
            }
        }
    }
}
