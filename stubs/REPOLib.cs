// Small working replacement for REPOLib's item registration: makes an item spawnable from its prefab
// and lists it where the game's shop finds it.
using UnityEngine;

namespace REPOLib.Modules
{
    public static class Items
    {
        public static void RegisterItem(ItemAttributes itemAttributes)
        {
            Item item = itemAttributes.item;
            // A new reference, so the template's, which a cloned Item shares, stays as it is.
            item.prefab = new PrefabRef(itemAttributes.gameObject);
            StatsManager.instance.itemDictionary[item.name] = item;
        }
    }
}
