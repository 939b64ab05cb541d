namespace PrileNia.BlueCloud.Client.Web
{
  /// <summary>
  /// Handle for a running request that the caller can cancel.
  /// </summary>
  public interface IAsyncTask
  {
    /// <summary>Returns whether the task was canceled or not.
    /// 
    /// </summary>
    /// <returns>Boolean value indicating if the task was canceled or not.</returns>
    bool IsCanceled { get; }
    
    /// <summary>Call this method to cancel the request.
    /// 
    /// </summary>
    void Cancel();
  }
}
