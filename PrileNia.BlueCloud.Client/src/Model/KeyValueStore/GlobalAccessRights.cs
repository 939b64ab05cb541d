namespace PrileNia.BlueCloud.Client.Model.KeyValueStore
{
  /// <summary>
  /// Store-wide access policy; the numeric values are part of the wire contract and must not be
  /// renumbered.
  /// </summary>
  public enum GlobalAccessRights
  {
    /// allow anonymous/public writing and reading
    NO_RESTRICTIONS = 0,

    /// allow anonymous writing but only allows reading for authorized users.
    WRITING_RESTRICTED = 1,

    /// allow neither anonymous writing nor reading.
    /// Only users granted access are permitted to write/read to/from this key value store.
    READING_AND_WRITING_RESTRICTED = 2 
  }
}
