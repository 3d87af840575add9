// Stand-in for the game's own types (plain, not the game): the fields the plug-in reads and writes,
// and printouts where the game would explode or remove an object.
using System;
using System.Collections.Generic;
using UnityEngine;

public class StatsManager : MonoBehaviour
{
    public static StatsManager instance;
    public Dictionary<string, Item> itemDictionary = new Dictionary<string, Item>();

    private void Awake()
    {
        instance = this;
    }
}

public class PrefabRef
{
    public GameObject Prefab { get; }

    public PrefabRef(GameObject prefab)
    {
        Prefab = prefab;
    }
}

public class Item : ScriptableObject
{
    public string itemName, itemNameLocalized;
    public SemiFunc.itemType itemType;
    public Value value;
    public int maxAmount, maxAmountInShop;
    public bool maxPurchase, disabled;
    public PrefabRef prefab;
}

public class Value : ScriptableObject
{
    public float valueMin, valueMax;
}

public static class SemiFunc
{
    // Set by the host: whether this is a multiplayer game, and whether this client is the master.
    public static bool multiplayer, masterClient;

    public enum itemType
    {
        grenade,
        cart
    }

    public static bool IsMultiplayer()
    {
        return multiplayer;
    }

    public static bool IsMasterClientOrSingleplayer()
    {
        return !multiplayer || masterClient;
    }
}

public class ItemAttributes : MonoBehaviour
{
    public Item item;
    public Sprite icon;
}

public class ItemGrenade : MonoBehaviour
{
}

public class ItemToggle : MonoBehaviour
{
    public bool toggleState;
}

public class ParticleScriptExplosion : MonoBehaviour
{
    public void Spawn(Vector3 position, float size, int damage, int enemyDamage, float force, bool onlyParticles, bool noSound, float shake, float investigate)
    {
        Console.WriteLine("Explosion at " + position + ": size " + size + ", damage " + damage + ", enemy damage " + enemyDamage
            + ", force " + force + ", only particles " + onlyParticles + ", no sound " + noSound + ", shake " + shake + ", investigate " + investigate);
    }
}

public class PhysGrabObject : MonoBehaviour
{
    public void DestroyPhysGrabObject()
    {
        Console.WriteLine(gameObject.name + " removed");
        Destroy(gameObject);
    }
}
