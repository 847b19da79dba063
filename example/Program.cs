// BepInEx's and the game's part: BepInEx loads ValheimRadar and WolfStars, then the stand-in world
// starts with the local player and a wolf 5 m away, and each line of standard input goes to the
// game's console.
using BepInEx.Bootstrap;
using UnityEngine;

Chainloader.Start(typeof(ValheimRadar.RadarPlugin), typeof(WolfStars.Plugin));
StandInGame.Start();
Player.m_localPlayer = StandInGame.Spawn("Player", new Vector3(0f, 0f, 0f)).GetComponent<Player>();
StandInGame.Spawn("Wolf", new Vector3(5f, 0f, 0f));
var console = new Terminal();
for (string line; (line = System.Console.ReadLine()) != null;)
    console.TryRunCommand(line);
