// Stand-in for REPOLib (not the library): registers an item so that the game's StatsManager takes
// it in on its next Start, as the library feeds the game.
using System.Collections.Generic;
using System.Linq;

namespace REPOLib.Modules
{
    public static class Items
    {
        internal static readonly List<Item> Registered = new();

        public static Item? RegisterItem(ItemAttributes itemAttributes)
        {
            var item = itemAttributes == null ? null : itemAttributes.item;
            if (item == null || Registered.Any(other => other.name == item.name))
            {
                return null;
            }

            item.prefab = new PrefabRef { Prefab = itemAttributes!.gameObject };
            Registered.Add(item);
            return item;
        }
    }
}
