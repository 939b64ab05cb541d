/*
 * Callback returning a string hash computed from a previous hash and the given bytes.
 */
namespace PrileNia.BlueCloud.Client.Model
{
  public delegate string HashingAlgorithmHandler(object sender, string previousHash, byte[] data);
}
