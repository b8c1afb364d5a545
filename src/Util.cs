using System.Collections.Generic;
using Il2CppInterop.Runtime;
using UnityEngine;
namespace WaterparkPcSkin;

/// <summary>Hierarchy look-ups shared by both screens.</summary>
internal static class Util
{
    /// <summary>
    /// The direct child of that name, or null; null for a null parent.
    /// </summary>
    internal static Transform? Child(Transform? parent, string name)
    {
        if (parent == null) return null;
        for (var i = 0; i < parent.childCount; i++)
            if (parent.GetChild(i).name == name) return parent.GetChild(i);
        return null;
    }

    /// <summary>
    /// The Screen/Canvas of every computer of type T that lacks the backdrop node bgName.
    /// </summary>
    internal static IEnumerable<Transform> Unstyled<T>(string bgName) where T : Component
    {
        // Inactive computers are included so screens are skinned before they are shown.
        foreach (var o in Object.FindObjectsByType(
            Il2CppType.Of<T>(),
            FindObjectsInactive.Include, FindObjectsSortMode.None))
        {
            var pc = o.TryCast<T>();
            if (pc == null) continue;
            var sc = Child(pc.transform, "Screen");
            var canvas = sc != null ? Child(sc, "Canvas") : null;
            // A canvas that already has the backdrop child is skipped, so each canvas is restyled
            // once; a recreated canvas lacks it and gets restyled again.
            if (canvas == null || Child(canvas, bgName) != null) continue; // already ours
            yield return canvas;
        }
    }
}
