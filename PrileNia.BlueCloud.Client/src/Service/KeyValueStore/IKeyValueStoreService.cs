/*
 * Contract for a key-value store: reading, writing and deleting values, reading metadata, managing
 * access restrictions and searching. Only GetKeyValue and SetKeyValue return an IAsyncTask, which
 * lets the caller cancel the request or check whether it was canceled; the other calls return
 * nothing. Those two also have overloads taking a ProgressHandler for progress reports during the
 * transfer.
 */
using PrileNia.BlueCloud.Client.Model;
using PrileNia.BlueCloud.Client.Model.KeyValueStore;
using PrileNia.BlueCloud.Client.Web;

namespace PrileNia.BlueCloud.Client.Service.KeyValueStore
{
  public interface IKeyValueStoreService
  {
    /// <summary>
    /// Overload without progress reporting; the returned task still allows cancellation.
    /// </summary>
    IAsyncTask GetKeyValue(ServiceContext serviceContext, GetKeyValueParameters getKeyValueParameters,
                           ResultHandler<GetKeyValueResult> resultHandler, ErrorHandler errorHandler);

    IAsyncTask GetKeyValue(ServiceContext serviceContext, GetKeyValueParameters getKeyValueParameters,
                           ResultHandler<GetKeyValueResult> resultHandler, ErrorHandler errorHandler, 
                           ProgressHandler progressHandler);

    IAsyncTask SetKeyValue(ServiceContext serviceContext, SetKeyValueParameters setKeyValueParameters,
                           ResultHandler<DefaultResult> resultHandler, ErrorHandler errorHandler);

    IAsyncTask SetKeyValue(ServiceContext serviceContext, SetKeyValueParameters setKeyValueParameters,
                           ResultHandler<DefaultResult> resultHandler, ErrorHandler errorHandler,
                           ProgressHandler progressHandler);

    /// <summary>
    /// Delete and the calls after it return no IAsyncTask, so this interface offers no handle to
    /// cancel them.
    /// </summary>
    void DeleteKeyValue(ServiceContext serviceContext, DeleteKeyValueParameters deleteKeyValueParameters,
                        ResultHandler<DefaultResult> resultHandler, ErrorHandler errorHandler);

    void GetKeyValueInfo(ServiceContext serviceContext, GetKeyValueInfoParameters getKeyValueInfoParameters,
                         ResultHandler<GetKeyValueInfoResult> resultHandler, ErrorHandler errorHandler);

    void GetRestrictions(ServiceContext serviceContext, GetRestrictionsParameters getRestrictionsParameters,
                         ResultHandler<GetRestrictionsResult> resultHandler, ErrorHandler errorHandler);

    void SetRestrictions(ServiceContext serviceContext, SetRestrictionsParameters setRestrictionsParameters,
                         ResultHandler<DefaultResult> resultHandler, ErrorHandler errorHandler);

    void SearchKeyValues(ServiceContext serviceContext, SearchKeyValuesParameters searchKeyValuesParameters,
                         ResultHandler<SearchKeyValuesResult> resultHandler, ErrorHandler errorHandler);
  }
}
