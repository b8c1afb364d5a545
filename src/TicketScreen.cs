/*
 * Re-skins every ticket computer's canvas with the park's backdrop and plain text, and keeps the
 * result in place; it also holds the helpers that LobbyScreen shares: the plain text color, the
 * park sprites and new UI nodes.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
namespace WaterparkPcSkin;

/// <summary>The ticket computer's screen, re-skinned with the park art. Like
/// <see cref="LobbyScreen"/>, a canvas without our backdrop gets restyled again, and recolored
/// texts are re-applied on every tick.</summary>
internal static class TicketScreen
{
    /// <summary>
    /// Plain text color on the park art.
    /// </summary>
    internal static readonly Color Plain = Color.white;
    /// <summary>
    /// Name of the backdrop node, which doubles as the marker that a canvas is already restyled.
    /// </summary>
    private const string BgName = "PCSkin Ticket BG";

    /// <summary>
    /// Each text paired with the color it must keep; Tick writes the color back whenever it
    /// differs.
    /// </summary>
    private static readonly List<(TMP_Text t, Color c)> _colors = [];
    /// <summary>
    /// Park sprites found so far, by name.
    /// </summary>
    private static readonly Dictionary<string, Sprite> _sprites = [];
    /// <summary>
    /// Unscaled time before which Tick does nothing.
    /// </summary>
    private static float _next;

    public static void Tick()
    {
        if (Time.unscaledTime < _next) return;
        _next = Time.unscaledTime + 2f;

        _colors.RemoveAll(e => e.t == null);
        foreach (var (t, c) in _colors) if (t.color != c) t.color = c;

        foreach (var canvas in Util.Unstyled<TicketComputerInteractable>(BgName))
            Restyle(canvas);
    }

    /// <summary>
    /// Backdrop first among the canvas's children, stretched over it, then every visible text plain.
    /// </summary>
    private static void Restyle(Transform canvas)
    {
        var bg = Node(BgName, canvas, 0, 0, 0, 0);
        bg.SetAsFirstSibling();
        bg.anchorMin = Vector2.zero; bg.anchorMax = Vector2.one;
        var img = bg.gameObject.AddComponent<Image>();
        img.raycastTarget = false;
        img.sprite = Spr("background_clean");
        img.enabled = img.sprite != null;

        var nt = 0;
        foreach (var t in canvas.GetComponentsInChildren<TMP_Text>(true))
        {
            if (t.color.a < 0.01f) continue; // only visible text
            t.color = Plain;
            _colors.Add((t, Plain));
            nt++;
        }
        Plugin.L.LogInfo($"Ticket screen restyled: {nt} texts");
    }

    /// <summary>
    /// The game's own sprite of that name, or null where the game has none. Found sprites are
    /// cached; one that Unity has destroyed is looked up again.
    /// </summary>
    internal static Sprite? Spr(string name)
    {
        if (_sprites.TryGetValue(name, out var s) && s != null) return s;
        foreach (var f in Resources.FindObjectsOfTypeAll<Sprite>())
            if (f.name == name) return _sprites[name] = f;
        return null;
    }

    /// <summary>
    /// A new UI node under parent at local position x, y, sized w by h, scale 1.
    /// </summary>
    internal static RectTransform Node(string name, Transform parent, float x, float y, float w, float h)
    {
        var rt = new GameObject(name).AddComponent<RectTransform>();
        rt.SetParent(parent, false);
        rt.localPosition = new Vector3(x, y, 0f);
        rt.sizeDelta = new Vector2(w, h);
        rt.localScale = Vector3.one;
        return rt;
    }
}
