/*
 * User access level with two values: restricted (0) and full (1).
 */
namespace PrileNia.BlueCloud.Client.Model.User
{
  public enum AccessLevel
  {
    RESTRICTED = 0,
    
    FULL = 1
  }
}
