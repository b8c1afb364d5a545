/*
 * Re-skins every lobby permissions computer's canvas with park art and keeps the result in place.
 * Tick runs at most every two seconds. On each run it first re-applies the recorded text colors
 * and copies each label's text into its glyph, then restyles any canvas that lacks the backdrop
 * node. Restyle works in five passes: backdrop pictures, header bars, button frames with glyph
 * copies, checkbox art with row bars, and uppercase outlined text. Those passes fill the shared
 * _colors, _glyphs and _rimMats tables that Tick enforces later.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
namespace WaterparkPcSkin;

/// <summary>The lobby's host-management (permissions) computer, re-skinned with the park art.
/// Like <see cref="TicketScreen"/>, everything added here is a child of the screen's canvas,
/// so a canvas without our backdrop gets restyled again, and recolored or hidden texts plus the
/// glyph copies are re-applied on every tick.</summary>
internal static class LobbyScreen
{
    /// <summary>
    /// Color of symbol-style glyph copies; word-style glyphs use TicketScreen.Plain instead.
    /// </summary>
    private static readonly Color Glyph = new(0.56f, 0.95f, 1f);
    /// <summary>
    /// Outline color written into every rim material's _OutlineColor.
    /// </summary>
    private static readonly Color32 Rim = new(4, 14, 38, 255);
    /// <summary>
    /// Name of the backdrop node, which doubles as the marker that a canvas is already restyled.
    /// </summary>
    private const string BgName = "PCSkin Lobby BG";
    /// <summary>
    /// Left and right edges of the button column, in canvas units; their difference, 170, is the
    /// row bar width.
    /// </summary>
    private const float RowX0 = -84f, RowX1 = 86f; // button column
    private const float BoxX = 69.3f, BoxSize = 22f; // box column

    /// <summary>
    /// Each text paired with the color it must keep; Tick writes the color back whenever it
    /// differs, so hidden texts stay at zero alpha.
    /// </summary>
    private static readonly List<(TMP_Text t, Color c)> _colors = [];
    /// <summary>
    /// Vanilla label paired with its glyph copy; Tick copies src.text into dst.text when they
    /// differ.
    /// </summary>
    private static readonly List<(TMP_Text src, TMP_Text dst)> _glyphs = [];
    /// <summary>
    /// Rim materials keyed by the native pointer of their source material, so texts sharing one
    /// font material share one outlined copy.
    /// </summary>
    private static readonly Dictionary<nint, Material> _rimMats = [];
    /// <summary>
    /// Unscaled time before which Tick does nothing.
    /// </summary>
    private static float _next;

    public static void Tick()
    {
        // Unscaled time keeps the throttle running when the game's time scale is zero; at time
        // 10.3, _next becomes 12.3.
        if (Time.unscaledTime < _next) return;
        _next = Time.unscaledTime + 2f;

        // enforcement: recolored state + live glyph text, every tick
        _colors.RemoveAll(e => e.t == null);
        // Pairs whose text objects were destroyed are dropped before use; Unity's null comparison
        // is true for destroyed objects.
        _glyphs.RemoveAll(e => e.src == null || e.dst == null);
        foreach (var (t, c) in _colors) if (t.color != c) t.color = c;
        foreach (var (src, dst) in _glyphs) if (dst.text != src.text) dst.text = src.text;

        foreach (var canvas in Util.Unstyled<PermissionsComputerInteractable>(BgName))
            Restyle(canvas);
    }

    /// <summary>
    /// Only called for a canvas without the backdrop. An exception here escapes Tick, but failures
    /// inside the per-button, per-box and per-text loops are logged and skipped.
    /// </summary>
    private static void Restyle(Transform canvas)
    {
        var cv = canvas.GetComponent<Canvas>();
        // Falls back to 100 reference pixels per unit when no Canvas component is present; slice
        // multipliers below use this value.
        var refPpu = cv != null ? cv.referencePixelsPerUnit : 100f;

        // vanilla font (reported in the summary line)
        var vanilla = canvas.GetComponentInChildren<TMP_Text>(true);

        // 1. backdrop: background picture, leaves in both top corners, a wave band and a
        //    water slide along the bottom
        const float bgW = 193f, bgH = 152f;
        // Edges of the backdrop rectangle, centered on the bg node: x from -96.5 to 96.5, y from
        // -76 to 76.
        const float wx0 = -bgW / 2f, wx1 = bgW / 2f, topY = bgH / 2f, botY = -bgH / 2f;
        var bg = TicketScreen.Node(BgName, canvas, 0, 0, bgW, bgH);
        // Overrides the zero position passed to Node so the backdrop sits over the screen area of
        // the canvas.
        bg.localPosition = new Vector3(51.5f, 129f, 0f);
        // As first sibling it is drawn before, and so under, every vanilla element on the canvas.
        bg.SetAsFirstSibling();
        var backdrop = Pic(bg, "Background", "background_clean", 0, 0, bgW, bgH, sliced: false, refPpu);
        backdrop.preserveAspect = false; // non-uniform scale: fills the whole canvas
        const float leaf = 38f;
        // Width is the leaf height times a fixed width-to-height ratio; the x places the picture
        // flush with the left edge, nudged 3 units outward, and 1 unit above the top.
        Pic(bg, "Leaves L", "leaves_left", wx0 + leaf * 363f / 343f / 2f - 3f, topY - leaf / 2f + 1f,
            leaf * 363f / 343f, leaf, false, refPpu);
        Pic(bg, "Leaves R", "leaves_right", wx1 - leaf * 372f / 355f / 2f + 3f, topY - leaf / 2f + 1f,
            leaf * 372f / 355f, leaf, false, refPpu);
        // wave band along the bottom edge
        var wh = bgW * 200f / 992f * 0.5f;
        // Band height is the canvas width times 200/992, halved: 193 * 200 / 992 * 0.5 is about
        // 19.5 units, resting on the bottom edge.
        var waves = Pic(bg, "Waves", "wave_wide", 0, botY + wh / 2f, bgW, wh, false, refPpu);
        waves.preserveAspect = false; // stretch to the full canvas width
        // one water slide in the bottom right corner
        float slH = 36f, slW = slH * 516f / 390f;
        // Slide width is 36 * 516 / 390, about 47.6; the slide is placed flush with the right edge,
        // 1 unit above the bottom.
        Pic(bg, "Slide", "water_slide", wx1 - slW / 2f, botY + slH / 2f + 1f, slW, slH, false, refPpu);

        // 2. frame bars behind the two page headers (first sibling: drawn under the page)
        var rootPage = Util.Child(canvas, "RootPage");
        var page = Util.Child(canvas, "PerPlayerPages");
        if (rootPage != null) Bar(rootPage, "PCSkin Header", -13f, 66f, 142f, 24f, refPpu).SetAsFirstSibling();
        if (page != null) Bar(page, "PCSkin Header", 16f, 66f, 136f, 24f, refPpu).SetAsFirstSibling();

        var nb = 0;
        var nbx = 0;
        var nt = 0;

        // 3. buttons: every "SquareFrame" image gets the park frame art (wide ones sliced,
        //    square ones as a checkbox) and, if its parent is a label, a centered glyph copy
        foreach (var img in canvas.GetComponentsInChildren<Image>(true))
            try
            {
                // Only images using the vanilla SquareFrame sprite are treated as buttons.
                if (img.sprite == null || img.sprite.name != "SquareFrame") continue;
                // A button whose parent is a text gets a glyph copy of that text.
                var glyph = img.transform.parent != null
                    ? img.transform.parent.GetComponent<TMP_Text>() : null;

                var rt = img.rectTransform;
                // Wider than 1.3 times its height counts as a wide button: 60x20 is wide (60 >
                // 26), 20x20 is a square checkbox.
                var wide = rt.rect.width > rt.rect.height * 1.3f;
                var art = TicketScreen.Spr(wide ? "age_normal" : "checkbox_empty");
                // Checked before any change, so a missing sprite leaves the button and its label
                // untouched.
                if (art == null) continue; // no art: leave vanilla untouched
                img.sprite = art;
                img.color = Color.white;
                if (wide)
                {
                    img.type = Image.Type.Sliced;
                    // Matches the art's full height to the button's height. With art 64 high, a
                    // 20-high button, refPpu 100 and 100 sprite pixels per unit, the multiplier is
                    // 3.2.
                    img.pixelsPerUnitMultiplier = art.rect.height / rt.rect.height * refPpu / art.pixelsPerUnit;
                }
                else
                    img.type = Image.Type.Simple;

                // live glyph: its own text over the frame; the vanilla label stays hidden and
                // is mirrored into it every tick
                if (glyph != null)
                {
                    // The glyph copy is a child of the frame, so it renders above the frame image.
                    var node = TicketScreen.Node("PCSkin Glyph", img.transform, 0, 0, 0, 0);
                    // stretch to the frame
                    node.anchorMin = Vector2.zero; node.anchorMax = Vector2.one;
                    node.sizeDelta = Vector2.zero;
                    node.localPosition = Vector3.zero;
                    var dst = node.gameObject.AddComponent<TextMeshProUGUI>();
                    dst.font = glyph.font;
                    // The outlined copy of the label's material, shared through the RimMaterial
                    // cache.
                    dst.fontSharedMaterial = RimMaterial(glyph.fontSharedMaterial); // dark outline
                    dst.text = glyph.text;
                    // A trimmed text longer than one character that starts with a letter counts as
                    // a word: "Kick" gets 0.8 of the label size and plain color, while "X" gets
                    // 0.75 and the Glyph color.
                    var word = glyph.text != null && glyph.text.Trim().Length > 1
                        && char.IsLetter(glyph.text.Trim()[0]); // a word rather than a symbol
                    dst.enableAutoSizing = true;
                    dst.fontSizeMax = glyph.fontSize * (word ? 0.8f : 0.75f);
                    dst.fontSizeMin = 4f;
                    dst.alignment = TextAlignmentOptions.Center;
                    dst.enableWordWrapping = false;
                    dst.raycastTarget = false; // clicks pass to the button
                    dst.color = word ? TicketScreen.Plain : Glyph;
                    dst.fontStyle = FontStyles.Bold;
                    // Hiding the vanilla label also records its transparent color, so Tick keeps
                    // it hidden.
                    Hide(glyph);
                    _glyphs.Add((glyph, dst));
                }

                nb++;
            }
            catch (Exception ex)
            {
                Plugin.L.LogWarning($"Permissions screen: button '{img.name}': {ex.Message}");
            }

        // 4. checkboxes: park checkbox art under each box, the checkmark swapped for the
        //    checked art, and a row bar behind the whole row
        foreach (var t in canvas.GetComponentsInChildren<TMP_Text>(true))
            try
            {
                // Matches by object name; these texts are hidden and left out of the typography
                // pass by the same test.
                if (!t.name.Contains("Checkbox")) continue;
                Hide(t);
                // Box art placed first among the checkbox's children, so the checkmark draws over
                // it.
                Pic(t.transform, "PCSkin Box", "checkbox_empty", 0, 0, BoxSize, BoxSize, false, refPpu).transform.SetAsFirstSibling();
                var check = Util.Child(t.transform, "Checkmark_01");
                var ci = check != null ? check.GetComponent<Image>() : null;
                var cart = TicketScreen.Spr("checkbox_checked");
                if (ci != null && cart != null)
                {
                    ci.sprite = cart;
                    ci.color = Color.white;
                    ci.preserveAspect = true;
                    ci.rectTransform.sizeDelta = new Vector2(BoxSize, BoxSize);
                }
                // choose the row node: if the box's parent is a label, the row is that label's
                // parent; otherwise look for an "AllowPVPLabel" sibling
                var labelBlock = t.transform.parent != null
                    && t.transform.parent.GetComponent<TMP_Text>() != null
                    ? t.transform.parent : Util.Child(t.transform.parent, "AllowPVPLabel");
                // The row bar goes into the label's parent when a label block was found, otherwise
                // into the checkbox's own parent.
                var host = labelBlock != null ? labelBlock.parent : t.transform.parent;
                if (host != null)
                {
                    // the bar sits at the box's actual height in the row
                    var ry = host.InverseTransformPoint(t.transform.position).y;
                    // Converting the box's world position into host space puts the bar at the
                    // box's height, whatever nesting lies between them.
                    var bar = Bar(host, "PCSkin Row", 1f, ry,
                        RowX1 - RowX0, BoxSize, refPpu);
                    if (labelBlock != null)
                    {
                        // the row label fitted between the row start and the box column
                        var lbl = labelBlock.GetComponent<TMP_Text>();
                        // The label spans from x = -78 to x = 55.3, ending 14 units left of the
                        // box column.
                        if (lbl != null) Fit(lbl, RowX0 + 6f, BoxX - 14f, TextAlignmentOptions.Left, 11f, 5f);
                    }
                    // behind the label block in the row
                    bar.SetSiblingIndex(labelBlock != null ? labelBlock.GetSiblingIndex() : 0);
                }
                nbx++;
            }
            catch (Exception x)
            {
                Plugin.L.LogWarning($"Permissions screen: box '{t.name}': {x.Message}");
            }

        // 5. typography: every visible text (not our glyphs, not the boxes) plain colored,
        //    uppercase, with the dark outline
        foreach (var t in canvas.GetComponentsInChildren<TMP_Text>(true))
        {
            // Glyph copies are skipped by their node name; this also stops their rim material
            // being wrapped a second time.
            if (t.name == "PCSkin Glyph" || t.name.Contains("Checkbox")) continue;
            // Texts that are already transparent, including labels hidden in the button pass, keep
            // their alpha and are not recorded again.
            if (t.color.a < 0.01f) continue; // only visible text
            try
            {
                t.color = TicketScreen.Plain;
                _colors.Add((t, TicketScreen.Plain));
                // Or-ing in UpperCase keeps any styles the text already had.
                t.fontStyle |= FontStyles.UpperCase;
                t.fontSharedMaterial = RimMaterial(t.fontSharedMaterial); // dark rim on every word
                nt++;
            }
            catch (Exception x)
            {
                Plugin.L.LogWarning($"Permissions screen: text '{t.name}': {x.Message}");
            }
        }
        // the two page headers, fitted into their frame bars
        var h0 = rootPage != null ? Util.Child(rootPage, "Permissions") : null;
        if (h0 != null)
        {
            var t0 = h0.GetComponent<TMP_Text>();
            if (t0 != null)
                Fit(t0, RowX0 + 6f, 52f, TextAlignmentOptions.Left, 13f, 6f);
        }
        var h1 = page != null ? Util.Child(page, "PlayerName") : null;
        if (h1 != null)
        {
            var t1 = h1.GetComponent<TMP_Text>();
            if (t1 != null)
                Fit(t1, -46f, RowX1 - 6f, TextAlignmentOptions.Center, 13f, 6f);
        }

        Plugin.L.LogInfo($"Permissions screen restyled: {nb} buttons, {nbx} boxes, " +
                         $"{nt} texts (font {(vanilla != null && vanilla.font != null ? vanilla.font.name : "?")})");
    }

    // fits a text between the canvas x positions x0..x1 through its margins, one line,
    // auto-sized between min and max
    private static void Fit(TMP_Text t, float x0, float x1, TextAlignmentOptions align, float max, float min)
    {
        try
        {
            var r = t.rectTransform;
            var c = r.localPosition.x;
            var half = r.rect.width * Mathf.Abs(r.localScale.x) / 2f;
            var s = Mathf.Abs(r.localScale.x);
            var m = t.margin;
            // The margins move the text's edges to x0 and x1 and are divided by the scale to get
            // local units. For a 100-wide, unscaled text centered at 0 with x0 = -78 and x1 =
            // 55.3, the left margin is -28 and the right is -5.3; negative values widen the area
            // past the rect.
            t.margin = new Vector4((x0 - (c - half)) / s, m.y, (c + half - x1) / s, m.w);
            t.alignment = align;
            t.enableWordWrapping = false;
            t.enableAutoSizing = true;
            t.fontSizeMax = max;
            t.fontSizeMin = min;
        }
        catch (Exception x)
        {
            Plugin.L.LogWarning($"Permissions screen: fit '{t.name}': {x.Message}");
        }
    }

    /// <summary>
    /// Keeps the RGB and zeroes only the alpha.
    /// </summary>
    private static void Hide(TMP_Text t)
    {
        var c = t.color;
        c.a = 0f;
        t.color = c;
        _colors.Add((t, c));
    }

    // copy of the source material with a dark navy outline, cached per source material
    private static Material RimMaterial(Material src)
    {
        // A missing material is passed through unchanged, and nothing is cached for it.
        if (src == null) return src;
        // A cached material that Unity has destroyed compares null and is rebuilt.
        if (_rimMats.TryGetValue(src.Pointer, out var m) && m != null) return m;
        // HideAndDontSave keeps the copy out of the hierarchy and out of scene unloads.
        m = new Material(src) { name = src.name + " (PCSkin rim)", hideFlags = HideFlags.HideAndDontSave };
        m.EnableKeyword("OUTLINE_ON");
        // The width and color properties are set only when the shader has them; the keyword is
        // enabled regardless.
        if (m.HasProperty("_OutlineWidth")) m.SetFloat("_OutlineWidth", 0.20f);
        if (m.HasProperty("_OutlineColor")) m.SetColor("_OutlineColor", Rim);
        _rimMats[src.Pointer] = m;
        return m;
    }

    /// <summary>
    /// A sliced park bar used for header frames and row backgrounds.
    /// </summary>
    private static RectTransform Bar(Transform parent, string name,
        float x, float y, float w, float h, float refPpu)
        => Pic(parent, name, "order_waiting", x, y, w, h, true, refPpu).rectTransform;

    private static Image Pic(Transform parent, string name, string sprite,
        float x, float y, float w, float h, bool sliced, float refPpu)
    {
        var s = TicketScreen.Spr(sprite);
        var img = TicketScreen.Node(name, parent, x, y, w, h).gameObject.AddComponent<Image>();
        img.raycastTarget = false;
        img.sprite = s;
        // Without the sprite the node still exists but its image is disabled, so callers always
        // get an Image back.
        if (s == null) { img.enabled = false; return img; }
        if (sliced)
        {
            img.type = Image.Type.Sliced;
            // Same height-matching multiplier as for wide buttons, using the requested height h.
            img.pixelsPerUnitMultiplier = s.rect.height / h * refPpu / s.pixelsPerUnit;
        }
        else
        {
            // Unsliced pictures keep their aspect ratio unless the caller turns preserveAspect off
            // afterwards.
            img.preserveAspect = true;
        }
        return img;
    }
}
