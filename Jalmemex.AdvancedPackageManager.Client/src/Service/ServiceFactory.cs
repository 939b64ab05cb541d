/*
 * Creates services and service contexts and holds process-wide HTTP settings. The static
 * constructor runs once before the class is first used; it installs ValidateServerCertificate as
 * the global certificate callback and applies the starting connection limit of 8. The skip flag is
 * read on every certificate check, so changing it affects later checks. Each ServiceContext,
 * though, only receives a copy of the flag made when it is created.
 */
using System;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using Jalmemex.AdvancedPackageManager.Utilities.Console;

namespace Jalmemex.AdvancedPackageManager.Client.Service
{
    public class ServiceFactory
    {
        private static readonly IConsole console = ConsoleFactory.GetConsole();

        private static bool skipCertificateValidation = false;

        private static int connectionLimit = 8;

        static ServiceFactory() {
            ServicePointManager.ServerCertificateValidationCallback = ValidateServerCertificate;
            UpdateConnectionLimit(connectionLimit);
        }

        public static bool SkipCertificateValidation
        {
            get { return skipCertificateValidation; }
            set { skipCertificateValidation = value; }
        }

        public static int ConnectionLimit
        {
            get { return connectionLimit; }
            set {
                connectionLimit = value;
                // Pushes the new value to ServicePointManager right away, so the stored field and
                // the global default stay equal.
                UpdateConnectionLimit(connectionLimit);
            }
        }

        public static ServiceContext CreateServiceContext()
        {
            console.WriteDebugLine("Create service context");
            ServiceContext serviceContext = ServiceContext.NewServiceContext().Build();
            serviceContext.SetAttribute("skipCertificateValidation", skipCertificateValidation);
            return serviceContext;
        }

        public static T CreateService<T>()
        {
            console.WriteDebugLine("Create service with name '{0}'", typeof(T).FullName);
            // Activator.CreateInstance<T> needs a public parameterless constructor and throws
            // MissingMethodException otherwise.
            return Activator.CreateInstance<T>();
        }

        private static bool ValidateServerCertificate(object sender, X509Certificate certificate, X509Chain chain, System.Net.Security.SslPolicyErrors sslPolicyErrors)
        {
            // if there are no errors then return
            if (sslPolicyErrors == System.Net.Security.SslPolicyErrors.None || skipCertificateValidation)
            {
                return true;
            }

            // Reached only when the certificate has policy errors and skipping is off; the error
            // flags are logged and the certificate is rejected.
            console.WriteErrorLine("Certificate error: {0}", sslPolicyErrors);

            return false;
        }

        private static void UpdateConnectionLimit(int connectionLimit)
        {
            ServicePointManager.DefaultConnectionLimit = connectionLimit;
        }
    }
}
