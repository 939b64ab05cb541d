// Stand-in for the BlueCloud back end: the key-value store. Values arrive whole or in chunks
// with the checksums the client computed; they are stored and sent back as they came, without
// knowing the hash. An entry has info, an owner (the user who first set it) and access rights.
// Kept in memory per back end; nothing expires.
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json.Linq;

namespace StandIn.BackEnd
{
    internal static class KeyValueStore
    {
        private const int NO_ACCESS = 0;
        private const int CAN_READ = 1;
        private const int CAN_READ_AND_WRITE = 2;

        private static readonly string[] UserAccessRights = { "NO_ACCESS", "CAN_READ", "CAN_READ_AND_WRITE" };

        private static readonly string[] GlobalAccessRights = { "NO_RESTRICTIONS", "WRITING_RESTRICTED", "READING_AND_WRITING_RESTRICTED" };

        private class Entry
        {
            public State.Tenant Tenant;
            public string Path;
            public string Key;
            public List<byte[]> Chunks = new List<byte[]>();
            public List<string> Checksums = new List<string>();
            public string ContentType;
            public int Size;
            /// <summary>Null for a value sent whole.</summary>
            public JObject ChunkInfo;
            public DateTime CreationTime;
            public DateTime LastModifiedTime;
            public JToken ExpireAt;
            public JObject Attributes;
            public string OwnerId;
            public string GlobalAccessRights = "NO_RESTRICTIONS";
            public Dictionary<string, string> UserAccessRights = new Dictionary<string, string>();
        }

        /// <summary>A chunked value being received; it becomes an entry with its last chunk.</summary>
        private class Upload
        {
            public State.User User;
            public Entry Entry;
            public int NumberOfChunks;
        }

        public static void Map(WebApplication app, State state)
        {
            List<Entry> entries = new List<Entry>();
            List<Upload> uploads = new List<Upload>();

            app.MapPost("/v1/keyvalue", async context =>
            {
                JObject body = await BackEnd.Body(context);
                string message;
                lock (state.Gate)
                {
                    message = Set(state.Authenticate(context), body, entries, uploads);
                }
                await BackEnd.Success(context, message);
            });

            app.MapGet("/v1/keyvalue", async context =>
            {
                JObject answer;
                lock (state.Gate)
                {
                    State.User user = state.Authenticate(context);
                    Entry entry = Find(entries, user, context);
                    Require(entry, user, CAN_READ);
                    string chunkNumberText = context.Request.Query["chunkNumber"];
                    int chunkNumber = 0;
                    if (!string.IsNullOrEmpty(chunkNumberText) && (!int.TryParse(chunkNumberText, out chunkNumber) || chunkNumber < 0 || chunkNumber >= entry.Chunks.Count))
                    {
                        throw new Failure(400, "No chunk '" + chunkNumberText + "' in a value of " + entry.Chunks.Count);
                    }
                    answer = new JObject
                    {
                        ["path"] = entry.Path,
                        ["key"] = entry.Key
                    };
                    if (entry.ChunkInfo != null)
                    {
                        answer["chunkNumber"] = chunkNumber;
                    }
                    answer["value"] = Convert.ToBase64String(entry.Chunks[chunkNumber]);
                    answer["checksum"] = entry.Checksums[chunkNumber];
                    answer["info"] = Info(entry);
                }
                await BackEnd.Json(context, answer);
            });

            app.MapDelete("/v1/keyvalue", async context =>
            {
                lock (state.Gate)
                {
                    State.User user = state.Authenticate(context);
                    Entry entry = Find(entries, user, context);
                    Require(entry, user, CAN_READ_AND_WRITE);
                    entries.Remove(entry);
                }
                await BackEnd.Success(context, "Value deleted");
            });

            app.MapGet("/v1/keyvalue/info", async context =>
            {
                JObject answer;
                lock (state.Gate)
                {
                    State.User user = state.Authenticate(context);
                    Entry entry = Find(entries, user, context);
                    Require(entry, user, CAN_READ);
                    answer = Info(entry);
                }
                await BackEnd.Json(context, answer);
            });

            app.MapGet("/v1/keyvalue/restrictions", async context =>
            {
                JObject answer;
                lock (state.Gate)
                {
                    State.User user = state.Authenticate(context);
                    Entry entry = Find(entries, user, context);
                    Require(entry, user, CAN_READ);
                    answer = new JObject
                    {
                        ["ownerId"] = entry.OwnerId,
                        ["globalAccessRights"] = entry.GlobalAccessRights,
                        ["userAccessList"] = new JArray(entry.UserAccessRights.Select(u => new JObject { ["userId"] = u.Key, ["userAccessRight"] = u.Value }))
                    };
                }
                await BackEnd.Json(context, answer);
            });

            app.MapPut("/v1/keyvalue/restrictions", async context =>
            {
                JObject body = await BackEnd.Body(context);
                lock (state.Gate)
                {
                    State.User user = state.Authenticate(context);
                    Entry entry = Find(entries, user, context);
                    if (entry.OwnerId != user.Id.ToString())
                    {
                        throw new Failure(403, "Only the owner sets the restrictions of '" + entry.Path + "' key '" + entry.Key + "'");
                    }
                    SetRestrictions(entry, body);
                }
                await BackEnd.Success(context, "Restrictions set");
            });

            app.MapGet("/v1/keyvalue/search", async context =>
            {
                JObject answer;
                lock (state.Gate)
                {
                    State.User user = state.Authenticate(context);
                    string path = Normalize(context.Request.Query["path"]);
                    string query = context.Request.Query["query"];
                    bool recursive = string.Equals(context.Request.Query["recursive"], "true", StringComparison.OrdinalIgnoreCase);
                    string selectors = context.Request.Query["selectors"];
                    bool withInfo = (selectors ?? "").Split(',').Contains("info");
                    string prefix = path == "/" ? "/" : path + "/";
                    List<Entry> found = entries
                        .Where(e => e.Tenant == user.Tenant && Right(e, user) >= CAN_READ)
                        .Where(e => e.Path == path || (recursive && e.Path.StartsWith(prefix)))
                        .Where(e => string.IsNullOrEmpty(query) || e.Key.Contains(query, StringComparison.OrdinalIgnoreCase))
                        .OrderBy(e => e.Path, StringComparer.Ordinal).ThenBy(e => e.Key, StringComparer.Ordinal)
                        .ToList();
                    answer = new JObject
                    {
                        ["paths"] = new JArray(found.Select(e => e.Path).Distinct().Select(p => new JObject { ["path"] = p })),
                        ["keyValues"] = new JArray(found.Select(e =>
                        {
                            JObject keyValue = new JObject { ["path"] = e.Path, ["key"] = e.Key };
                            if (withInfo)
                            {
                                keyValue["info"] = Info(e);
                            }
                            return keyValue;
                        }))
                    };
                }
                await BackEnd.Json(context, answer);
            });
        }

        /// <summary>
        /// Stores a value sent whole, or one chunk of a chunked one. Chunk 0 carries the chunk
        /// layout in info.chunkInfo and starts the upload; the others have to follow in order.
        /// </summary>
        private static string Set(State.User user, JObject body, List<Entry> entries, List<Upload> uploads)
        {
            string path = Normalize((string)body["path"]);
            string key = (string)body["key"];
            if (string.IsNullOrEmpty(key))
            {
                throw new Failure(400, "A key is required");
            }
            byte[] value = Convert.FromBase64String((string)body["value"] ?? "");
            string checksum = (string)body["checksum"];
            int? chunkNumber = (int?)body["chunkNumber"];
            Upload upload = uploads.FirstOrDefault(u => u.Entry.Tenant == user.Tenant && u.Entry.Path == path && u.Entry.Key == key);
            Entry existing = entries.FirstOrDefault(e => e.Tenant == user.Tenant && e.Path == path && e.Key == key);

            if (chunkNumber == null || chunkNumber == 0)
            {
                if (existing != null)
                {
                    Require(existing, user, CAN_READ_AND_WRITE);
                }
                JObject info = body["info"] as JObject ?? new JObject();
                Entry entry = new Entry
                {
                    Tenant = user.Tenant,
                    Path = path,
                    Key = key,
                    ContentType = (string)info["contentType"],
                    Size = (int?)info["size"] ?? value.Length,
                    ChunkInfo = chunkNumber == null ? null : info["chunkInfo"] as JObject,
                    ExpireAt = info["expireAt"],
                    Attributes = info["attributes"] as JObject
                };
                entry.Chunks.Add(value);
                entry.Checksums.Add(checksum);
                if (body["restrictions"] is JObject restrictions)
                {
                    SetRestrictions(entry, restrictions);
                }
                if (chunkNumber == null)
                {
                    Commit(user, entry, entries);
                    return "Value stored";
                }
                if (entry.ChunkInfo == null)
                {
                    throw new Failure(400, "Chunk 0 needs info.chunkInfo");
                }
                uploads.Remove(upload);
                upload = new Upload { User = user, Entry = entry, NumberOfChunks = (int?)entry.ChunkInfo["numberOfChunks"] ?? 0 };
                uploads.Add(upload);
            }
            else
            {
                if (upload == null || upload.User != user)
                {
                    throw new Failure(409, "No upload of '" + path + "' key '" + key + "' in progress");
                }
                if (chunkNumber != upload.Entry.Chunks.Count)
                {
                    throw new Failure(409, "Chunk " + upload.Entry.Chunks.Count + " expected, not " + chunkNumber);
                }
                upload.Entry.Chunks.Add(value);
                upload.Entry.Checksums.Add(checksum);
            }

            if (upload.Entry.Chunks.Count < upload.NumberOfChunks)
            {
                return "Chunk " + chunkNumber + " of " + upload.NumberOfChunks + " stored";
            }
            uploads.Remove(upload);
            Commit(user, upload.Entry, entries);
            return "Value stored";
        }

        /// <summary>
        /// A new entry belongs to its writer; a replaced one keeps owner, rights and creation
        /// time.
        /// </summary>
        private static void Commit(State.User user, Entry entry, List<Entry> entries)
        {
            Entry existing = entries.FirstOrDefault(e => e.Tenant == entry.Tenant && e.Path == entry.Path && e.Key == entry.Key);
            DateTime now = DateTime.UtcNow;
            if (existing != null)
            {
                Require(existing, user, CAN_READ_AND_WRITE);
                entry.OwnerId = existing.OwnerId;
                entry.GlobalAccessRights = existing.GlobalAccessRights;
                entry.UserAccessRights = existing.UserAccessRights;
                entry.CreationTime = existing.CreationTime;
                entries.Remove(existing);
            }
            else
            {
                entry.OwnerId = user.Id.ToString();
                entry.CreationTime = now;
            }
            entry.LastModifiedTime = now;
            entries.Add(entry);
        }

        private static void SetRestrictions(Entry entry, JObject restrictions)
        {
            string ownerId = (string)restrictions["ownerId"];
            string globalAccessRights = (string)restrictions["globalAccessRights"] ?? "NO_RESTRICTIONS";
            if (!GlobalAccessRights.Contains(globalAccessRights))
            {
                throw new Failure(400, "Unknown global access rights '" + globalAccessRights + "'");
            }
            Dictionary<string, string> userAccessRights = new Dictionary<string, string>();
            foreach (JToken userAccess in restrictions["userAccessList"] as JArray ?? new JArray())
            {
                string right = (string)userAccess["userAccessRight"];
                if (!UserAccessRights.Contains(right))
                {
                    throw new Failure(400, "Unknown user access right '" + right + "'");
                }
                userAccessRights[(string)userAccess["userId"]] = right;
            }
            // The owner of a new entry is always its writer (see Commit); later an owner can hand
            // the entry on.
            if (!string.IsNullOrEmpty(ownerId) && entry.OwnerId != null)
            {
                entry.OwnerId = ownerId;
            }
            entry.GlobalAccessRights = globalAccessRights;
            entry.UserAccessRights = userAccessRights;
        }

        private static Entry Find(List<Entry> entries, State.User user, HttpContext context)
        {
            string path = Normalize(context.Request.Query["path"]);
            string key = context.Request.Query["key"];
            Entry entry = entries.FirstOrDefault(e => e.Tenant == user.Tenant && e.Path == path && e.Key == key);
            if (entry == null)
            {
                throw new Failure(404, "No value at '" + path + "' key '" + key + "'");
            }
            return entry;
        }

        /// <summary>
        /// The owner may do anything; a user in the access list has the right given there; anyone
        /// else has what the global rights leave.
        /// </summary>
        private static int Right(Entry entry, State.User user)
        {
            string userId = user.Id.ToString();
            if (entry.OwnerId == userId)
            {
                return CAN_READ_AND_WRITE;
            }
            if (entry.UserAccessRights.TryGetValue(userId, out string right))
            {
                return Array.IndexOf(UserAccessRights, right);
            }
            switch (entry.GlobalAccessRights)
            {
                case "NO_RESTRICTIONS":
                    return CAN_READ_AND_WRITE;
                case "WRITING_RESTRICTED":
                    return CAN_READ;
                default:
                    return NO_ACCESS;
            }
        }

        private static void Require(Entry entry, State.User user, int right)
        {
            if (Right(entry, user) < right)
            {
                throw new Failure(403, "No right to " + (right == CAN_READ ? "read" : "write") + " '" + entry.Path + "' key '" + entry.Key + "'");
            }
        }

        private static JObject Info(Entry entry)
        {
            JObject info = new JObject
            {
                ["contentType"] = entry.ContentType,
                ["size"] = entry.Size,
                ["creationTime"] = entry.CreationTime.ToString("o"),
                ["lastModifiedTime"] = entry.LastModifiedTime.ToString("o"),
                ["attributes"] = entry.Attributes ?? new JObject()
            };
            if (entry.ChunkInfo != null)
            {
                info["chunkInfo"] = entry.ChunkInfo;
            }
            // Left out when not set: the client reads expireAt into a DateTime that takes no null.
            if (entry.ExpireAt != null && entry.ExpireAt.Type != JTokenType.Null)
            {
                info["expireAt"] = entry.ExpireAt;
            }
            return info;
        }

        /// <summary>"a/b/" and "/a/b" are the same path; the root is "/".</summary>
        private static string Normalize(string path)
        {
            path = "/" + (path ?? "").Trim('/');
            return path;
        }
    }
}
