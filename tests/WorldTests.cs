/*
 * Checks the scaling the mod applies to police, deals, laundering, suppliers, prices and the debug
 * log once a save is loaded at the default crew size of 3. Game objects are created as plain
 * instances, and their fields or getters are read after Game.Load or Game.Poll. Values set on an
 * object before loading act as its vanilla base. When a test switches a system off, it polls again
 * and expects the base value back.
 */
using System.Reflection;
using CrewScaling;
using Il2CppScheduleOne.Core.Items.Framework;
using Il2CppScheduleOne.Dialogue;
using Il2CppScheduleOne.Economy;
using Il2CppScheduleOne.Law;
using Il2CppScheduleOne.NPCs.CharacterClasses;
using Il2CppScheduleOne.PlayerScripts;
using Il2CppScheduleOne.Property;
using Il2CppScheduleOne.UI.Phone;
using Il2CppScheduleOne.UI.Shop;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>Jobs 10-15: police pressure, deal volume, laundering, supplier limits, prices and the debug log.</summary>
public class WorldTests {
    [Fact]
    public void PolicePressure_DayPassAndPatrolsScaleOnTheHost() {
        Game.Load();
        var law = new LawController { IntensityIncreasePerDay = 0.05f };
        law.DayPass();
        // 0.05 scaled by 1.5 gives 0.075, while the per-day field stays at 0.05, so the scaling is
        // applied to the day's increase and is not stored in the field.
        Assert.Equal(0.075f, law.Intensity, 5);
        Assert.Equal(0.05f, law.IntensityIncreasePerDay);
        var patrols = new LawManager();
        patrols.StartFootpatrol(null, 4);
        // A foot patrol asked for 4 officers gets 5.
        Assert.Equal(5, patrols.Patrols[0].officers);
    }

    [Fact]
    public void PolicePressure_PursuitOfTheOwnerInSightEscalatesFaster() {
        Game.Load();
        // Update is non-public, so it is invoked through reflection.
        var update = typeof(PlayerCrimeData).GetMethod("Update", BindingFlags.Instance | BindingFlags.NonPublic);
        var arresting = new PlayerCrimeData { Player = new Player { IsOwner = true }, CurrentPursuitLevel = PlayerCrimeData.EPursuitLevel.Arresting };
        var investigating = new PlayerCrimeData { Player = arresting.Player, CurrentPursuitLevel = PlayerCrimeData.EPursuitLevel.Investigating };
        Time.deltaTime = 0.1f;
        update.Invoke(arresting, null);
        update.Invoke(investigating, null);
        // For a 0.1 second frame, the arresting pursuit gains 0.15, which is 1.5 times the frame,
        // while investigating gains the plain 0.1 for the same owned player.
        Assert.Equal(0.15f, arresting.CurrentPursuitLevelDuration, 5);
        Assert.Equal(0.1f, investigating.CurrentPursuitLevelDuration, 5);
    }

    [Fact]
    public void DealVolume_WeeklyOrdersAndSpendScaleFromVanillaAndAreRestored() {
        var data = new CustomerData { MinOrdersPerWeek = 2, MaxOrdersPerWeek = 5, MinWeeklySpend = 100f, MaxWeeklySpend = 300f };
        // The customer exists before the load, so its data ranges are the vanilla values that the
        // mod scales and later restores.
        new Customer { CustomerData = data };
        Game.Load();
        Game.Poll();
        // Spend doubles, from 100 to 200 and from 300 to 600, while the order counts rise from 2
        // and 5 to 4 and 7.
        Assert.Equal((4, 7, 200f, 600f), (data.MinOrdersPerWeek, data.MaxOrdersPerWeek, data.MinWeeklySpend, data.MaxWeeklySpend));
        Game.Leave();
        // Leaving the save puts back the exact vanilla ranges.
        Assert.Equal((2, 5, 100f, 300f), (data.MinOrdersPerWeek, data.MaxOrdersPerWeek, data.MinWeeklySpend, data.MaxWeeklySpend));
    }

    [Fact]
    public void Laundering_CapacityScalesFromEachSavesOwnVanillaValue() {
        var business = new Business { LaunderCapacity = 2000f };
        Game.Load();
        Assert.Equal(6000f, business.LaunderCapacity);
        var laundering = Config.Get(ScaledSystem.Laundering).Enabled;
        laundering.Value = false;
        try {
            Game.Poll();
            Assert.Equal(2000f, business.LaunderCapacity);
        }
        finally {
            laundering.Value = true;
        }
        var next = new Business { LaunderCapacity = 1000f };
        Game.Load();
        // A business in the next save scales from its own 1000 to 3000, not from the earlier 2000.
        Assert.Equal(3000f, next.LaunderCapacity);
    }

    [Fact]
    public void SupplierLimits_DeadDropLimitScales() {
        Game.Load();
        Assert.Equal(2500f, new Supplier { DeadDropLimit = 1000f }.GetDeadDropLimit());
    }

    [Fact]
    public void Prices_ShopListingsScaleToCentsInMarkedUpCategoriesOutsideArmsShops() {
        Game.Load();
        var shop = new ShopInterface { ShopName = "Hardware Store", ShopCode = "hardware" };
        var armsShop = new ShopInterface { ShopName = "Arms Dealer", ShopCode = "dealer" };
        var tool = new ItemDefinition { Category = (EItemCategory)1, BasePurchasePrice = 9.99f };
        // 9.99 times 1.1 is 10.989, which is rounded to cents as 10.99.
        Assert.Equal(10.99f, new ShopListing { Item = tool, Shop = shop }.Price);
        Assert.Equal(9.99f, new ShopListing { Item = new ItemDefinition { Category = (EItemCategory)6, BasePurchasePrice = 9.99f }, Shop = shop }.Price);
        // The same tool in the arms dealer's shop stays at 9.99.
        Assert.Equal(9.99f, new ShopListing { Item = tool, Shop = armsShop }.Price);
    }

    [Fact]
    public void Prices_SupplierListingsTotalsAndLabelsShowScaledPrices() {
        Game.Load();
        var seeds = new PhoneShopInterface.Listing { Item = new ItemDefinition { Name = "Seeds", BasePurchasePrice = 20f } };
        var soil = new PhoneShopInterface.Listing { Item = new ItemDefinition { Name = "Soil", BasePurchasePrice = 4.5f } };
        Assert.Equal(22f, seeds.Price);
        var phoneShop = new PhoneShopInterface();
        phoneShop._cart.Add(new PhoneShopInterface.CartEntry { Listing = seeds, Quantity = 3 });
        phoneShop._cart.Add(new PhoneShopInterface.CartEntry { Listing = soil, Quantity = 2 });
        // The cart total uses the scaled unit prices, 22 for 20 and 4.95 for 4.5, each multiplied
        // by its quantity.
        Assert.Equal(22f * 3 + 4.95f * 2, phoneShop.GetOrderTotal(), 4);
        phoneShop.Open("Supplier", "", null, new Il2CppSystem.Collections.Generic.List<PhoneShopInterface.Listing> { seeds });
        // The price label of the opened shop's first entry shows the scaled 22.
        Assert.Equal("$22", phoneShop.EntryContainer.GetChild(0).Find("Price").GetComponent<Text>().text);
        // A dealership price of 20000 reads as 22000.
        Assert.Equal(22000f, new Jeremy.DealershipListing { price = 20000f }.price);
    }

    [Fact]
    public void Prices_PropertyAndMotelPricesScaleInWholeUnitsAndAreRestoredAtOne() {
        var property = new Property { Price = 1500f };
        var motel = new DialogueController_Ming { Price = 95f };
        Game.Load();
        // 1500 times 1.1 is 1650, and 95 times 1.1 is 104.5, which ends as the whole 104.
        Assert.Equal((1650f, 104f), (property.Price, motel.Price));
        var prices = Config.Get(ScaledSystem.Prices).Enabled;
        prices.Value = false;
        try {
            Game.Poll();
            Assert.Equal((1500f, 95f), (property.Price, motel.Price));
        }
        finally {
            prices.Value = true;
        }
    }

    [Fact]
    public void DebugLog_EachDistinctScaledValueIsLoggedOnce() {
        Game.Load();
        var supplier = new Supplier { DeadDropLimit = 1234f };
        Config.DebugLog.Value = true;
        string log;
        try {
            log = Game.Capture(() => {
                supplier.GetDeadDropLimit();
                supplier.GetDeadDropLimit();
                supplier.DeadDropLimit = 1236f;
                supplier.GetDeadDropLimit();
            });
        }
        finally {
            Config.DebugLog.Value = false;
        }
        // Two calls with 1234 log once, and the changed value 1236 logs again. Both values are
        // scaled by 2.5.
        Assert.Equal("[CrewScaling] [SupplierLimits x2.5] supplier dead-drop credit: 1234 -> 3085\n"
            + "[CrewScaling] [SupplierLimits x2.5] supplier dead-drop credit: 1236 -> 3090\n", log);
        supplier.DeadDropLimit = 1238f;
        // DebugLog is off again here, so the new value 1238 logs nothing.
        Assert.Empty(Game.Capture(() => supplier.GetDeadDropLimit()));
    }
}
