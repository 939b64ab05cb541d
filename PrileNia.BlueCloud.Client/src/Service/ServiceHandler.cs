/*
 * Same shape as ResultHandler, but a distinct delegate type that cannot be used in its place.
 */
namespace PrileNia.BlueCloud.Client.Service
{
  public delegate void ServiceHandler<T>(object sender, T result);
}
