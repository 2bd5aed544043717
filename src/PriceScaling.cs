/*
 * Raises prices by the Prices multiplier in two ways: Harmony postfixes on price getters and
 * supplier phone-shop methods, and rewriting the stored price fields on properties and motel
 * dialogue controllers. Getter results are marked up on every call and rounded to cents. The
 * supplier order total is rebuilt from base purchase prices, and Open's price labels are rewritten
 * from the same figures. Field prices keep their vanilla value in a dictionary keyed by instance
 * id, and ResetSession clears that cache, the arms-shop cache and the motel scan.
 */
using HarmonyLib;
using Il2CppScheduleOne.Core.Items.Framework;
using Il2CppScheduleOne.Dialogue;
using Il2CppScheduleOne.Money;
using Il2CppScheduleOne.UI.Phone;
using Il2CppScheduleOne.UI.Shop;
using Il2CppScheduleOne.Property;

namespace CrewScaling;

/// <summary>
/// Prices scale with the crew: shop listings in the marked-up categories (arms shops excluded), supplier
/// listings and order totals, vehicle prices, property prices and the motel room price.
/// </summary>
internal static class PriceScaling {
    private const ScaledSystem Sys = ScaledSystem.Prices;

    /// <summary>
    /// Categories are given by numeric value; only shop listings whose item category is in this set
    /// are marked up.
    /// </summary>
    private static readonly System.Collections.Generic.HashSet<EItemCategory> MarkedUpCategories = new() {
        (EItemCategory)1, (EItemCategory)2, (EItemCategory)3, (EItemCategory)4,
        (EItemCategory)5, (EItemCategory)8, (EItemCategory)9, (EItemCategory)12
    };

    /// <summary>
    /// Vanilla price per Unity instance id, recorded the first time ScaledField sees that id under
    /// a multiplier other than 1.
    /// </summary>
    private static readonly System.Collections.Generic.Dictionary<int, float> vanillaFieldPrice = new();
    /// <summary>
    /// Per shop instance id, whether its name or code contained arms.
    /// </summary>
    private static readonly System.Collections.Generic.Dictionary<int, bool> excludedShop = new();

    internal static void Apply(Harmony h) {
        Patching.Postfix(h, AccessTools.PropertyGetter(typeof(ShopListing), nameof(ShopListing.Price)),
            typeof(PriceScaling), nameof(ShopListingPrice_Postfix));
        Patching.Postfix(h, AccessTools.PropertyGetter(typeof(PhoneShopInterface.Listing), nameof(PhoneShopInterface.Listing.Price)),
            typeof(PriceScaling), nameof(SupplierListingPrice_Postfix));
        Patching.Postfix(h, AccessTools.Method(typeof(PhoneShopInterface), nameof(PhoneShopInterface.GetOrderTotal)),
            typeof(PriceScaling), nameof(SupplierOrderTotal_Postfix));
        Patching.Postfix(h, AccessTools.Method(typeof(PhoneShopInterface), nameof(PhoneShopInterface.Open)),
            typeof(PriceScaling), nameof(SupplierShopOpen_Postfix));

        Patching.Postfix(h, AccessTools.PropertyGetter(typeof(Il2CppScheduleOne.NPCs.CharacterClasses.Jeremy.DealershipListing), "price"),
            typeof(PriceScaling), nameof(VehiclePrice_Postfix));
    }

    /// <summary>
    /// Rounds to two decimals: 12.345 at multiplier 1.5 gives 18.5175, which becomes 1851.75,
    /// rounds to 1852 and ends as 18.52.
    /// </summary>
    private static float MarkUp(float price) => UnityEngine.Mathf.Round(price * Crew.Multiplier(Sys) * 100f) / 100f;

    /// <summary>
    /// Shops whose name or code mentions arms keep vanilla prices. Judged and cached once per shop.
    /// </summary>
    private static bool IsExcludedShop(ShopInterface shop) {
        // A listing with no shop is never excluded, so it still gets the markup.
        if (shop == null) {
            return false;
        }
        var id = shop.GetInstanceID();
        if (!excludedShop.TryGetValue(id, out var excluded)) {
            // Name and code are joined with a bar and searched case-insensitively, so arms in
            // either one excludes the shop.
            excluded = (shop.ShopName + "|" + shop.ShopCode).IndexOf("arms", System.StringComparison.OrdinalIgnoreCase) >= 0;
            excludedShop[id] = excluded;
        }
        return excluded;
    }

    private static void ShopListingPrice_Postfix(ShopListing __instance, ref float __result) {
        if (!Crew.Active(Sys) || __instance.Item == null || !MarkedUpCategories.Contains(__instance.Item.Category) || IsExcludedShop(__instance.Shop)) {
            return;
        }
        var scaled = MarkUp(__result);
        if (Log.On) {
            Log.Scaled(Sys, "shop price " + __instance.Item.Name, __result, scaled);
        }
        __result = scaled;
    }

    private static void SupplierListingPrice_Postfix(PhoneShopInterface.Listing __instance, ref float __result) {
        if (!Crew.Active(Sys)) {
            return;
        }
        var scaled = MarkUp(__result);
        if (Log.On) {
            Log.Scaled(Sys, "supplier price " + __instance.Item?.Name, __result, scaled);
        }
        __result = scaled;
    }

    private static void SupplierOrderTotal_Postfix(PhoneShopInterface __instance, ref float __result) {
        if (!Crew.Active(Sys)) {
            return;
        }
        // The total is rebuilt from the cart, not by scaling __result. Each item's
        // BasePurchasePrice is marked up per unit, then multiplied by quantity: a base of 2.50 at
        // 1.5 gives 3.75, and four of them give 15.
        var cart = __instance._cart;
        if (cart == null) {
            return;
        }
        var total = 0f;
        for (var i = 0; i < cart.Count; i++) {
            var entry = cart[i];
            // Entries without a listing or item add nothing to the total.
            if (entry?.Listing?.Item != null) {
                total += MarkUp(entry.Listing.Item.BasePurchasePrice) * entry.Quantity;
            }
        }
        if (Log.On) {
            Log.Scaled(Sys, "supplier order total", __result, total);
        }
        __result = total;
    }

    /// <summary>
    /// Rewrites the price labels Open() spawns so they show the scaled figure.
    /// </summary>
    private static void SupplierShopOpen_Postfix(PhoneShopInterface __instance, Il2CppSystem.Collections.Generic.List<PhoneShopInterface.Listing> __3) {
        if (!Crew.Active(Sys) || __3 == null || __instance.EntryContainer == null) {
            return;
        }
        var container = __instance.EntryContainer;
        // The last __3.Count children are treated as the entries Open created, in listing order.
        // If there are fewer children than listings, spawned is negative and the loop stops at
        // once.
        var spawned = container.childCount - __3.Count;
        for (var i = 0; i < __3.Count && spawned + i >= 0; i++) {
            // Children without a Price object or a Text component on it are skipped.
            var priceLabel = container.GetChild(spawned + i).Find("Price")?.GetComponent<UnityEngine.UI.Text>();
            if (priceLabel != null && __3[i]?.Item != null) {
                priceLabel.text = MoneyManager.FormatAmount(MarkUp(__3[i].Item.BasePurchasePrice), false, false);
            }
        }
    }

    private static void VehiclePrice_Postfix(Il2CppScheduleOne.NPCs.CharacterClasses.Jeremy.DealershipListing __instance, ref float __result) {
        if (!Crew.Active(Sys)) {
            return;
        }
        var scaled = MarkUp(__result);
        if (Log.On) {
            Log.Scaled(Sys, "vehicle price " + __instance.vehicleCode, __result, scaled);
        }
        __result = scaled;
    }

    /// <summary>
    /// Scales every property's purchase price and the motel room price. The motel dialogue controllers are
    /// searched for again at most every 10 seconds.
    /// </summary>
    internal static void RefreshFieldPrices() {
        var m = Crew.Multiplier(Sys);
        foreach (var property in Property.Properties) {
            if (property != null) {
                property.Price = ScaledField(property.GetInstanceID(), property.Price, m, property.PropertyName);
            }
        }

        // FindObjectsOfType runs again only when there is no cache or at least 10 unscaled seconds
        // have passed, so frequent refreshes stay cheap. After ResetSession, the next call always
        // scans.
        if (mingCache == null || UnityEngine.Time.unscaledTime >= nextMingScan) {
            mingCache = UnityEngine.Object.FindObjectsOfType<DialogueController_Ming>();
            nextMingScan = UnityEngine.Time.unscaledTime + 10f;
        }
        foreach (var dialogue in mingCache) {
            if (dialogue != null) {
                dialogue.Price = ScaledField(dialogue.GetInstanceID(), dialogue.Price, m, "motel room price");
            }
        }
    }

    /// <summary>
    /// The vanilla figure is cached by instance id before scaling, so refreshing does not compound the
    /// multiplier and a multiplier of 1 restores the vanilla price.
    /// </summary>
    private static float ScaledField(int id, float current, float m, string what) {
        // At multiplier 1 with no cached vanilla value, the field is returned untouched and
        // nothing is cached.
        if (!vanillaFieldPrice.TryGetValue(id, out var vanilla)) {
            if (m == 1f) {
                return current;
            }
            vanilla = current;
            vanillaFieldPrice[id] = vanilla;
        }
        // The price is always derived from the cached vanilla value, so vanilla 10000 at 1.25
        // gives 12500 on every refresh, not 12500 and then 15625. Field prices round to whole
        // units, unlike MarkUp.
        var scaled = m == 1f ? vanilla : UnityEngine.Mathf.Round(vanilla * m);
        // Logs only when the stored value actually changes, so repeated refreshes stay quiet.
        if (current != scaled && Log.On) {
            Log.Scaled(Sys, "price of " + what, vanilla, scaled);
        }
        return scaled;
    }

    internal static void ResetSession() {
        // After this, vanilla prices and shop exclusions are read afresh from the instances seen
        // next.
        vanillaFieldPrice.Clear();
        excludedShop.Clear();
        mingCache = null;
    }

    /// <summary>
    /// Result of the last motel dialogue scan; null forces a new scan.
    /// </summary>
    private static DialogueController_Ming[] mingCache;
    /// <summary>
    /// Unscaled time at or after which the scan is repeated.
    /// </summary>
    private static float nextMingScan;
}
