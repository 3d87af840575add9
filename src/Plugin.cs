/*
 * Plugin entry point. Awake records the logger and plugin folder, preloads the hiss and the three
 * explosion clips through WavLoader, and adds KawummBootstrap to build the items later. LoadBytes
 * supplies file data for both sounds and textures.
 */
using System;
using System.IO;
using System.Reflection;
using BepInEx;
using BepInEx.Logging;
using REPOLib.Modules;
using UnityEngine;

namespace KawummPack
{
    [BepInDependency("REPOLib", BepInDependency.DependencyFlags.HardDependency)]
    [BepInPlugin("ValneBex.KawummPack", "KawummPack", "1.0.2")]
    public class Plugin : BaseUnityPlugin
    {
        internal static ManualLogSource Log;
        internal static string Dir;
        // [0]=50 [1]=250 [2]=5000
        internal static AudioClip[] Booms = new AudioClip[3];
        internal static AudioClip Hiss;

        private void Awake()
        {
            Log = Logger;
            // Dir must be set before any LoadBytes call, so the path is resolved before the sounds
            // are loaded.
            Dir = Path.GetDirectoryName(Info.Location);
            Hiss = WavLoader.Load("fuse_hiss.wav");
            Booms[0] = WavLoader.Load("explode_50.wav");
            Booms[1] = WavLoader.Load("explode_250.wav");
            Booms[2] = WavLoader.Load("explode_5000.wav");
            gameObject.AddComponent<KawummBootstrap>();
            Log.LogInfo("KawummPack 1.0.2 geladen (Hiss: " + (Hiss != null) + ", Booms: " + (Booms[0] != null) + "/" + (Booms[1] != null) + "/" + (Booms[2] != null) + ")");
        }

        /// <summary>
        /// Looks for the file first in an assets subfolder of the plugin folder, then in the plugin
        /// folder, then as an embedded resource whose name equals the file name. It returns null
        /// when all three fail or when reading throws.
        /// </summary>
        internal static byte[] LoadBytes(string file)
        {
            try
            {
                string p = Path.Combine(Dir, Path.Combine("assets", file));
                if (File.Exists(p))
                    return File.ReadAllBytes(p);
                string p2 = Path.Combine(Dir, file);
                if (File.Exists(p2))
                    return File.ReadAllBytes(p2);
                // A missing resource returns a null stream here, which is why this case is checked
                // and logged separately.
                Stream s = Assembly.GetExecutingAssembly().GetManifestResourceStream(file);
                if (s == null)
                {
                    Log.LogWarning("Asset fehlt (Datei + Resource): " + file);
                    return null;
                }
                using (s)
                using (MemoryStream ms = new MemoryStream())
                {
                    byte[] buf = new byte[81920];
                    int n;
                    while ((n = s.Read(buf, 0, buf.Length)) > 0)
                        ms.Write(buf, 0, n);
                    return ms.ToArray();
                }
            }
            catch (Exception e)
            {
                Log.LogError("Asset-Fehler " + file + ": " + e.Message);
                return null;
            }
        }
    }
}
