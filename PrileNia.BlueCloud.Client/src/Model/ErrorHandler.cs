/*
 * Callback signature through which the services here report an ErrorResult, alongside the sender.
 */
namespace PrileNia.BlueCloud.Client.Model
{
  public delegate void ErrorHandler(object sender, ErrorResult result);
}
