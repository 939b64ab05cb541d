/*
 * Per-user access levels, ordered from no access through read to read and write.
 */
namespace PrileNia.BlueCloud.Client.Model.KeyValueStore
{
  public enum UserAccessRight
  {
    NO_ACCESS = 0,

    CAN_READ = 1,

    CAN_READ_AND_WRITE = 2 
  }
}
