/*
 * Extends creature star looks beyond the levels a LevelEffects list defines, and gives creature
 * prefabs without one a basic LevelEffects. Before each SetupLevelVisualization call, the prefix
 * appends setups built from the last authored entry plus configured size and colour rules. It also
 * passes the main renderer's old material to the postfix as Harmony state. The postfix then
 * applies the authored model size and spreads the new main material to matching renderers.
 */
using System.Collections.Generic;
using HarmonyLib;
using UnityEngine;

namespace WolfStars;

[HarmonyPatch(typeof(LevelEffects), nameof(LevelEffects.SetupLevelVisualization))]
internal static class LooksPatch
{
    // snapshot of the creature's authored look (the first time we see it)
    private static readonly Dictionary<string, List<LevelEffects.LevelSetup>> vanilla = new();
    // each creature's model scale, from the LevelEffects root's authored localScale
    private static readonly Dictionary<string, float> modelSize = new();

    /// <summary>
    /// Reads the x scale of the LevelEffects transform on the registered prefab. The value is
    /// cached per prefab name, including the fallback 1 used when ZNetScene or the component is
    /// missing.
    /// </summary>
    private static float ModelSize(string prefab)
    {
        if (modelSize.TryGetValue(prefab, out float size))
            return size;

        size = 1f;
        GameObject original = ZNetScene.instance ? ZNetScene.instance.GetPrefab(prefab) : null;
        var le = original ? original.GetComponentInChildren<LevelEffects>(true) : null;
        if (le != null)
            size = le.transform.localScale.x;
        modelSize[prefab] = size;
        if (!Mathf.Approximately(size, 1f))
            Plugin.Log.LogInfo($"[wolfstars] {prefab} model size {size} - star sizes are multiplied by it");
        return size;
    }

    // runs right after vanilla applied this level's look, so we can still override the result:
    // scale the model by the creature's size, and tint the other parts that still use the
    // original material
    private static void Postfix(LevelEffects __instance, int level, Material __state)
    {
        if (level <= 1)
            return; // level 1 has nothing added
        var setups = __instance.m_levelSetups;
        if (setups == null || setups.Count < level - 1)
            return;
        var c = __instance.GetComponentInParent<Character>();
        if (!Plugin.Applies(c))
            return;

        // Multiplies the scale the setup left on the transform by the authored size, so a model
        // authored at 0.5 with setup scale 1.2 ends at 0.6.
        if (Plugin.keepModelSize.Value)
        {
            float size = ModelSize(Utils.GetPrefabName(c.gameObject));
            if (!Mathf.Approximately(size, 1f))
                __instance.transform.localScale = __instance.transform.localScale * size;
        }

        var mainRender = __instance.m_mainRender;
        // A main material that differs from the one saved in the prefix means this setup
        // recoloured it. Other renderers still sharing the old material get the new one so every
        // part matches, while parts with their own materials stay unchanged.
        if (Plugin.tintAllParts.Value && mainRender != null && __state != null && mainRender.sharedMaterial != __state)
        {
            var fur = mainRender.sharedMaterial;
            foreach (var r in c.GetComponentsInChildren<Renderer>(true))
            {
                if (r != mainRender && r.sharedMaterial == __state)
                    r.sharedMaterial = fur;
            }
        }
    }

    /// <summary>
    /// Runs before vanilla reads m_levelSetups, so entries appended here take effect in the same
    /// call. The material is saved before any early return, so the postfix always receives it.
    /// </summary>
    private static void Prefix(LevelEffects __instance, int level, out Material __state)
    {
        __state = __instance.m_mainRender != null ? __instance.m_mainRender.sharedMaterial : null;
        var setups = __instance.m_levelSetups;
        var character = __instance.GetComponentInParent<Character>();
        Plugin.ReportUncovered(character, "looks");
        // only fill the gap where vanilla used up its own list (list index == level - 2)
        if (setups == null || setups.Count == 0 || level - 1 <= setups.Count)
            return;
        if (!Plugin.Applies(character))
            return;

        string prefab = Utils.GetPrefabName(character.gameObject);

        // The first gapped list seen for a prefab is copied as its authored look, and every
        // generated entry derives from that copy's last entry.
        if (!vanilla.TryGetValue(prefab, out var baseList))
        {
            baseList = new List<LevelEffects.LevelSetup>(setups);
            vanilla[prefab] = baseList;
            for (int i = 0; i < baseList.Count; i++)
                Plugin.Log.LogInfo($"[wolfstars] {prefab} vanilla level {i + 2}: scale {baseList[i].m_scale} hue {baseList[i].m_hue} " +
                                   $"sat {baseList[i].m_saturation} value {baseList[i].m_value} emissive {baseList[i].m_setEmissiveColor}");
        }

        var source = baseList[baseList.Count - 1];
        Plugin.SizeFor(prefab, out bool canScale, out float sizeStep, out float maxScale);

        // Example: two authored entries cover levels 2 and 3, so this is 3. For level 5 the loop
        // adds levels 4 and 5 with n = 1 and 2, giving scales source + step and source + 2 x step,
        // each capped at maxScale.
        int lastVanillaLevel = baseList.Count + 1; // the level of vanilla's last look

        // fill the uncovered level range
        while (setups.Count < level - 1)
        {
            int thisLevel = setups.Count + 2;
            int n = thisLevel - lastVanillaLevel; // 1 for the level right after vanilla's last look, 2 after that...

            var add = new LevelEffects.LevelSetup
            {
                m_scale = canScale ? Mathf.Min(maxScale, source.m_scale + sizeStep * n) : source.m_scale,
                m_hue = source.m_hue,
                m_saturation = source.m_saturation,
                m_value = source.m_value,
                m_setEmissiveColor = source.m_setEmissiveColor,
                m_emissiveColor = source.m_emissiveColor,
                m_enableObject = source.m_enableObject
            };

            int stars = thisLevel - 1;
            // A star colour with a fur tint becomes hue and saturation, with value and emission
            // cleared. A colour without one becomes an emissive glow scaled by glowStrength with
            // alpha 1, and naturalFur clears the authored hue shift. Without a star colour, the
            // entry keeps the authored look.
            if (Plugin.TintFor(stars, out Color tint) && Plugin.FurTint(prefab, tint, out float furHue, out float furSat))
            {
                add.m_hue = furHue;
                add.m_saturation = furSat;
                add.m_value = 0f;
                add.m_setEmissiveColor = false;
            }
            else if (Plugin.TintFor(stars, out Color starColor))
            {
                if (Plugin.naturalFur.Value)
                {
                    add.m_hue = 0f;
                    add.m_saturation = 0f;
                    add.m_value = 0f;
                }
                starColor *= Plugin.glowStrength.Value;
                starColor.a = 1f;
                add.m_setEmissiveColor = true;
                add.m_emissiveColor = starColor;
            }

            setups.Add(add);
        }
    }
}

// Some mod-added creatures have no star looks at all (no LevelEffects component). Attach
// LevelEffects to their model, with the skinned mesh of the highest vertex count as the main
// renderer and two size-increasing levels.
[HarmonyPatch(typeof(ZNetScene), nameof(ZNetScene.Awake))]
internal static class AddLooksPatch
{
    private static void Postfix(ZNetScene __instance)
    {
        if (!Plugin.addMissingLooks.Value)
            return;

        var fixedNames = new List<string>();
        foreach (string name in Plugin.CreatureNames())
        {
            GameObject go = __instance.GetPrefab(name);
            if (go == null || go.GetComponent<Character>() == null || go.GetComponentInChildren<LevelEffects>(true) != null)
                continue;

            Transform root = go.transform.Find("Visual") ?? go.transform;
            Renderer main = null;
            int best = -1;
            // Chooses the skinned mesh with the most vertices under the Visual child, or under the
            // whole prefab when there is none. Meshless renderers count as 0, and ties keep the
            // first found. The two added setups cover levels 2 and 3, and LooksPatch's prefix
            // generates the higher levels.
            foreach (var smr in root.GetComponentsInChildren<SkinnedMeshRenderer>(true))
            {
                int verts = smr.sharedMesh ? smr.sharedMesh.vertexCount : 0;
                if (verts > best)
                {
                    best = verts;
                    main = smr;
                }
            }
            if (main == null)
                continue;

            var le = root.gameObject.AddComponent<LevelEffects>();
            le.m_mainRender = main;
            float modelSize = root.localScale.x;
            le.m_levelSetups = new List<LevelEffects.LevelSetup>
            {
                new LevelEffects.LevelSetup { m_scale = 1.1f },
                new LevelEffects.LevelSetup { m_scale = 1.2f }
            };
            fixedNames.Add($"{name} (on '{root.name}', main '{main.name}', model size {modelSize})");
        }

        if (fixedNames.Count > 0)
            Plugin.Log.LogInfo("[wolfstars] added star looks to: " + string.Join(", ", fixedNames));
    }
}
