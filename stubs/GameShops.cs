// Stand-in for the game's items, shops and prices (Il2CppScheduleOne.Core.Items.Framework, .UI.Shop,
// .UI.Phone, .Money, the dealership's listings and the motel's dialogue).
using System.Globalization;
using System.Runtime.CompilerServices;
using Il2CppScheduleOne.Core.Items.Framework;
using Il2CppScheduleOne.Economy;
using Il2CppScheduleOne.Money;
using UnityEngine;
using UnityEngine.UI;

namespace Il2CppScheduleOne.Core.Items.Framework {
    /// <summary>The game's item categories; the mod uses their numeric values only.</summary>
    public enum EItemCategory { }

    public class ItemDefinition {
        public string Name;
        public EItemCategory Category;
        public float BasePurchasePrice;
    }
}

namespace Il2CppScheduleOne.UI.Shop {
    public class ShopInterface : Object {
        public string ShopName;
        public string ShopCode;
    }

    public class ShopListing {
        public ItemDefinition Item;
        public ShopInterface Shop;

        public float Price {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => Item.BasePurchasePrice;
        }
    }
}

namespace Il2CppScheduleOne.UI.Phone {
    /// <summary>The supplier's shop on the phone.</summary>
    public class PhoneShopInterface {
        public class Listing {
            public ItemDefinition Item;

            public float Price {
                [MethodImpl(MethodImplOptions.NoInlining)]
                get => Item.BasePurchasePrice;
            }
        }

        public class CartEntry {
            public Listing Listing;
            public int Quantity;
        }

        public Il2CppSystem.Collections.Generic.List<CartEntry> _cart = new Il2CppSystem.Collections.Generic.List<CartEntry>();
        public Transform EntryContainer = new Transform("EntryContainer");

        [MethodImpl(MethodImplOptions.NoInlining)]
        public float GetOrderTotal() {
            var total = 0f;
            foreach (var entry in _cart) {
                total += entry.Listing.Item.BasePurchasePrice * entry.Quantity;
            }
            return total;
        }

        /// <summary>Adds an entry per listing, each with its price label.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Open(string title, string subtitle, Supplier supplier, Il2CppSystem.Collections.Generic.List<Listing> listings) {
            foreach (var listing in listings) {
                var entry = new Transform(listing.Item.Name, EntryContainer);
                new Transform("Price", entry).AddComponent<Text>().text = MoneyManager.FormatAmount(listing.Item.BasePurchasePrice, false, false);
            }
        }
    }
}

namespace Il2CppScheduleOne.Money {
    public class MoneyManager {
        public static string FormatAmount(float amount, bool showDecimals = false, bool includeColor = false) {
            var text = "$" + amount.ToString(showDecimals ? "#,##0.00" : "#,##0", CultureInfo.InvariantCulture);
            return includeColor ? "<color=#54E717>" + text + "</color>" : text;
        }
    }
}

namespace Il2CppScheduleOne.NPCs.CharacterClasses {
    /// <summary>The vehicle dealer.</summary>
    public class Jeremy {
        public class DealershipListing {
            public string vehicleCode;

            public float price {
                [MethodImpl(MethodImplOptions.NoInlining)]
                get;
                set;
            }
        }
    }
}

namespace Il2CppScheduleOne.Dialogue {
    /// <summary>The motel keeper's dialogue, which sells the room.</summary>
    public class DialogueController_Ming : Object {
        public float Price;
    }
}
