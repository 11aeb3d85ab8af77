/*
 * Exercises the data layer through a player's scene container. It covers syncing into the cache,
 * the asset accessor's local-then-remote lookup and status codes, decoding by requested type, the
 * request queue's slots and priorities, destination mapping, and the pairing and validation of old
 * and new records. Get subscribes to a request and runs frames until the result arrives. Served
 * lists the paths the sample server received.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using DataAccessLayer;
using DomainLayer;
using DomainLayer.DirectAssetAccessor;
using DomainLayer.MetaControl.DataTypes;
using DomainLayer.MetaControl.DataValidation;
using UniRx;
using UnityEngine;
using Xunit;
using Force = DataAccessLayer.RequestDescription.ForceDirective;

namespace Tests
{
    public class DataTests
    {
        private static AssetAccessResult<T> Get<T>(Player player, string destination, Force force = Force.None)
        {
            var access = player.Scene.Container.Resolve<IDirectAssetAccessor>();
            AssetAccessResult<T>? result = null;
            access.GetAsset<T>(new RequestDescription { Destination = destination, Force = force }).Subscribe(r => result = r);
            player.Until(() => result.HasValue);
            return result.Value;
        }

        private static string[] Served(Player player) => player.Scene.Server.Requests.ToArray();

        private static string Cached(Player player, string file) => Path.Combine(player.Scene.CacheFolder, file);

        [Fact]
        public void SyncFillsTheContainerAndFetchesTheNewContentIntoTheCache()
        {
            using (var player = new Player())
            {
                player.Run("sync");

                var container = player.Scene.Container.Resolve<ITourDataContainer>();
                Assert.Equal(new[] { 7 }, container.PublicEstates.Select(e => e.id));
                Assert.Equal(new[] { 1 }, container.PublicTours.Select(t => t.Id));
                Assert.Equal("models/room.obj", container.PublicTours[0].data.model);
                // The first sync also fetches the content its records name: previews, the model
                // with its material file, and faces in both the shared and the per-eye folders.
                foreach (var file in new[] { "preview.png", "screen.png", "models/room.obj", "models/room.mtl", "512/3-5.jpg", "512/left/2-0.jpg", "512/right/1-4.jpg" })
                    Assert.True(File.Exists(Cached(player, file)), file);

                var before = Served(player).Length;
                player.Run("sync");
                // After a second sync the container holds two tour entries. Every request made
                // since then went to api-novus, so content already cached is not fetched again.
                Assert.Equal(2, container.PublicTours.Count);
                Assert.All(Served(player).Skip(before), path => Assert.StartsWith("/api-novus/", path));

                // With the server out of reach, the cached copies stand and nothing is taken as deleted.
                player.Scene.Server.Dispose();
                player.Run("sync");
                // Each of the three syncs leaves its records in place, so estate 7 and tour 1
                // appear three times. The offline sync removes none of them.
                Assert.Equal(new[] { 7, 7, 7 }, container.PublicEstates.Select(e => e.id));
                Assert.Equal(new[] { 1, 1, 1 }, container.PublicTours.Select(t => t.Id));
            }
        }

        [Fact]
        public void AssetsComeLocalFirstThenRemoteAndRemoteResultsAreCached()
        {
            using (var player = new Player())
            {
                File.WriteAllText(Cached(player, "note.txt"), "local copy");
                Assert.Equal("local copy", Get<string>(player, "note.txt").Asset);
                Assert.Empty(Served(player));

                var mtl = Get<string>(player, "models/room.mtl");
                Assert.True(mtl.Success);
                Assert.Contains("newmtl floor_mat", mtl.Asset);
                // The file is not in the cache, so one remote request serves it. The copy is
                // written to the cache afterwards, which Until waits for.
                Assert.Single(Served(player));
                player.Until(() => File.Exists(Cached(player, "models/room.mtl")));
                Assert.True(Get<byte[]>(player, "models/room.mtl").Success);
                Assert.Single(Served(player));

                // Force.Local looks only in the cache, where screen.png is absent without a sync.
                // Force.Remote skips the cached note.txt, which the server lacks.
                Assert.Equal(Code.UWRNetworkError, Get<string>(player, "screen.png", Force.Local).StatusCode);
                Assert.Equal(Code.UWRHTTPError, Get<string>(player, "note.txt", Force.Remote).StatusCode);
                Assert.True(Get<Texture2D>(player, "512/2-3.jpg", Force.Remote).Success);
                Assert.Equal(Code.UWRHTTPError, Get<string>(player, "nowhere.txt").StatusCode);
                Assert.Equal(Code.EmptyDestination, Get<string>(player, "").StatusCode);
            }
        }

        [Fact]
        public void PayloadsAreDecodedByTypeWithTheirCodes()
        {
            using (var player = new Player())
            {
                void Write(string name, string text) => File.WriteAllText(Cached(player, name), text);
                Write("estates.json", "[{\"id\": 7, \"title\": \"Flat\"}]");
                Write("empty.json", "[]");
                Write("errors.json", "[{\"id\": \"x\", \"code\": 3, \"message\": 4}]");
                Write("denied.json", "[{\"id\": \"x\", \"code\": 5, \"message\": \"Access denied\"}]");
                Write("bad.json", "{not json");
                Write("blank.txt", "");

                Assert.Equal("Flat", Get<Estate[]>(player, "estates.json").Asset[0].title);
                Assert.Equal(Code.EmptyResponse, Get<Estate[]>(player, "empty.json").StatusCode);
                // An error payload's result joins code and message as "code : message", so code 3
                // and message 4 give "3 : 4".
                var errors = Get<Estate[]>(player, "errors.json");
                Assert.Equal(Code.ErrorResponse, errors.StatusCode);
                Assert.Equal("3 : 4", errors.Message);
                Assert.Equal("5 : Access denied", Get<Estate[]>(player, "denied.json").Message);
                Assert.Equal(Code.ExtractionFailed, Get<TourData[]>(player, "bad.json").StatusCode);
                // The requested type picks the decoding. int has no extractor, blank text gives
                // its own code, and JSON asked as a texture gives Failed, while a real image
                // decodes with width 4.
                Assert.Equal(Code.ExtractionIsNotImplemented, Get<int>(player, "estates.json").StatusCode);
                Assert.Equal(Code.InputForExtractionIsNullOrEmpty, Get<string>(player, "blank.txt").StatusCode);
                Assert.Equal(Code.Failed, Get<Texture2D>(player, "estates.json").StatusCode);
                Assert.Equal(4, Get<Texture2D>(player, "512/1-0.jpg").Asset.width);
            }
        }

        [Fact]
        public void AtMostThreeLoadsRunAtOnceAndTheQueueServesTheLowerPriorityFirst()
        {
            using (var player = new Player())
            {
                var queue = player.Scene.Container.Resolve<IAccessRequestHandler>("Actual");
                var order = new List<string>();
                // Each file is copied into the cache before it is pushed with priority 5, so every
                // load is local.
                foreach (var name in new[] { "1-0.jpg", "1-1.jpg", "1-2.jpg", "1-3.jpg", "1-4.jpg" })
                {
                    File.Copy(Path.Combine(Example.Scene.SampleFolder, "512", name), Cached(player, name));
                    queue.PushRequest(new RequestDescription { Destination = name }, 5).Subscribe(r => order.Add(r.Destination));
                }

                // 1-0 is among the three loads already started, so its priority change returns
                // false. 1-4 is still waiting, so it moves to 0, ahead of 1-3.
                Assert.True(queue.ChangePriority(new RequestDescription { Destination = "1-4.jpg" }, 0));
                Assert.False(queue.ChangePriority(new RequestDescription { Destination = "1-0.jpg" }, 0));
                Assert.Empty(order);
                player.Host.Frames(1);
                // One frame completes the three running loads. The next frame runs 1-4 before 1-3,
                // as the lower number goes first.
                Assert.Equal(3, order.Count);
                player.Host.Frames(1);
                Assert.Equal(new[] { "1-0.jpg", "1-1.jpg", "1-2.jpg", "1-4.jpg", "1-3.jpg" }, order);
            }
        }

        [Fact]
        public void DestinationsMapToTheCacheAndTheServer()
        {
            var converter = new DestinationConverterImpl { LocalPath = "/data/cache", RemotePath = "http://127.0.0.1:9/" };

            // ToLocal drops the query, strips leading "../" steps, keeps an already local path,
            // and maps the server's own URL onto the cache without its query.
            Assert.Equal("/data/cache/512/1-0.jpg", converter.ToLocal("512/1-0.jpg?3"));
            Assert.Equal("/data/cache/a/b.jpg", converter.ToLocal("../../a/b.jpg"));
            Assert.Equal("/data/cache/512/1-0.jpg", converter.ToLocal("/data/cache/512/1-0.jpg"));
            Assert.Equal("/data/cache/512/1-0.jpg", converter.ToLocal("http://127.0.0.1:9/512/1-0.jpg?back=a/b"));
            // ToRemote prefixes only relative paths, and a full URL passes through unchanged.
            // ToRelative strips the server prefix, and for another host it keeps the path with its
            // leading slash.
            Assert.Equal("http://127.0.0.1:9/512/1-0.jpg", converter.ToRemote("512/1-0.jpg"));
            Assert.Equal("https://cdn.test/a.jpg", converter.ToRemote("https://cdn.test/a.jpg"));
            Assert.Equal("512/1-0.jpg", converter.ToRelative("http://127.0.0.1:9/512/1-0.jpg"));
            Assert.Equal("/models/a.obj", converter.ToRelative("https://other.test/models/a.obj"));
            Assert.True(converter.Compare("http://127.0.0.1:9/512/1-0.jpg?1", "512/1-0.jpg"));

            var meta = "api-novus/tours.getMeta?client=desktopplayer&id=1";
            Assert.Equal("tours.getMeta", DestinationConverterImpl.GetName(meta));
            Assert.True(DestinationConverterImpl.IsPseudoname(meta));
            Assert.False(DestinationConverterImpl.IsPseudoname("models/room.obj"));
            // An API call maps to a .pse file in the api-novus cache folder, named by a number
            // computed from the destination. So id=1 and id=2 get separate files.
            Assert.Equal("/data/cache/api-novus/-414624813.pse", converter.ToLocal(meta));
            Assert.NotEqual(converter.ToLocal(meta), converter.ToLocal(meta.Replace("id=1", "id=2")));
            Assert.Equal("tours.getMeta", DestinationConverterImpl.GetName(meta + "&back=a/b"));
            Assert.StartsWith("/data/cache/api-novus/", converter.ToLocal(meta + "&back=a/b"));
        }

        [Fact]
        public async Task RecordsArePairedByKeyAndTheValidatorDecidesTheirStatus()
        {
            Estate E(int id, string preview) => new Estate { id = id, preview = preview };
            var pairs = MetaPairsConstructor.Construct(new[] { E(1, "a.png"), E(2, "b.png"), E(0, "z.png") }, new[] { E(2, "b.png"), E(3, "c.png") });
            // Records pair by id. Old 1 has no match and gets a default with id 0, 2 pairs with 2,
            // and new 3 has id 0 opposite it. The old record with id 0 forms no separate pair, so
            // five records give three pairs.
            Assert.Equal(new[] { (1, 0), (2, 2), (0, 3) }, pairs.Select(p => (p.Item1.id, p.Item2.id)));
            Assert.Equal(new[] { (1, 0) }, MetaPairsConstructor.Construct(new[] { E(1, "a.png") }, null).Select(p => (p.Item1.id, p.Item2.id)));

            using (var player = new Player())
            {
                File.WriteAllText(Cached(player, "cached.png"), "x");
                var validator = player.Scene.Container.Resolve<IDataValidator>();

                Assert.Equal(Status.Skip, (await validator.Validate(default(Estate), default(Estate), true)).status);
                // Only a new record means Create, listing its preview as new content. Only an old
                // record means Delete, carrying the old record and its preview as legacy content.
                var create = await validator.Validate(default(Estate), E(5, "new.png"), true);
                Assert.Equal(Status.Create, create.status);
                Assert.Equal(new[] { "new.png" }, create.newContent);
                var delete = await validator.Validate(E(5, "old.png"), default(Estate), true);
                Assert.Equal(Status.Delete, delete.status);
                Assert.Equal(5, delete.data.id);
                Assert.Equal(new[] { "old.png" }, delete.legacyContent);
                var same = await validator.Validate(E(5, "cached.png"), E(5, "cached.png"), true);
                Assert.Equal(Status.Same, same.status);
                Assert.Empty(same.newContent);
                // With both sides present, an unchanged preview already cached gives Same with
                // nothing to fetch. A changed preview gives Update with the old file as legacy
                // content.
                var update = await validator.Validate(E(5, "old.png"), E(5, "cached.png"), true);
                Assert.Equal(Status.Update, update.status);
                Assert.Equal(new[] { "old.png" }, update.legacyContent);
            }
        }
    }
}
