using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using KawummPack;
using UnityEngine;
using Xunit;

// The stand-ins keep static state (the engine's objects, StatsManager.instance, Plugin's statics).
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace KawummPack.Tests
{
    public class KawummTests : IDisposable
    {
        private const float Step = 0.05f;
        private static readonly Shader Lit = new Shader("Game/Lit", "_MainTex", "_Color");
        private readonly TextWriter console = Console.Out;
        private readonly StringWriter output = new StringWriter();
        private readonly List<GameObject> created = new List<GameObject>();
        private GameObject manager;

        /// <summary>
        /// Each test starts as a single player, with no hiss and three empty boom slots. This lets
        /// AwakeLoadsTheSoundsAndStartsTheBootstrap see Plugin fill them. A fresh StatsManager
        /// object is registered for cleanup.
        /// </summary>
        public KawummTests()
        {
            Console.SetOut(output);
            SemiFunc.multiplayer = SemiFunc.masterClient = false;
            Plugin.Hiss = null;
            Plugin.Booms = new AudioClip[3];
            Add(new GameObject("StatsManager")).AddComponent<StatsManager>();
        }

        /// <summary>
        /// Objects are destroyed at once rather than through Destroy, because no further frame
        /// would run the pending removals.
        /// </summary>
        public void Dispose()
        {
            Console.SetOut(console);
            foreach (GameObject go in created)
                UnityEngine.Object.DestroyImmediate(go);
        }

        private GameObject Add(GameObject go)
        {
            created.Add(go);
            return go;
        }

        private void LoadPlugin()
        {
            manager = Add(new GameObject("Manager"));
            manager.AddComponent<Plugin>();
        }

        /// <summary>
        /// The frame count is about seconds / Step: Frames(Step) runs one frame and Frames(2f) runs
        /// about forty. The float sum can add or drop a frame at the boundary.
        /// </summary>
        private static void Frames(float seconds)
        {
            for (float t = 0f; t < seconds; t += Step)
                Engine.Frame(Step);
        }

        /// <summary>
        /// The item is typed as a cart, so it acts as a non-grenade neighbour that the bootstrap
        /// must pass over.
        /// </summary>
        private static Item Other(string name)
        {
            Item item = Program.Grenade(name, Lit);
            item.itemType = SemiFunc.itemType.cart;
            return item;
        }

        // Spawns the item as the game's spawner does and switches it on.
        private GameObject SpawnLit(string name)
        {
            LoadPlugin();
            Program.Grenade("Explosive Grenade", Lit);
            Frames(Step);
            GameObject item = Add(UnityEngine.Object.Instantiate(Program.Registered().First(i => i.itemName == name).prefab.Prefab));
            item.SetActive(true);
            item.GetComponent<ItemToggle>().toggleState = true;
            return item;
        }

        [Fact]
        public void AwakeLoadsTheSoundsAndStartsTheBootstrap()
        {
            LoadPlugin();

            Assert.NotNull(Plugin.Hiss);
            Assert.All(Plugin.Booms, clip => Assert.NotNull(clip));
            Assert.Equal("explode_5000.wav", Plugin.Booms[2].name);
            Assert.NotNull(manager.GetComponent<KawummBootstrap>());
        }

        /// <summary>
        /// Writes a 16-bit PCM WAV whose RIFF size is 0, with a LIST chunk between fmt and data. A
        /// loader that reports the right length must therefore find the data chunk by walking past
        /// the LIST chunk. The length is frames / rate: 4000 frames at 8000 Hz gives 0.5 s.
        /// </summary>
        private static byte[] Wav(int channels, int rate, int frames)
        {
            MemoryStream ms = new MemoryStream();
            BinaryWriter w = new BinaryWriter(ms);
            w.Write("RIFF".ToCharArray()); w.Write(0); w.Write("WAVEfmt ".ToCharArray()); w.Write(16);
            w.Write((short)1); w.Write((short)channels); w.Write(rate); w.Write(rate * channels * 2);
            w.Write((short)(channels * 2)); w.Write((short)16);
            w.Write("LIST".ToCharArray()); w.Write(4); w.Write("INFO".ToCharArray());
            w.Write("data".ToCharArray()); w.Write(frames * channels * 2); w.Write(new byte[frames * channels * 2]);
            return ms.ToArray();
        }

        [Fact]
        public void SoundIsReadFromAssetsThenBesideTheDll()
        {
            LoadPlugin();
            string assets = Path.Combine(Plugin.Dir, "assets");
            Directory.CreateDirectory(assets);
            try
            {
                File.WriteAllBytes(Path.Combine(assets, "test.wav"), Wav(2, 8000, 4000));
                File.WriteAllBytes(Path.Combine(Plugin.Dir, "test.wav"), Wav(1, 8000, 2000));
                // Both files exist, and the 0.5 s stereo one from assets wins over the 0.25 s mono
                // one beside the DLL.
                Assert.Equal(0.5f, WavLoader.Load("test.wav").length);

                Directory.Delete(assets, true);
                Assert.Equal(0.25f, WavLoader.Load("test.wav").length);
            }
            finally
            {
                if (Directory.Exists(assets))
                    Directory.Delete(assets, true);
                File.Delete(Path.Combine(Plugin.Dir, "test.wav"));
            }
        }

        [Fact]
        public void MissingOrTruncatedSoundGivesNull()
        {
            LoadPlugin();
            string file = Path.Combine(Plugin.Dir, "broken.wav");
            // Twenty bytes end right after the fmt chunk's size field, so no format fields and no
            // data chunk remain.
            File.WriteAllBytes(file, Wav(1, 8000, 10).Take(20).ToArray());
            try
            {
                Assert.Null(WavLoader.Load("missing.wav"));
                Assert.Null(WavLoader.Load("broken.wav"));
                Assert.Contains("[Error: KawummPack] WAV-Fehler broken.wav", output.ToString());
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public void RegistersThreeTiersFromTheExplosiveGrenade()
        {
            LoadPlugin();
            // The cart and the Stun Grenade sit beside the Explosive Grenade, and the log names
            // the Explosive Grenade as the source.
            Other("Explosive Cart");
            Program.Grenade("Stun Grenade", Lit);
            Item template = Program.Grenade("Explosive Grenade", Lit);
            GameObject templatePrefab = template.prefab.Prefab;
            Frames(Step);

            List<Item> items = Program.Registered();
            Assert.Contains("(Quelle: Explosive Grenade)", output.ToString());
            Assert.Equal(new[] { "Kawumm 50", "Kawumm 250", "Kawumm 5000" }, items.Select(i => i.itemName));
            Assert.Equal(new[] { 150f, 500f, 1800f }, items.Select(i => i.value.valueMin));
            Assert.Equal(new[] { 1f, 1.5f, 2.5f }, items.Select(i => i.prefab.Prefab.transform.localScale.x));
            GameObject big = items[2].prefab.Prefab;
            Assert.Null(big.GetComponent<ItemGrenade>());
            Assert.Same(items[2], big.GetComponent<ItemAttributes>().item);
            KawummFuse fuse = big.GetComponent<KawummFuse>();
            // The biggest tier uses clip index 2, the explode_5000.wav slot checked in
            // AwakeLoadsTheSoundsAndStartsTheBootstrap.
            Assert.Equal(new object[] { 8f, 100, 9999, 6f, 4f, 60f, 2 },
                new object[] { fuse.size, fuse.damage, fuse.enemyDamage, fuse.force, fuse.shake, fuse.investigate, fuse.clipIndex });
            // The template keeps its own price, prefab and ItemGrenade, so the tiers were built
            // from copies.
            Assert.Equal(100f, template.value.valueMin);
            Assert.Same(templatePrefab, template.prefab.Prefab);
            Assert.NotNull(templatePrefab.GetComponent<ItemGrenade>());
        }

        [Fact]
        public void BodyAndPlugFaceOutwardAtTheirEnds()
        {
            LoadPlugin();
            Program.Grenade("Explosive Grenade", Lit);
            Frames(Step);

            Transform visual = Program.Registered()[0].prefab.Prefab.transform.Find("KawummVisual");
            foreach (string part in new[] { "Body", "Plug" })
            {
                Mesh mesh = visual.Find(part).GetComponent<MeshFilter>().sharedMesh;
                // The reference point lies on the y axis at the mean vertex height. The vector
                // from it to a triangle's centroid points outward, even at the end caps.
                Vector3 middle = new Vector3(0f, mesh.vertices.Average(v => v.y), 0f);
                for (int i = 0; i < mesh.triangles.Length; i += 3)
                {
                    Vector3 a = mesh.vertices[mesh.triangles[i]];
                    Vector3 u = mesh.vertices[mesh.triangles[i + 1]] - a;
                    Vector3 w = mesh.vertices[mesh.triangles[i + 2]] - a;
                    // Front faces wind clockwise, so u x w is the normal that is seen.
                    Vector3 normal = new Vector3(u.y * w.z - u.z * w.y, u.z * w.x - u.x * w.z, u.x * w.y - u.y * w.x);
                    Vector3 outward = a + (u + w) / 3f - middle;
                    Assert.True(normal.x * outward.x + normal.y * outward.y + normal.z * outward.z > 0f, part + " triangle " + i / 3);
                }
            }
        }

        [Fact]
        public void WaitsForItemsAndBuildsNothingWithoutAGrenade()
        {
            LoadPlugin();
            Frames(Step);
            Other("Explosive Cart");
            // Two seconds with only a cart registers nothing.
            Frames(2f);
            Assert.Empty(Program.Registered());

            // A Stun Grenade alone is enough for the tiers, but only after more than 0.5 s and
            // within 1.1 s of frames.
            Program.Grenade("Stun Grenade", Lit);
            Frames(0.5f);
            Assert.Empty(Program.Registered());
            Frames(0.6f);
            Assert.Equal(3, Program.Registered().Count);
        }

        [Fact]
        public void SwitchedOnItemHissesAndWaitsFiveSeconds()
        {
            GameObject item = SpawnLit("Kawumm 50");
            // After 4.9 s the fuse has hissed, but nothing has exploded and the item still exists.
            Frames(4.9f);

            Assert.Contains("Sound: fuse_hiss.wav plays on KawummSparkFX", output.ToString());
            Assert.DoesNotContain("Explosion", output.ToString());
            Assert.True(item != null);
        }

        [Fact]
        public void ClientThatIsNotMasterDoesNotLightTheFuse()
        {
            // masterClient stays false from the constructor, so this is a multiplayer client that
            // is not the master.
            SemiFunc.multiplayer = true;
            GameObject item = SpawnLit("Kawumm 50");
            Frames(8f);

            Assert.DoesNotContain("fuse_hiss", output.ToString());
            Assert.True(item != null);
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void FuseBurnsDownToTheTiersExplosion(bool multiplayer)
        {
            SemiFunc.multiplayer = SemiFunc.masterClient = multiplayer;
            GameObject item = SpawnLit("Kawumm 5000");
            // SpawnLit already ran one frame, and 7.55 s more passes the fuse. The item then
            // compares equal to null because the stub treats a destroyed object as null.
            Frames(7.55f);

            string text = output.ToString();
            Assert.Contains("size 8, damage 100, enemy damage 9999, force 6, only particles False, no sound True, shake 4, investigate 60", text);
            Assert.Contains("Sound: explode_5000.wav plays on KawummBoom", text);
            Assert.Contains("Item Kawumm 5000 removed", text);
            Assert.True(item == null);
        }

        [Theory]
        [InlineData("Game/Plain", "Universal Render Pipeline/Simple Lit")]
        [InlineData("Game/Lit", "Game/Lit")]
        public void ModelKeepsAColourableShaderElseTakesTheFirstFallback(string shaderName, string expected)
        {
            // Shaders stay registered across tests in a static table, so Game/Lit already exists
            // from the Lit field. Only Game/Plain is created here, with _MainTex alone.
            new Shader("Sprites/Default", "_MainTex", "_Color");
            new Shader("Universal Render Pipeline/Simple Lit", "_BaseMap", "_BaseColor");
            Shader shader = Shader.Find(shaderName) ?? new Shader(shaderName, "_MainTex");
            LoadPlugin();
            Program.Grenade("Explosive Grenade", shader);
            Frames(Step);

            Transform body = Program.Registered()[0].prefab.Prefab.transform.Find("KawummVisual/Body");
            // Game/Plain lacks _Color and is replaced by Simple Lit, although Sprites/Default
            // would also offer _MainTex and _Color.
            Assert.Equal(expected, body.GetComponent<MeshRenderer>().sharedMaterial.shader.name);
        }
    }
}
