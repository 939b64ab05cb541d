/*
 * Contract for sending a mail message. Completion or failure comes back through the DefaultResult
 * or ErrorHandler callbacks.
 */
using PrileNia.BlueCloud.Client.Model;
using PrileNia.BlueCloud.Client.Model.Mail;

namespace PrileNia.BlueCloud.Client.Service.Mail
{
  public interface IMailService
  {
    void SendMessage(ServiceContext serviceContext, SendMessageParameters sendMessageParameters,
                     ResultHandler<DefaultResult> resultHandler, ErrorHandler errorHandler);
  }
}
