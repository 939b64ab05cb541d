using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using PrileNia.BlueCloud.Client.Model;
using PrileNia.BlueCloud.Client.Model.KeyValueStore;
using PrileNia.BlueCloud.Client.Model.User;
using PrileNia.BlueCloud.Client.Service;
using PrileNia.BlueCloud.Client.Service.KeyValueStore.V1;
using PrileNia.BlueCloud.Client.Service.User.V1;
using PrileNia.BlueCloud.Client.Web;
using StandIn.BackEnd;
using Xunit;

namespace PrileNia.BlueCloud.Client.Tests
{
    /// <summary>
    /// The key-value store job (chunked set and get with progress, info, restrictions, search,
    /// delete), a canceled transfer, and the rules it rests on, against the back end stand-in.
    /// </summary>
    public class KeyValueStoreTests
    {
        /// <summary>
        /// Bytes per chunk for every service made here; the progress and chunk counts asserted
        /// below are derived from it, e.g. 4500 bytes split as 1000+1000+1000+1000+500, which is
        /// five chunks.
        /// </summary>
        private const int CHUNK_SIZE = 1000;

        /// <summary>SHA-256 over the previous checksum (ASCII, none for the first chunk) and the chunk, as hex.</summary>
        /// <summary>The id the stand-in gives the user of the context (from the token).</summary>
        private static string UserId(ServiceContext context)
        {
            // The owner id that GetRestrictions reports is compared against this, so it must come
            // from the same signed-in context.
            return Calls.Result<GetLoggedInUserResult>((ok, fail) => ServiceFactory.CreateService<UserService>().GetLoggedInUser(context, ok, fail)).Id;
        }

        private static KeyValueStoreService NewService()
        {
            KeyValueStoreService service = ServiceFactory.CreateService<KeyValueStoreService>();
            // Set before any call, since the chunk count of every transfer in these tests depends
            // on it.
            service.ChunkSize = CHUNK_SIZE;
            return service;
        }

        private static byte[] RandomBytes(int length)
        {
            byte[] data = new byte[length];
            // Seeding with the length makes the data repeatable without a shared Random.
            new Random(length).NextBytes(data);
            return data;
        }

        private static SetKeyValueParameters Value(string path, string key, byte[] data)
        {
            // Shorthand for an upload with a fixed content type, used where the info does not
            // matter.
            return SetKeyValueParameters.NewSetKeyValueParameters().WithPath(path).WithKey(key)
                .WithValue(data, "application/octet-stream").Build();
        }

        private static GetKeyValueParameters Key(string path, string key)
        {
            return GetKeyValueParameters.NewGetKeyValueParameters().WithPath(path).WithKey(key).Build();
        }

        [Fact]
        public void StoresAChunkedValueAndReadsItBack()
        {
            using (BackEnd backEnd = BackEnd.Start(0))
            {
                ServiceContext context = Calls.SignedIn(backEnd, "alice");
                KeyValueStoreService service = NewService();
                // 4500 bytes with CHUNK_SIZE 1000 gives four full chunks and one of 500.
                byte[] data = RandomBytes(4500);
                DateTime expireAt = new DateTime(2030, 1, 2, 3, 4, 5);

                List<double> uploaded = new List<double>();
                // The path is given without a leading slash but read back as "/docs" below, so the
                // test also checks that paths are normalized.
                SetKeyValueParameters set = SetKeyValueParameters.NewSetKeyValueParameters().WithPath("docs").WithKey("report.bin").WithValue(data)
                    .WithInfo(KeyValueInfo.NewKeyValueInfo().WithContentType("application/octet-stream").WithSize(data.Length)
                        .WithExpireAt(expireAt).WithAttribute("origin", "test"))
                    .Build();
                Assert.True(Calls.Result<DefaultResult>((ok, fail) => service.SetKeyValue(context, set, ok, fail, (s, p) => uploaded.Add(p.Value))).Success);
                // Progress counts chunks, not bytes: bytes would give 1000/4500 ≈ 0.222 first,
                // while the expected values are 1/5, 2/5 and so on; rounding hides float error
                // such as 0.6000000000000001.
                Assert.Equal(new[] { 0.2, 0.4, 0.6, 0.8, 1.0 }, uploaded.Select(v => Math.Round(v, 3)));

                List<double> downloaded = new List<double>();
                // The download reports progress per chunk as well, hence five calls ending at 1.0
                // and the path returned in its "/docs" form.
                GetKeyValueResult got = Calls.Result<GetKeyValueResult>((ok, fail) => service.GetKeyValue(context, Key("/docs", "report.bin"), ok, fail, (s, p) => downloaded.Add(p.Value)));
                Assert.Equal(data, got.Value);
                Assert.Equal("/docs", got.Path);
                Assert.Equal(5, downloaded.Count);
                Assert.Equal(1.0, downloaded.Last(), 3);

                GetKeyValueInfoResult info = Calls.Result<GetKeyValueInfoResult>((ok, fail) => service.GetKeyValueInfo(context,
                    GetKeyValueInfoParameters.NewGetKeyValueInfoParameters().WithPath("/docs").WithKey("report.bin").Build(), ok, fail));
                Assert.Equal("application/octet-stream", info.ContentType);
                Assert.Equal(4500, info.Size);
                Assert.Equal(expireAt, info.ExpireAt);
                Assert.Equal("test", info.Attributes["origin"]);
                Assert.True(info.CreationTime > DateTime.MinValue);

                // Restrictions are set and read back on the same key, so the owner is the uploader
                // and the single user entry is the one granted here.
                Calls.Result<DefaultResult>((ok, fail) => service.SetRestrictions(context, SetRestrictionsParameters.NewSetRestrictionsParameters()
                    .WithPath("/docs").WithKey("report.bin").WithGlobalAccessRights(GlobalAccessRights.WRITING_RESTRICTED)
                    .WithUserAccess("someone-else", UserAccessRight.CAN_READ_AND_WRITE).Build(), ok, fail));
                GetRestrictionsResult restrictions = Calls.Result<GetRestrictionsResult>((ok, fail) => service.GetRestrictions(context,
                    GetRestrictionsParameters.NewGetRestrictionsParameters().WithPath("/docs").WithKey("report.bin").Build(), ok, fail));
                Assert.Equal(UserId(context), restrictions.OwnerId);
                Assert.Equal(GlobalAccessRights.WRITING_RESTRICTED, restrictions.GlobalAccessRights);
                Assert.Equal("someone-else", Assert.Single(restrictions.UserAccessList).UserId);
                Assert.Equal(UserAccessRight.CAN_READ_AND_WRITE, restrictions.UserAccessList[0].UserAccessRight);

                // A value that fits into one chunk goes whole.
                Calls.Result<DefaultResult>((ok, fail) => service.SetKeyValue(context, SetKeyValueParameters.NewSetKeyValueParameters()
                    .WithPath("/docs/2024").WithKey("report-notes").WithValueText("Grüße").Build(), ok, fail));
                // "Grüße" is far below CHUNK_SIZE, and the round trip checks that text survives
                // the value encoding.
                Assert.Equal("Grüße", Calls.Result<GetKeyValueResult>((ok, fail) => service.GetKeyValue(context, Key("/docs/2024", "report-notes"), ok, fail)).GetValueText());

                // A recursive search from "/docs" for "report" must find both keys, one per path,
                // in this order; SELECTOR_INFO is what makes Info available on each hit.
                SearchKeyValuesResult all = Calls.Result<SearchKeyValuesResult>((ok, fail) => service.SearchKeyValues(context, SearchKeyValuesParameters.NewSearchKeyValuesParameters()
                    .WithPath("/docs").WithQuery("report").WithRecursive(true).WithSelector(SearchKeyValuesParameters.Builder.SELECTOR_INFO).Build(), ok, fail));
                Assert.Equal(new[] { "/docs", "/docs/2024" }, all.Paths.Select(p => p.Path));
                Assert.Equal(new[] { "report.bin", "report-notes" }, all.KeyValues.Select(k => k.Key));
                // Index 1 is the text value, whose content type the text setter made "text/plain"
                // without it being given.
                Assert.Equal("text/plain", all.KeyValues[1].Info.ContentType);
                Assert.Equal("test", all.KeyValues[0].Info.Attributes["origin"]);
                // Without recursion only "/docs" itself is searched, and "report-notes" lives in
                // "/docs/2024", so nothing matches.
                SearchKeyValuesResult here = Calls.Result<SearchKeyValuesResult>((ok, fail) => service.SearchKeyValues(context, SearchKeyValuesParameters.NewSearchKeyValuesParameters()
                    .WithPath("/docs").WithQuery("notes").Build(), ok, fail));
                Assert.Empty(here.KeyValues);

                Assert.True(Calls.Result<DefaultResult>((ok, fail) => service.DeleteKeyValue(context,
                    DeleteKeyValueParameters.NewDeleteKeyValueParameters().WithPath("/docs").WithKey("report.bin").Build(), ok, fail)).Success);
                // After the delete the same read fails with status 404 instead of a value.
                Assert.Equal(404, Calls.Error<GetKeyValueResult>((ok, fail) => service.GetKeyValue(context, Key("/docs", "report.bin"), ok, fail)).Status);
            }
        }

        [Fact]
        public void ACanceledTransferSendsNoFurtherChunkAndCallsNoHandler()
        {
            using (BackEnd backEnd = BackEnd.Start(0))
            {
                ServiceContext context = Calls.SignedIn(backEnd, "bob");
                KeyValueStoreService service = NewService();
                IAsyncTask task = null;
                List<double> progress = new List<double>();
                int handlersCalled = 0;
                using (ManualResetEventSlim started = new ManualResetEventSlim())
                using (ManualResetEventSlim canceled = new ManualResetEventSlim())
                {
                    // Ten chunks, so cancelling after the third progress call leaves seven that
                    // must never be sent.
                    task = service.SetKeyValue(context, Value("/big", "data", RandomBytes(10 * CHUNK_SIZE)),
                        (s, r) => Interlocked.Increment(ref handlersCalled), (s, e) => Interlocked.Increment(ref handlersCalled),
                        (s, p) =>
                        {
                            progress.Add(p.Value);
                            if (progress.Count == 3)
                            {
                                // The third progress call can arrive before SetKeyValue has
                                // returned and task is assigned; waiting for started makes sure
                                // task is set before Cancel.
                                started.Wait();
                                task.Cancel();
                                canceled.Set();
                            }
                        });
                    // Released only after task holds the returned value.
                    started.Set();
                    Assert.True(canceled.Wait(TimeSpan.FromSeconds(30)), "the transfer did not get to chunk 3");
                }
                // Gives any chunk or handler that would still follow the cancel time to show up
                // before the checks.
                Thread.Sleep(500);

                Assert.True(task.IsCanceled);
                // Exactly three means no progress, and so no chunk, came after the cancel.
                Assert.Equal(3, progress.Count);
                Assert.Equal(0, handlersCalled);
                // The upload never finished, so there is no value.
                Assert.Equal(404, Calls.Error<GetKeyValueResult>((ok, fail) => service.GetKeyValue(context, Key("/big", "data"), ok, fail)).Status);

                // Canceled while its first request is on its way: still no handler, and no crash.
                service.GetKeyValue(context, Key("/big", "data"), (s, r) => Interlocked.Increment(ref handlersCalled),
                    (s, e) => Interlocked.Increment(ref handlersCalled)).Cancel();
                // Same wait as above, now for a cancel issued right after the request was started.
                Thread.Sleep(500);
                Assert.Equal(0, handlersCalled);
            }
        }

        [Fact]
        public void ABrokenChecksumChainIsDetected()
        {
            using (BackEnd backEnd = BackEnd.Start(0))
            {
                ServiceContext context = Calls.SignedIn(backEnd, "carol");
                KeyValueStoreService writer = NewService();
                int calls = 0;
                // The third chunk's checksum goes wrong on the way in.
                HashingAlgorithmHandler sha256Chain = writer.HashingAlgorithmHandler;
                // With one call per chunk, the third call belongs to chunk index 2 and returns a
                // fixed string instead of the chained hash.
                writer.HashingAlgorithmHandler = (sender, previousHash, data) => ++calls == 3 ? "0000" : sha256Chain(sender, previousHash, data);
                // The upload itself succeeds, so the writer does not check the chain it sends.
                Calls.Result<DefaultResult>((ok, fail) => writer.SetKeyValue(context, Value("/", "broken", RandomBytes(4 * CHUNK_SIZE)), ok, fail));

                // A fresh service with the default hashing reads the value back, and it is the
                // reader that finds the mismatch and names chunk index 2.
                ErrorResult error = Calls.Error<GetKeyValueResult>((ok, fail) => NewService().GetKeyValue(context, Key("/", "broken"), ok, fail));
                Assert.Equal("ERROR_CHECKSUM_MISMATCH", error.Error);
                Assert.Contains("chunk 2", error.Message);
            }
        }
    }
}
