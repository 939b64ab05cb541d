/*
 * Reads and writes values chunk by chunk, while delete, info, restrictions and search each send a
 * single request. GetKeyValue and SetKeyValue create one WebAsyncTask, start chunk 0 and return
 * that task at once. Each chunk's success callback starts the next chunk, so the chunks of a
 * transfer run one after another. The result handler is called only after the last chunk.
 * Checksums pass from chunk to chunk as previousHash. HashingAlgorithmHandler is read anew for
 * every chunk, so changing it during a transfer affects the chunks that follow.
 */
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using PrileNia.BlueCloud.Client.Model;
using PrileNia.BlueCloud.Client.Model.KeyValueStore;
using PrileNia.BlueCloud.Client.Web;
using PrileNia.VRHub.Client.Utilities.Logging;

namespace PrileNia.BlueCloud.Client.Service.KeyValueStore.V1
{
    /// <summary>
    /// Key-value store over the /v1/keyvalue endpoints. Values are sent and read in chunks, one
    /// request per chunk, each carrying a checksum chained from the one before by
    /// <see cref="HashingAlgorithmHandler"/>. A transfer canceled through its task calls no
    /// handler.
    /// </summary>
    public class KeyValueStoreService : AbstractService, IKeyValueStoreService
    {
        private static readonly ILogger logger = LoggerFactory.GetLogger();

        private const string KEY_VALUE_STORE_SERVICE_PATH = "/v1/keyvalue";

        private const int DEFAULT_CHUNK_SIZE = 1024 * 1024;

        /// <summary>
        /// Hash over the previous chunk's checksum and the chunk bytes; the first chunk gets null
        /// as previous hash. Writer and readers of a value have to use the same function; SHA-256
        /// of both, in hex, unless set.
        /// </summary>
        public HashingAlgorithmHandler HashingAlgorithmHandler { get; set; } = Sha256Chain;

        /// <summary>Size in bytes of the chunks an upload is split into; 1 MiB unless set.</summary>
        public int ChunkSize { get; set; } = DEFAULT_CHUNK_SIZE;

        /// <summary>
        /// Same as the overload below, without a progress handler.
        /// </summary>
        public IAsyncTask GetKeyValue(ServiceContext serviceContext, GetKeyValueParameters getKeyValueParameters,
                                      ResultHandler<GetKeyValueResult> resultHandler, ErrorHandler errorHandler)
        {
            return GetKeyValue(serviceContext, getKeyValueParameters, resultHandler, errorHandler, null);
        }

        public IAsyncTask GetKeyValue(ServiceContext serviceContext, GetKeyValueParameters getKeyValueParameters,
                                      ResultHandler<GetKeyValueResult> resultHandler, ErrorHandler errorHandler,
                                      ProgressHandler progressHandler)
        {
            logger.Debug("GetKeyValue");

            // One task spans all chunk requests of this read; each chunk request runs under it,
            // and each callback checks IsCanceled before asking for the next chunk.
            WebAsyncTask webAsyncTask = new WebAsyncTask();
            // The same result object is passed to every chunk callback and handed to resultHandler
            // at the end; path and key come from the parameters, not from the answers.
            GetKeyValueResult getKeyValueResult = new GetKeyValueResult();
            getKeyValueResult.Path = getKeyValueParameters.Path;
            getKeyValueResult.Key = getKeyValueParameters.Key;

            // Chunk 0 with no previous hash starts the chain.
            GetChunk(webAsyncTask, serviceContext, getKeyValueParameters, 0, null, getKeyValueResult,
                     resultHandler, errorHandler, progressHandler);

            return webAsyncTask;
        }

        /// <summary>
        /// Requests one chunk and, once it passed the checksum check, the next one, until the
        /// number of chunks in the info of the first answer is reached.
        /// </summary>
        private void GetChunk(WebAsyncTask webAsyncTask, ServiceContext serviceContext, GetKeyValueParameters getKeyValueParameters,
                              int chunkNumber, string previousHash, GetKeyValueResult getKeyValueResult,
                              ResultHandler<GetKeyValueResult> resultHandler, ErrorHandler errorHandler,
                              ProgressHandler progressHandler)
        {
            // Chunk 0 goes without a chunk number, so an unchunked value comes back whole.
            GetKeyValueParameters chunkParameters = getKeyValueParameters.GetNextChunk(chunkNumber);

            // Path and key are both escaped for the query; a null key is sent as an empty key=.
            string path = Uri.EscapeDataString(chunkParameters.Path);
            string key = Uri.EscapeDataString(chunkParameters.Key ?? string.Empty);
            // The chunkNumber query parameter is added only when GetNextChunk set a chunk number.
            WebRequestBuilder webRequestBuilder = WebRequestBuilder
                                                        .NewWebRequest(chunkParameters.ChunkNumber.HasValue
                                                        ? serviceContext.GetServiceUrl("{0}?path={1}&key={2}&chunkNumber={3}",
                                                            KEY_VALUE_STORE_SERVICE_PATH, path, key, chunkParameters.ChunkNumber.Value)
                                                        : serviceContext.GetServiceUrl("{0}?path={1}&key={2}",
                                                            KEY_VALUE_STORE_SERVICE_PATH, path, key));

            webRequestBuilder.WithMethod("GET");
            webRequestBuilder.WithHeader("Authorization", serviceContext.GetAttribute<string>("authorization"));

            ExecuteWebRequest<GetKeyValueResult>(webAsyncTask, webRequestBuilder, (sender, chunk) =>
            {
                // The info of the first answer holds the layout of all chunks.
                KeyValueInfoResult info = getKeyValueResult.HasInfo ? getKeyValueResult.Info : chunk.Info;
                // Process gets the previous chunk's checksum and the current hashing function.
                // When it returns false, the chain stops with a 400 ERROR_CHECKSUM_MISMATCH that
                // is built here, not by the server, and resultHandler is never called.
                if (!getKeyValueResult.Process(chunk, info, previousHash, HashingAlgorithmHandler))
                {
                    errorHandler(this, ErrorResult
                        .NewErrorResult()
                        .WithStatus(400)
                        .WithError("ERROR_CHECKSUM_MISMATCH")
                        .WithMessage("Checksum of chunk " + chunkNumber + " does not match")
                        .WithPath(KEY_VALUE_STORE_SERVICE_PATH)
                        .Build());
                    return;
                }

                // Without chunk info, the value counts as one chunk. Example: with 4 chunks,
                // progress after chunk 0 is 1/4 = 0.25 and after chunk 3 is 4/4 = 1.0. Math.Min
                // caps the value at 1.0 should chunkNumber + 1 exceed the count.
                int numberOfChunks = info.HasChunkInfo ? info.ChunkInfo.NumberOfChunks : 1;
                if (progressHandler != null)
                    progressHandler(this, new Progress(Math.Min(1.0, (double) (chunkNumber + 1) / numberOfChunks)));

                // A cancel from the progress handler stops here as well.
                if (webAsyncTask.IsCanceled)
                    return;

                // A next chunk is requested only when the info describes chunks and HasNextChunk
                // agrees; this chunk's checksum becomes the previous hash of the next request.
                if (info.HasChunkInfo && getKeyValueParameters.HasNextChunk(chunkNumber + 1, numberOfChunks))
                {
                    GetChunk(webAsyncTask, serviceContext, getKeyValueParameters, chunkNumber + 1, chunk.Checksum,
                             getKeyValueResult, resultHandler, errorHandler, progressHandler);
                }
                else
                {
                    // Only the last chunk's checksum is kept on the result; through the chaining
                    // it depends on every earlier chunk.
                    getKeyValueResult.Checksum = chunk.Checksum;
                    resultHandler(this, getKeyValueResult);
                }
            }, errorHandler);
        }

        /// <summary>
        /// Same as the overload below, without a progress handler.
        /// </summary>
        public IAsyncTask SetKeyValue(ServiceContext serviceContext, SetKeyValueParameters setKeyValueParameters,
                                      ResultHandler<DefaultResult> resultHandler, ErrorHandler errorHandler)
        {
            return SetKeyValue(serviceContext, setKeyValueParameters, resultHandler, errorHandler, null);
        }

        public IAsyncTask SetKeyValue(ServiceContext serviceContext, SetKeyValueParameters setKeyValueParameters,
                                      ResultHandler<DefaultResult> resultHandler, ErrorHandler errorHandler,
                                      ProgressHandler progressHandler)
        {
            logger.Debug("SetKeyValue");

            // As for reads, one task covers every chunk request of the upload, and each callback
            // checks it before sending the next chunk.
            WebAsyncTask webAsyncTask = new WebAsyncTask();

            // The chunk size is taken once, so all chunks of this transfer have the same size.
            SetChunk(webAsyncTask, serviceContext, setKeyValueParameters, ChunkSize, 0, null, resultHandler, errorHandler, progressHandler);

            return webAsyncTask;
        }

        /// <summary>
        /// Sends one chunk and, once the server accepted it, the next one. The value needs its
        /// info (at least the size), as set by the builder's WithValue(value, contentType).
        /// </summary>
        private void SetChunk(WebAsyncTask webAsyncTask, ServiceContext serviceContext, SetKeyValueParameters setKeyValueParameters,
                              int chunkSize, int chunkNumber, string previousHash,
                              ResultHandler<DefaultResult> resultHandler, ErrorHandler errorHandler,
                              ProgressHandler progressHandler)
        {
            // Recomputed for every chunk from the same chunkSize, so it stays the same along the
            // chain; it only feeds the progress value.
            int numberOfChunks = setKeyValueParameters.GetNumberOfChunks(chunkSize);
            // Gets the previous chunk's checksum and the hashing function, so each chunk sent
            // carries a checksum chained from the one before.
            SetKeyValueParameters chunk = setKeyValueParameters.GetNextChunk(chunkNumber, chunkSize, previousHash, HashingAlgorithmHandler);

            WebRequestBuilder webRequestBuilder = WebRequestBuilder
                                                        .NewWebRequest(serviceContext.GetServiceUrl("{0}", KEY_VALUE_STORE_SERVICE_PATH));

            // Every chunk is a POST of that chunk's parameters as JSON; the URL has no query
            // string, unlike the reads and the delete.
            webRequestBuilder.WithMethod("POST");
            webRequestBuilder.WithHeader("Authorization", serviceContext.GetAttribute<string>("authorization"));
            webRequestBuilder.WithJsonContent(chunk);

            ExecuteWebRequest<DefaultResult>(webAsyncTask, webRequestBuilder, (sender, result) =>
            {
                // A count of 0 reports 1.0. Example: 3 chunks report about 0.333, 0.667 and then
                // 1.0.
                if (progressHandler != null)
                    progressHandler(this, new Progress(numberOfChunks > 0 ? Math.Min(1.0, (double) (chunkNumber + 1) / numberOfChunks) : 1.0));

                // A cancel from the progress handler stops here as well.
                if (webAsyncTask.IsCanceled)
                    return;

                // A value of one chunk went whole, without chunk number, so nothing follows.
                if (chunk.ChunkNumber.HasValue && setKeyValueParameters.HasNextChunk(chunkNumber + 1, chunkSize))
                {
                    // This chunk's checksum becomes previousHash for the next one, and chunkSize
                    // is passed on unchanged.
                    SetChunk(webAsyncTask, serviceContext, setKeyValueParameters, chunkSize, chunkNumber + 1, chunk.Checksum,
                             resultHandler, errorHandler, progressHandler);
                }
                else
                {
                    // Only the server's answer to the last chunk reaches resultHandler; the
                    // answers to earlier chunks go no further than their callbacks.
                    resultHandler(this, result);
                }
            }, errorHandler);
        }

        /// <summary>
        /// Hashes the ASCII bytes of the previous hash followed by the chunk bytes, and returns the
        /// 32-byte SHA-256 as 64 lower-case hex characters. For the first chunk previousHash is
        /// null, so only the chunk bytes are hashed.
        /// </summary>
        private static string Sha256Chain(object sender, string previousHash, byte[] data)
        {
            byte[] previous = Encoding.ASCII.GetBytes(previousHash ?? "");
            return Convert.ToHexString(SHA256.HashData(previous.Concat(data).ToArray())).ToLowerInvariant();
        }

        public void DeleteKeyValue(ServiceContext serviceContext, DeleteKeyValueParameters deleteKeyValueParameters,
                                   ResultHandler<DefaultResult> resultHandler, ErrorHandler errorHandler)
        {
            logger.Debug("DeleteKeyValue");

            // Delete, info and restrictions all name the value by path and key in the query, with
            // a null key sent as empty.
            WebRequestBuilder webRequestBuilder = WebRequestBuilder
                                                        .NewWebRequest(serviceContext.GetServiceUrl("{0}?path={1}&key={2}",
                                                        KEY_VALUE_STORE_SERVICE_PATH,
                                                        Uri.EscapeDataString(deleteKeyValueParameters.Path),
                                                        Uri.EscapeDataString(deleteKeyValueParameters.Key ?? string.Empty)));

            webRequestBuilder.WithMethod("DELETE");
            webRequestBuilder.WithHeader("Authorization", serviceContext.GetAttribute<string>("authorization"));

            // Returns nothing, unlike the chunked reads and writes, so the caller gets no task for
            // this request.
            ExecuteWebRequest(webRequestBuilder, resultHandler, errorHandler);
        }

        public void GetKeyValueInfo(ServiceContext serviceContext, GetKeyValueInfoParameters getKeyValueInfoParameters,
                                    ResultHandler<GetKeyValueInfoResult> resultHandler, ErrorHandler errorHandler)
        {
            logger.Debug("GetKeyValueInfo");

            // The info endpoint is a sub-path of the same base; its answer goes to the handler
            // without any checksum processing.
            WebRequestBuilder webRequestBuilder = WebRequestBuilder
                                                        .NewWebRequest(serviceContext.GetServiceUrl("{0}/info?path={1}&key={2}",
                                                        KEY_VALUE_STORE_SERVICE_PATH,
                                                        Uri.EscapeDataString(getKeyValueInfoParameters.Path),
                                                        Uri.EscapeDataString(getKeyValueInfoParameters.Key ?? string.Empty)));

            webRequestBuilder.WithMethod("GET");
            webRequestBuilder.WithHeader("Authorization", serviceContext.GetAttribute<string>("authorization"));

            ExecuteWebRequest(webRequestBuilder, resultHandler, errorHandler);
        }

        public void GetRestrictions(ServiceContext serviceContext, GetRestrictionsParameters getRestrictionsParameters,
                                    ResultHandler<GetRestrictionsResult> resultHandler, ErrorHandler errorHandler)
        {
            logger.Debug("GetRestrictions");

            // Restrictions are read and written at the same /restrictions URL: GET here, PUT in
            // SetRestrictions.
            WebRequestBuilder webRequestBuilder = WebRequestBuilder
                                                        .NewWebRequest(serviceContext.GetServiceUrl("{0}/restrictions?path={1}&key={2}",
                                                        KEY_VALUE_STORE_SERVICE_PATH,
                                                        Uri.EscapeDataString(getRestrictionsParameters.Path),
                                                        Uri.EscapeDataString(getRestrictionsParameters.Key ?? string.Empty)));

            webRequestBuilder.WithMethod("GET");
            webRequestBuilder.WithHeader("Authorization", serviceContext.GetAttribute<string>("authorization"));

            ExecuteWebRequest(webRequestBuilder, resultHandler, errorHandler);
        }

        public void SetRestrictions(ServiceContext serviceContext, SetRestrictionsParameters setRestrictionsParameters,
                                    ResultHandler<DefaultResult> resultHandler, ErrorHandler errorHandler)
        {
            logger.Debug("SetRestrictions");

            // Path and key are not part of the JSON body, only of the query.
            WebRequestBuilder webRequestBuilder = WebRequestBuilder
                                                        .NewWebRequest(serviceContext.GetServiceUrl("{0}/restrictions?path={1}&key={2}",
                                                        KEY_VALUE_STORE_SERVICE_PATH,
                                                        Uri.EscapeDataString(setRestrictionsParameters.Path),
                                                        Uri.EscapeDataString(setRestrictionsParameters.Key ?? string.Empty)));

            webRequestBuilder.WithMethod("PUT");
            webRequestBuilder.WithHeader("Authorization", serviceContext.GetAttribute<string>("authorization"));
            // The whole parameter object becomes the body; which of its fields appear depends on
            // its own JSON attributes.
            webRequestBuilder.WithJsonContent(setRestrictionsParameters);

            ExecuteWebRequest(webRequestBuilder, resultHandler, errorHandler);
        }

        public void SearchKeyValues(ServiceContext serviceContext, SearchKeyValuesParameters searchKeyValuesParameters,
                                    ResultHandler<SearchKeyValuesResult> resultHandler, ErrorHandler errorHandler)
        {
            logger.Debug("SearchKeyValues");

            // Unlike the other calls, the path is first run through Path.Resolve and its ToString
            // before escaping. recursive is sent as the literal true or false, and a null query or
            // null selectors go as empty values.
            WebRequestBuilder webRequestBuilder = WebRequestBuilder
                                                        .NewWebRequest(serviceContext.GetServiceUrl("{0}/search?path={1}&query={2}&recursive={3}&selectors={4}",
                                                        KEY_VALUE_STORE_SERVICE_PATH,
                                                        Uri.EscapeDataString(Model.KeyValueStore.Path.Resolve(searchKeyValuesParameters.Path).ToString()),
                                                        Uri.EscapeDataString(searchKeyValuesParameters.Query ?? string.Empty),
                                                        searchKeyValuesParameters.Recursive ? "true" : "false",
                                                        Uri.EscapeDataString(searchKeyValuesParameters.Selectors ?? string.Empty)));

            webRequestBuilder.WithMethod("GET");
            webRequestBuilder.WithHeader("Authorization", serviceContext.GetAttribute<string>("authorization"));

            ExecuteWebRequest(webRequestBuilder, resultHandler, errorHandler);
        }
    }
}
