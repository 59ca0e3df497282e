// Part of the game stand-in (with Actors.cs and Hub.cs): the items' inventory pictures and the bag slots; plain.
using UnityEngine;

namespace Mimic
{
    public partial class InventoryItem
    {
        private Sprite icon;

        /// <summary>The item's picture, as the inventory slots show it (a 64 px placeholder named after the item).</summary>
        public Sprite Icon => icon != null ? icon : (icon = new Sprite { name = name, texture = new Texture2D(64, 64, TextureFormat.RGBA32, false) });
    }
}

namespace Mimic.Actors
{
    public partial class ProtoActor
    {
        /// <summary>The slots of the hands; a carried bag's slots follow them in the visible slot list.</summary>
        public const int HandSlots = 4;

        public bool IsBagSlot(int index) => index >= HandSlots;
    }
}
