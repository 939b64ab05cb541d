/*
 * Callback receiving a Progress value; the key-value get and set overloads accept one.
 */
namespace PrileNia.BlueCloud.Client.Model
{
  public delegate void ProgressHandler(object sender, Progress progress);
}
