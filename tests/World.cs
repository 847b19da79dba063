using System;
using System.IO;
using System.Linq;
using BepInEx;
using BepInEx.Bootstrap;
using BepInEx.Configuration;
using UnityEngine;
using Xunit;

// The patches and the config are global, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace WolfStars.Tests
{
    [BepInPlugin("test.breedingtweaks", "BreedingTweaks", "1.0.0")]
    public class BreedingTweaks : BaseUnityPlugin { }

    // Loads the plug-ins once, as the example does (with BreedingTweaks beside WolfStars and
    // ControlBreeding on in its config file), and puts every setting back to its default before each test.
    public abstract class WorldTest
    {
        protected static readonly string LoadLog;
        protected static readonly ConfigFile Config;

        static WorldTest()
        {
            Directory.CreateDirectory(Path.Combine("BepInEx", "config"));
            // Written before the chainloader starts, so the plug-in reads ControlBreeding as on
            // when it first binds its config.
            File.WriteAllText(Path.Combine("BepInEx", "config", Plugin.Guid + ".cfg"), "[Breeding]\nControlBreeding = true\n");
            LoadLog = Capture(() =>
            {
                Chainloader.Start(typeof(ValheimRadar.RadarPlugin), typeof(BreedingTweaks), typeof(Plugin));
                StandInGame.Start();
            });
            Config = Chainloader.PluginInfos[Plugin.Guid].Instance.Config;
            Player.m_localPlayer = Spawn<Player>("Player", 0f);
        }

        protected WorldTest()
        {
            // xUnit builds a new instance for every test, so this runs before each one and undoes
            // settings an earlier test changed.
            foreach (ConfigEntryBase entry in Config.Values) entry.BoxedValue = entry.DefaultValue;
            BetrValheim.Storage.QuickStack.Drawers.Clear();
            Player.m_localPlayer.transform.position = new Vector3(0f, 0f, 0f);
        }

        protected static string Capture(Action action)
        {
            TextWriter console = Console.Out;
            var log = new StringWriter();
            Console.SetOut(log);
            // The finally restores the console even when the action throws.
            try { action(); }
            finally { Console.SetOut(console); }
            return log.ToString();
        }

        /// <summary>
        /// Counts matching lines, not occurrences.
        /// </summary>
        protected static int Lines(string log, string text) { return log.Split('\n').Count(line => line.Contains(text)); }

        /// <summary>
        /// Binding a key the plug-in has already bound returns that entry, so the default and
        /// description here are not applied.
        /// </summary>
        protected static ConfigEntry<T> Entry<T>(string section, string key) { return Config.Bind(section, key, default(T), ""); }

        protected static T Spawn<T>(string prefab, float x) where T : class
        {
            return StandInGame.Spawn(prefab, new Vector3(x, 0f, 0f)).GetComponent<T>();
        }
    }
}
