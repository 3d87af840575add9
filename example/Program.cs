// The host's part, which the mod loader and the game play inside the game: loads the plug-in, lists the
// game's grenades, runs frames, and spawns and switches on each item the plug-in registered.
using System;
using System.Collections.Generic;
using KawummPack;
using UnityEngine;
using UnityEngine.Audio;

public static class Program
{
    private const float Step = 0.05f;

    public static void Main(string[] args)
    {
        List<string> names = new List<string>(args);
        SemiFunc.multiplayer = SemiFunc.masterClient = names.Remove("--multiplayer");
        new GameObject("StatsManager").AddComponent<StatsManager>();
        new GameObject("Manager").AddComponent<Plugin>();

        Shader shader = new Shader("Game/Lit", "_MainTex", "_Color");
        foreach (string name in names)
            Grenade(name, shader);

        List<Item> registered = new List<Item>();
        for (float t = 0f; t < 5f && registered.Count == 0; t += Step)
        {
            Engine.Frame(Step);
            registered = Registered();
        }
        if (registered.Count == 0)
            Console.WriteLine("Nothing was registered after 5 s.");

        foreach (Item item in registered)
            Console.WriteLine("Shop: " + item.itemName + ", price " + item.value.valueMin + ", scale " + item.prefab.Prefab.transform.localScale.x);

        foreach (Item item in registered)
        {
            GameObject spawned = UnityEngine.Object.Instantiate(item.prefab.Prefab);
            spawned.SetActive(true);
            spawned.GetComponent<ItemToggle>().toggleState = true;
            // The fuse is lit in this frame and burns from the next one on.
            Engine.Frame(Step);
            float t = 0f;
            while (spawned != null && t < 10f)
            {
                Engine.Frame(Step);
                t += Step;
            }
            Console.WriteLine(item.itemName + (spawned == null ? " gone after " + t.ToString("0.00") + " s" : " still there after 10 s"));
        }
    }

    // The items the plug-in registered: their prefabs carry its fuse.
    public static List<Item> Registered()
    {
        List<Item> found = new List<Item>();
        foreach (Item item in StatsManager.instance.itemDictionary.Values)
            if (item.prefab.Prefab.GetComponent<KawummFuse>() != null)
                found.Add(item);
        return found;
    }

    // A grenade as the game lists it, with its prefab.
    public static Item Grenade(string name, Shader shader)
    {
        GameObject p = new GameObject(name);
        p.AddComponent<ItemAttributes>();
        p.AddComponent<ItemGrenade>();
        p.AddComponent<ItemToggle>();
        p.AddComponent<Photon.Pun.PhotonView>();
        p.AddComponent<ParticleScriptExplosion>();
        p.AddComponent<PhysGrabObject>();
        p.AddComponent<Rigidbody>();
        p.AddComponent<AudioSource>().outputAudioMixerGroup = new AudioMixerGroup();
        GameObject model = new GameObject("Model");
        model.transform.SetParent(p.transform, false);
        model.AddComponent<MeshRenderer>().sharedMaterial = new Material(shader);
        Item item = new Item { name = "Item " + name, itemName = name, itemType = SemiFunc.itemType.grenade, prefab = new PrefabRef(p) };
        item.value = new Value { valueMin = 100f, valueMax = 200f };
        StatsManager.instance.itemDictionary[item.name] = item;
        return item;
    }
}
