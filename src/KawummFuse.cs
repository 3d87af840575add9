/*
 * Turns an activated item into a timed explosive. Start attaches a spark particle system, a
 * flickering light and a looping hiss at the fuse tip. Update waits until the ItemToggle is on,
 * then the master or single player picks a random delay and calls IgniteRPC on every client. Each
 * client counts the delay down, but only the master or single player calls ExplodeRPC. ExplodeRPC
 * spawns the copied explosion effect with the tier's values, plays the tier's sound, and lets the
 * master remove the item.
 */
using Photon.Pun;
using UnityEngine;
using UnityEngine.Audio;

namespace KawummPack
{
    public class KawummFuse : MonoBehaviourPun
    {
        /// <summary>
        /// The defaults match the first tier; BuildOne overwrites them for every tier.
        /// </summary>
        public float size = 2f;
        public int damage = 40;
        public int enemyDamage = 150;
        public float force = 2f;
        public float shake = 1f;
        public float investigate = 15f;
        /// <summary>
        /// Indexes Plugin.Booms; a value outside 0 to 2 means the explosion makes no sound of its
        /// own.
        /// </summary>
        public int clipIndex = 0;            // 0=50 1=250 2=5000 → welches Boom
        /// <summary>
        /// The fuse delay is drawn uniformly from this range in seconds, for example somewhere
        /// between 5 and 7.5.
        /// </summary>
        public float fuseMin = 5f, fuseMax = 7.5f;

        private ItemToggle toggle;
        private bool lit;
        private bool exploded;
        private float timer;
        private ParticleSystem spark;
        private Light sparkLight;
        private AudioSource hiss;
        private AudioMixerGroup mixerGroup;

        private void Start()
        {
            toggle = GetComponent<ItemToggle>();

            // Mixer-Gruppe der Kopie suchen → Boom & Zischen sind hörbar
            AudioSource[] ss = GetComponentsInChildren<AudioSource>(true);
            // Takes the mixer group of the first copied AudioSource that has one. Both the hiss
            // and the boom use it, and it stays null if none of them does.
            for (int i = 0; i < ss.Length; i++)
                if (ss[i].outputAudioMixerGroup != null)
                {
                    mixerGroup = ss[i].outputAudioMixerGroup;
                    break;
                }

            // FuseTip is created by BuildVisual; without it the effects attach to the item root.
            Transform tip = transform.Find("KawummVisual/FuseTip");

            // Funk-Partikel + Licht + Hiss-Sound direkt ans Lunten-Ende
            GameObject fx = new GameObject("KawummSparkFX");
            fx.transform.SetParent(tip != null ? tip : transform, false);

            sparkLight = fx.AddComponent<Light>();
            sparkLight.type = LightType.Point;
            sparkLight.color = new Color(1f, 0.7f, 0.3f);
            sparkLight.range = 1.5f;
            sparkLight.intensity = 0f;
            sparkLight.enabled = false;

            hiss = fx.AddComponent<AudioSource>();
            hiss.clip = Plugin.Hiss;
            hiss.loop = true;
            hiss.spatialBlend = 1f;
            hiss.outputAudioMixerGroup = mixerGroup;
            hiss.rolloffMode = AudioRolloffMode.Linear;
            hiss.minDistance = 1f;
            hiss.maxDistance = 25f;
            hiss.playOnAwake = false;
            hiss.volume = 0.9f;

            spark = BuildSpark(fx);
        }

        private static ParticleSystem BuildSpark(GameObject fx)
        {
            GameObject g = new GameObject("Sparks");
            g.transform.SetParent(fx.transform, false);
            ParticleSystem p = g.AddComponent<ParticleSystem>();
            ParticleSystem.MainModule m = p.main;
            m.startLifetime = 0.35f;
            m.startSpeed = new ParticleSystem.MinMaxCurve(0.6f, 1.6f);
            m.startSize = new ParticleSystem.MinMaxCurve(0.008f, 0.02f);
            m.startColor = new ParticleSystem.MinMaxGradient(new Color(1f, 0.85f, 0.4f), new Color(1f, 0.45f, 0.1f));
            m.gravityModifier = 0.6f;
            // World simulation space leaves emitted sparks behind when the item is thrown, instead
            // of dragging them along.
            m.simulationSpace = ParticleSystemSimulationSpace.World;
            m.playOnAwake = false;
            ParticleSystem.EmissionModule e = p.emission;
            e.rateOverTime = 60;
            ParticleSystem.ShapeModule sh = p.shape;
            sh.shapeType = ParticleSystemShapeType.Sphere;
            sh.radius = 0.01f;
            ParticleSystemRenderer r = g.GetComponent<ParticleSystemRenderer>();
            Shader sprite = Shader.Find("Sprites/Default");
            if (sprite != null)
                r.material = new Material(sprite);
            // Stopped here so no sparks appear before IgniteRPC plays the system.
            p.Stop();
            return p;
        }

        private void Update()
        {
            if (exploded)
                return;

            if (!lit)
            {
                // Only the master or single player decides ignition and the delay, and sends that
                // value so every client counts down the same time. PUN's RpcTarget.All also runs
                // the call locally, which sets lit and ends these repeated checks.
                if (toggle != null && toggle.toggleState && SemiFunc.IsMasterClientOrSingleplayer())
                {
                    float f = Random.Range(fuseMin, fuseMax);
                    if (SemiFunc.IsMultiplayer())
                        photonView.RPC("IgniteRPC", RpcTarget.All, f);
                    else
                        IgniteRPC(f);
                }
                return;
            }

            // Every client counts down and flickers the light between 1.5 and 4.0 intensity, but
            // explosion is left to the master.
            timer -= Time.deltaTime;
            if (sparkLight != null)
                sparkLight.intensity = 1.5f + Random.value * 2.5f;

            if (timer <= 0f && SemiFunc.IsMasterClientOrSingleplayer())
            {
                // Set before the RPC so later frames cannot send a second ExplodeRPC.
                exploded = true;
                if (SemiFunc.IsMultiplayer())
                    photonView.RPC("ExplodeRPC", RpcTarget.All);
                else
                    ExplodeRPC();
            }
        }

        [PunRPC]
        public void IgniteRPC(float duration)
        {
            // Ignores repeated ignition, so a duplicate RPC does not restart the timer.
            if (lit)
                return;
            lit = true;
            timer = duration;
            if (spark != null)
                spark.Play();
            if (sparkLight != null)
                sparkLight.enabled = true;
            if (hiss != null && hiss.clip != null)
                hiss.Play();
        }

        /// <summary>
        /// Runs on every client. The effect and sound are local, while only the master or single
        /// player destroys the networked object.
        /// </summary>
        [PunRPC]
        public void ExplodeRPC()
        {
            if (hiss != null)
                hiss.Stop();
            if (spark != null)
                spark.Stop();

            Vector3 pos = transform.position;

            // --- eigene Boom-Stärke: Partikelburst + Wirkweite aus der Kopie
            ParticleScriptExplosion pse = GetComponent<ParticleScriptExplosion>();
            if (pse == null)
                pse = GetComponentInChildren<ParticleScriptExplosion>(true);
            // Passes the tier's size, damage, enemy damage, force, shake and investigate values to
            // the explosion component copied from the source grenade.
            if (pse != null)
                pse.Spawn(pos, size, damage, enemyDamage, force, false, true, shake, investigate);

            // --- eigener Boom-Sound: passende WAV, räumlich, mit Mixer-Gruppe
            AudioClip clip = (clipIndex >= 0 && clipIndex < Plugin.Booms.Length) ? Plugin.Booms[clipIndex] : null;
            if (clip != null)
            {
                // The boom plays from its own object, so it keeps sounding after the item is
                // destroyed; the object is removed 0.5 s after the clip ends.
                GameObject ao = new GameObject("KawummBoom");
                ao.transform.position = pos;
                AudioSource s = ao.AddComponent<AudioSource>();
                s.outputAudioMixerGroup = mixerGroup;
                s.clip = clip;
                s.spatialBlend = 1f;          // räumlich
                s.volume = 1f;
                s.rolloffMode = AudioRolloffMode.Linear;
                s.minDistance = 5f;
                s.maxDistance = 80f;
                s.Play();
                Destroy(ao, clip.length + 0.5f);
            }

            // Also marks clients that did not trigger the explosion, so their Update stops.
            exploded = true;

            if (SemiFunc.IsMasterClientOrSingleplayer())
            {
                PhysGrabObject pg = GetComponent<PhysGrabObject>();
                if (pg != null)
                    pg.DestroyPhysGrabObject();
                else
                    Destroy(gameObject);
            }
        }
    }
}
