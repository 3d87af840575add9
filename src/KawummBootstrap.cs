/*
 * Adds three grenade-like shop items once the game's item list is available. Update polls once per
 * second until StatsManager has items, picks a grenade Item as the template, and then runs
 * BuildOne for each entry from Tiers. BuildOne copies the Item data and the prefab, hides the
 * copied model, and calls BuildVisual to attach a procedural body (made with CylMesh, AddMesh and
 * MakeMat). It then swaps the copied ItemGrenade for a KawummFuse configured from the tier, and
 * registers the result with REPOLib. The template choice and all copies come from a single pass,
 * so the tiers share one source grenade.
 */
using System;
using System.Collections.Generic;
using REPOLib.Modules;
using UnityEngine;

namespace KawummPack
{
    /// <summary>
    /// Plain data for one tier. BuildOne copies Price into the Item value range, Scale and Mass
    /// onto the prefab, and the rest into KawummFuse. Label and Icon are file names passed to
    /// LoadTex.
    /// </summary>
    public class KawummTier
    {
        public string Name, Label, Icon;
        public int Price, Damage, EnemyDamage, ClipIndex;
        public float Scale, Size, Force, Shake, Investigate, Mass;
    }

    public class KawummBootstrap : MonoBehaviour
    {
        /// <summary>
        /// Set after the first build attempt that found a template prefab, whether or not that
        /// attempt threw, so items are built at most once per bootstrap instance.
        /// </summary>
        private bool done;
        /// <summary>
        /// Starts at zero, so the first Update checks immediately; after that it is reset to one
        /// second, so checks run about once per second.
        /// </summary>
        private float retryTimer;
        /// <summary>
        /// Holds references to every Item copy and prefab that BuildOne creates.
        /// </summary>
        private static readonly List<UnityEngine.Object> keep = new List<UnityEngine.Object>();

        /// <summary>
        /// Returns a new array on each call. Array order is the build and registration order, and
        /// ClipIndex 0, 1 or 2 selects the matching slot in Plugin.Booms.
        /// </summary>
        private static KawummTier[] Tiers()
        {
            KawummTier t1 = new KawummTier
            {
                Name = "Kawumm 50", Label = "label_50.png", Icon = "icon_50.png",
                Price = 150, Scale = 1.0f, Size = 2f, Damage = 40, EnemyDamage = 150,
                Force = 2f, Shake = 1f, Investigate = 15f, ClipIndex = 0, Mass = 0.5f
            };
            KawummTier t2 = new KawummTier
            {
                Name = "Kawumm 250", Label = "label_250.png", Icon = "icon_250.png",
                Price = 500, Scale = 1.5f, Size = 4f, Damage = 70, EnemyDamage = 400,
                Force = 3.5f, Shake = 2f, Investigate = 30f, ClipIndex = 1, Mass = 1.6f
            };
            KawummTier t3 = new KawummTier
            {
                Name = "Kawumm 5000", Label = "label_5000.png", Icon = "icon_5000.png",
                Price = 1800, Scale = 2.5f, Size = 8f, Damage = 100, EnemyDamage = 9999,
                Force = 6f, Shake = 4f, Investigate = 60f, ClipIndex = 2, Mass = 4f
            };
            return new KawummTier[] { t1, t2, t3 };
        }

        private void Update()
        {
            if (done)
                return;
            retryTimer -= Time.deltaTime;
            if (retryTimer > 0f)
                return;
            // The timer is re-armed before the readiness checks, so each early return below waits
            // a full second before the next try.
            retryTimer = 1f;

            StatsManager sm = StatsManager.instance;
            // The item dictionary is empty until the game has loaded its items, so the method
            // returns here and tries again later.
            if (sm == null || sm.itemDictionary == null || sm.itemDictionary.Count == 0)
                return;

            // Granaten-Vorlage suchen: Explosiv-Granate bevorzugt
            Item src = null;
            // Scores grenades as follows: names containing duct, human or stun score 0, any other
            // name scores 1, and a name containing explosive scores 2. For example, "Grenade Stun"
            // (0) followed by "Grenade Explosive" (2) picks the explosive one. Starting at -1
            // means even a score-0 grenade is taken when no other exists.
            int bestScore = -1;
            foreach (KeyValuePair<string, Item> kv in sm.itemDictionary)
            {
                Item it = kv.Value;
                if (it == null || it.itemType != SemiFunc.itemType.grenade)
                    continue;
                string nm = it.itemName != null ? it.itemName.ToLower() : "";
                int score = 0;
                if (!nm.Contains("duct") && !nm.Contains("human") && !nm.Contains("stun"))
                    score = 1;
                if (nm.Contains("explosive"))
                    score = 2;
                // The comparison is strict, so among items with equal scores the first one found
                // in dictionary order is kept.
                if (score > bestScore)
                {
                    bestScore = score;
                    src = it;
                }
            }
            if (src == null)
                return;

            GameObject srcPrefab = null;
            // A failing prefab lookup only leaves srcPrefab null, and the method returns without
            // setting done, so the lookup is retried one second later.
            try
            {
                if (src.prefab != null)
                    srcPrefab = src.prefab.Prefab;
            }
            catch (Exception) { }
            if (srcPrefab == null)
                return;

            try
            {
                // An exception in BuildOne stops the remaining tiers, but tiers already registered
                // stay registered. The log message states three items regardless of how many were
                // built.
                KawummTier[] tiers = Tiers();
                for (int i = 0; i < tiers.Length; i++)
                    BuildOne(src, srcPrefab, tiers[i]);
                Plugin.Log.LogInfo("KawummPack: 3 Items registriert (Quelle: " + src.itemName + ")");
            }
            catch (Exception e)
            {
                Plugin.Log.LogError("KawummPack Build-Fehler: " + e);
            }
            done = true;
        }

        /// <summary>
        /// Works on copies of both the Item asset and the prefab so the source grenade is left
        /// untouched. The steps run in order: item data, prefab copy, icon, removal of grenade
        /// logic, hiding the old renderers, building new visuals, physics, fuse setup, then
        /// registration.
        /// </summary>
        private static void BuildOne(Item src, GameObject srcPrefab, KawummTier t)
        {
            // ---------- Item-Daten ----------
            Item item = UnityEngine.Object.Instantiate<Item>(src);
            item.name = "Item " + t.Name;
            item.itemName = t.Name;
            item.itemNameLocalized = null;
            // The Value object is copied separately; setting valueMin and valueMax on the shared
            // original would change the price of the source grenade too. Equal min and max give a
            // fixed price, for example 150 for the first tier.
            item.value = UnityEngine.Object.Instantiate<Value>(src.value);
            item.value.valueMin = t.Price;
            item.value.valueMax = t.Price;
            item.maxAmount = 10;
            item.maxAmountInShop = 4;
            item.maxPurchase = false;
            item.disabled = false;
            keep.Add(item);

            // ---------- Prefab ----------
            GameObject p = UnityEngine.Object.Instantiate<GameObject>(srcPrefab);
            p.name = "Item " + t.Name;
            // Deactivated and kept across scene loads, so the copy acts as a template rather than
            // a live object in the current scene.
            p.SetActive(false);
            UnityEngine.Object.DontDestroyOnLoad(p);
            // Multiplies the copied scale. With Scale 2.5, a source scale of 1 becomes 2.5 on
            // every axis, and the procedural visual added later is scaled with it.
            p.transform.localScale = p.transform.localScale * t.Scale;
            keep.Add(p);

            // The copied prefab is expected to carry ItemAttributes. If it does not, the next line
            // throws, and Update logs the error and stops.
            ItemAttributes attr = p.GetComponent<ItemAttributes>();
            attr.item = item;
            Texture2D icon = LoadTex(t.Icon);
            if (icon != null)
                attr.icon = Sprite.Create(icon, new Rect(0, 0, icon.width, icon.height), new Vector2(0.5f, 0.5f), 100f);

            // Kopiertes ItemGrenade entfernen
            ItemGrenade g = p.GetComponentInChildren<ItemGrenade>(true);
            // Removes the copied grenade behaviour so that only KawummFuse decides when and how
            // the item explodes.
            if (g != null)
                UnityEngine.Object.DestroyImmediate(g);

            // Builtin-Modell ausblenden, Farb-Wrap (Schwarz + Banderole + Docht) sichtbar machen
            // aber die Materialien merken → als Vorlage für Plastik-/Banderolenfarbe.
            Material baseMat = null;
            // Runs before BuildVisual, so only the copied model's renderers are disabled and the
            // new visual stays visible. The first non-null shared material is kept as the template
            // for MakeMat.
            MeshRenderer[] srcRenderers = p.GetComponentsInChildren<MeshRenderer>(true);
            for (int i = 0; i < srcRenderers.Length; i++)
            {
                if (baseMat == null && srcRenderers[i].sharedMaterial != null)
                    baseMat = srcRenderers[i].sharedMaterial;
                srcRenderers[i].enabled = false;
            }
            // Only the tier with ClipIndex 0 logs the shader name, so it appears once per build.
            if (baseMat != null && t.ClipIndex == 0)
                Plugin.Log.LogInfo("KawummPack Basis-Shader: " + baseMat.shader.name);

            BuildVisual(p, t, baseMat);

            Rigidbody rb = p.GetComponent<Rigidbody>();
            // Mass and angular drag are applied only when the prefab has a Rigidbody and the
            // tier's Mass is positive.
            if (rb != null && t.Mass > 0f)
            {
                rb.mass = t.Mass;
                rb.angularDrag = 0.4f;
            }

            // KawummFuse is added to the inactive template. Its Start, which looks up FuseTip and
            // the mixer group, runs only on spawned instances.
            KawummFuse fuse = p.AddComponent<KawummFuse>();
            fuse.size = t.Size;
            fuse.damage = t.Damage;
            fuse.enemyDamage = t.EnemyDamage;
            fuse.force = t.Force;
            fuse.shake = t.Shake;
            fuse.investigate = t.Investigate;
            fuse.clipIndex = t.ClipIndex;

            // Registered last, so the shop sees the fully configured prefab and Item.
            Items.RegisterItem(attr);
        }

        /// <summary>
        /// Builds the dynamite-style model under a child named KawummVisual. It has a closed black
        /// body, an open label sleeve, a plug on top and a curved four-segment fuse. It also adds
        /// an empty FuseTip marker that KawummFuse finds by the path KawummVisual/FuseTip.
        /// </summary>
        private static void BuildVisual(GameObject p, KawummTier t, Material baseMat)
        {
            GameObject vis = new GameObject("KawummVisual");
            vis.transform.SetParent(p.transform, false);

            // Height and radius are in local units before the prefab scale is applied; the body
            // spans y from -0.14 to 0.14.
            float H = 0.28f, R = 0.055f;
            // Shader/Vorlage der Quelle behalten + nur Farbe/Textur setzen
            Material schwarz = MakeMat(baseMat, new Color(0.05f, 0.05f, 0.05f, 1), null);
            Material banderole = MakeMat(baseMat, Color.white, LoadTex(t.Label));
            Material docht = MakeMat(baseMat, new Color(0.72f, 0.69f, 0.62f, 1), null);
            Material lunte = MakeMat(baseMat, new Color(0.05f, 0.35f, 0.12f, 1), null);

            AddMesh(vis, CylMesh(R, -H / 2f, H / 2f, 24, true), schwarz, "Body");
            // The radius is 1.2% larger so the sleeve sits just outside the body surface. It
            // covers 72% of the height (y ±0.1008) and has no caps, so the body's ends stay black.
            AddMesh(vis, CylMesh(R * 1.012f, -H * 0.36f, H * 0.36f, 24, false), banderole, "Banderole");
            // The plug starts 0.008 below the top and rises 0.004 above it, so it visibly sticks
            // out of the body.
            AddMesh(vis, CylMesh(R * 0.8f, H / 2f - 0.008f, H / 2f + 0.004f, 16, true), docht, "Plug");

            // Start, control and end points of the fuse curve, rising from the top centre and
            // bending along +x.
            Vector3 a0 = new Vector3(0, H / 2f, 0);
            Vector3 a1 = new Vector3(0.02f, H / 2f + 0.07f, 0);
            Vector3 a2 = new Vector3(0.06f, H / 2f + 0.10f, 0);
            const int SEG = 4;
            Vector3 prev = a0;
            for (int i = 1; i <= SEG; i++)
            {
                float fr = i / (float)SEG;
                // Nested lerps give a quadratic Bézier point; fr runs 0.25, 0.5, 0.75 and 1, so
                // the four pieces chain from a0 to a2.
                Vector3 cur = Vector3.Lerp(Vector3.Lerp(a0, a1, fr), Vector3.Lerp(a1, a2, fr), fr);
                GameObject g = GameObject.CreatePrimitive(PrimitiveType.Cylinder);
                // The primitive's collider is removed so the fuse pieces add no extra physics
                // shapes to the item.
                Collider col = g.GetComponent<Collider>();
                if (col != null)
                    UnityEngine.Object.DestroyImmediate(col);
                g.name = "Fuse" + i;
                g.transform.SetParent(vis.transform, false);
                // Each piece is centred between consecutive curve points and turned so its Y axis
                // follows the segment. Unity's cylinder primitive is 2 units tall, so a Y scale of
                // half the segment length makes the piece span exactly prev to cur.
                g.transform.localPosition = (prev + cur) / 2f;
                g.transform.localRotation = Quaternion.FromToRotation(Vector3.up, (cur - prev).normalized);
                g.transform.localScale = new Vector3(0.012f, (cur - prev).magnitude / 2f, 0.012f);
                g.GetComponent<MeshRenderer>().sharedMaterial = lunte;
                prev = cur;
            }

            // The name and parent path must stay as they are, because KawummFuse.Start locates
            // this marker to place the sparks.
            GameObject tip = new GameObject("FuseTip");
            tip.transform.SetParent(vis.transform, false);
            tip.transform.localPosition = a2;
        }

        /// <summary>
        /// Tried in order; only the first property the material has is set.
        /// </summary>
        private static readonly string[] TexProps = { "_MainTex", "_BaseMap", "_BaseColorMap", "_AlbedoTex" };
        private static readonly string[] ColProps = { "_Color", "_BaseColor", "_Tint" };

        private static readonly string[] FallbackShaders = {
            "Standard",
            "Universal Render Pipeline/Lit",
            "Universal Render Pipeline/Simple Lit",
            "Universal Render Pipeline/Unlit",
            "Unlit/Texture",
            "Sprites/Default",
            "UI/Default"
        };

        // Färbt ein vorhandenes Material ein: behält dessen Shader/Vorlage, setzt nur
        // Farbe + Textur. Klappt das nicht → Fallback-Shader.
        private static Material MakeMat(Material baseMat, Color c, Texture2D tex)
        {
            // Copying the template keeps its shader and settings. texOk starts true when no
            // texture is requested, so only a requested but unplaceable texture, or a missing
            // colour property, triggers the fallback.
            Material m = baseMat != null ? new Material(baseMat) : null;
            bool texOk = (tex == null);
            bool colOk = false;
            if (m != null)
            {
                if (tex != null)
                    for (int i = 0; i < TexProps.Length; i++)
                        if (m.HasProperty(TexProps[i]))
                        {
                            m.SetTexture(TexProps[i], tex);
                            texOk = true;
                            break;
                        }
                for (int i = 0; i < ColProps.Length; i++)
                    if (m.HasProperty(ColProps[i]))
                    {
                        m.SetColor(ColProps[i], c);
                        colOk = true;
                        break;
                    }
            }
            // Vorlage konnte Farbe/Textur nicht setzen → Fallback
            if (m == null || !texOk || !colOk)
            {
                // Takes the first shader from FallbackShaders that Shader.Find returns. If none is
                // found, the method returns whatever m holds, which is null when baseMat was null.
                Shader s = null;
                for (int i = 0; i < FallbackShaders.Length && s == null; i++)
                    s = Shader.Find(FallbackShaders[i]);
                if (s != null)
                {
                    m = new Material(s);
                    if (tex != null)
                        m.mainTexture = tex;
                    for (int i = 0; i < ColProps.Length; i++)
                        if (m.HasProperty(ColProps[i]))
                        {
                            m.SetColor(ColProps[i], c);
                            break;
                        }
                    if (m.HasProperty("_Glossiness"))
                        m.SetFloat("_Glossiness", 0.15f);
                    Plugin.Log.LogInfo("KawummPack Fallback-Shader: " + s.name);
                }
            }
            return m;
        }

        // Offener Zylinder (+ optional Deckel), Y-Achse = Zylinderachse
        private static Mesh CylMesh(float r, float y0, float y1, int segs, bool caps)
        {
            // Each ring repeats its first vertex at the end (segs + 1 vertices), so the U
            // coordinate can run from 0 to 1 without wrapping back. With segs 24 that gives 25
            // vertices per ring and 50 in total.
            List<Vector3> v = new List<Vector3>();
            List<int> t = new List<int>();
            List<Vector2> uv = new List<Vector2>();
            for (int ring = 0; ring < 2; ring++)
            {
                float y = ring == 0 ? y0 : y1;
                for (int i = 0; i <= segs; i++)
                {
                    float a = (i / (float)segs) * Mathf.PI * 2f;
                    v.Add(new Vector3(Mathf.Sin(a) * r, y, -Mathf.Cos(a) * r));
                    uv.Add(new Vector2(i / (float)segs, ring));
                }
            }
            int ringStride = segs + 1;
            for (int i = 0; i < segs; i++)
            {
                // Each segment adds two triangles joining ring 0 (indices i, i+1) to ring 1
                // (offset by ringStride).
                t.Add(i); t.Add(i + ringStride); t.Add(i + 1);
                t.Add(i + 1); t.Add(i + ringStride); t.Add(i + ringStride + 1);
            }
            if (caps)
            {
                // Each cap uses one centre vertex fanned to its ring. The top fan reverses the
                // index order so both caps face outward. With 24 segments, the caps add 48
                // triangles to the 48 side triangles.
                int c0 = v.Count; v.Add(new Vector3(0, y0, 0)); uv.Add(new Vector2(0.5f, 0.5f));
                int c1 = v.Count; v.Add(new Vector3(0, y1, 0)); uv.Add(new Vector2(0.5f, 0.5f));
                for (int i = 0; i < segs; i++)
                {
                    t.Add(c0); t.Add(i); t.Add(i + 1);
                    t.Add(c1); t.Add(ringStride + i + 1); t.Add(ringStride + i);
                }
            }
            Mesh m = new Mesh();
            m.SetVertices(v); m.SetTriangles(t, 0); m.SetUVs(0, uv);
            // Cap triangles share the ring vertices with the sides, so the recalculated normals
            // are averaged along the rim edges.
            m.RecalculateNormals(); m.RecalculateBounds();
            return m;
        }

        private static void AddMesh(GameObject parent, Mesh m, Material mat, string name)
        {
            GameObject g = new GameObject(name);
            g.transform.SetParent(parent.transform, false);
            g.AddComponent<MeshFilter>().sharedMesh = m;
            MeshRenderer mr = g.AddComponent<MeshRenderer>();
            mr.sharedMaterial = mat;
        }

        /// <summary>
        /// Returns null only when the file bytes are missing. The 2×2 texture is a placeholder that
        /// LoadImage resizes to the image, and no mipmaps are created.
        /// </summary>
        private static Texture2D LoadTex(string file)
        {
            byte[] b = Plugin.LoadBytes(file);
            if (b == null)
                return null;
            Texture2D t = new Texture2D(2, 2, TextureFormat.RGBA32, false);
            ImageConversion.LoadImage(t, b);
            return t;
        }
    }
}
