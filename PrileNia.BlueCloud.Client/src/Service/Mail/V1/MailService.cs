using PrileNia.BlueCloud.Client.Model;
using PrileNia.BlueCloud.Client.Model.Mail;
using PrileNia.BlueCloud.Client.Web;
using PrileNia.VRHub.Client.Utilities.Logging;

namespace PrileNia.BlueCloud.Client.Service.Mail.V1
{
    /// <summary>
    /// Sends a mail message through ExecuteWebRequest, which delivers the outcome to the handlers
    /// passed in.
    /// </summary>
    public class MailService : AbstractService, IMailService
    {
        private static readonly ILogger logger = LoggerFactory.GetLogger();

        private const string MAIL_SERVICE_PATH = "/v1/mail";

        /// <summary> Send a mail message </summary>
        /// <param name="serviceContext"> context info for the service layer usage </param>
        /// <param name="sendMessageParameters">  Parameters </param>
        /// <param name="resultHandler"> handle successful request </param>
        /// <param name="errorHandler"> handle error response </param>
        public void SendMessage(ServiceContext serviceContext, SendMessageParameters sendMessageParameters, ResultHandler<DefaultResult> resultHandler, ErrorHandler errorHandler)
        {
            logger.Debug("SendMessage");

            WebRequestBuilder webRequestBuilder = WebRequestBuilder
                                                    .NewWebRequest(serviceContext.GetServiceUrl("{0}/send",
                                                    MAIL_SERVICE_PATH));

            webRequestBuilder.WithMethod("POST");
            webRequestBuilder.WithHeader("Authorization", serviceContext.GetAttribute<string>("authorization"));
            // The account name, template and message form the JSON body; attachment data is
            // written as base64.
            webRequestBuilder.WithJsonContent(sendMessageParameters);

            ExecuteWebRequest(webRequestBuilder, resultHandler, errorHandler);
        }
    }
}
