using System;
using Il2CppScheduleOne.DevUtilities;
using Il2CppScheduleOne.Levelling;

GameHost.Start();
GameHost.LoadSave();
GameHost.RunFrames(3f);
Console.WriteLine($"XP to next tier: {NetworkSingleton<LevelManager>.Instance.XPToNextTier}");
GameHost.LeaveSave();
// Loading the menu holds one long frame.
GameHost.Frame(1f);
