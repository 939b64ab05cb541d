/*
 * Generic success callback that the service interfaces here use to deliver typed results.
 */
namespace PrileNia.BlueCloud.Client.Model
{
  public delegate void ResultHandler<T>(object sender, T result);
}
