using TMPro;
using UnityEngine;
using UnityEngine.UI;
using WaterparkPcSkin;
using Xunit;
using Object = UnityEngine.Object;

// The screens keep static state, so every test runs in this one collection, one after another.
[CollectionDefinition("screens", DisableParallelization = true)]
public sealed class Screens;

/// <summary>Each test loads the lobby, loads the plug-in as the loader does and runs frames.</summary>
[Collection("screens")]
public sealed class ScreenTests
{
    private readonly StringWriter _log = new();

    /// <summary>
    /// The console is redirected before anything loads, so the plug-in's load line lands in this
    /// test's log. Lobby.Load destroys the game objects the previous test left, which takes their
    /// components and children along.
    /// </summary>
    public ScreenTests()
    {
        Console.SetOut(_log);
        Lobby.Load();
        new Plugin().Load();
    }

    /// <summary>A step of two seconds always passes both screens' throttles.</summary>
    private static void Tick() => Engine.Step(2f);

    /// <summary>
    /// The computer's first child is Screen and its first child the Canvas. Restyling adds nodes
    /// under the canvas, not the screen, so this path still holds afterwards.
    /// </summary>
    private static Transform Canvas(GameObject pc) => pc.transform.GetChild(0).GetChild(0);

    /// <summary>
    /// Finds the first match, depth first, root included. Names such as Frame occur under several
    /// labels, so callers narrow the root first.
    /// </summary>
    private static Transform Find(Transform root, string name)
        => root.GetComponentsInChildren<Transform>(true).First(t => t.name == name);

    private static T Get<T>(Transform root, string name) => Find(root, name).GetComponent<T>();

    /// <summary>
    /// Counts lines that contain the text, so a prefix counts every restyle whatever its figures.
    /// </summary>
    private int Count(string line) => _log.ToString().Split('\n').Count(l => l.Contains(line));

    [Fact]
    public void Load_registers_the_behaviour_and_it_drives_both_screens()
    {
        // The source name comes from the plug-in's attribute, and the level is padded to seven
        // characters, so "Info" prints as "Info   ".
        Assert.Equal(1, Count("[Info   :Waterpark PC Skin] Waterpark PC Skin 1.0.1 loaded"));
        Tick();
        // Title, Price and Sold are all opaque, so all three count.
        Assert.Equal(1, Count("Ticket screen restyled: 3 texts"));
        // Lobby.PermissionsCanvas gives two labels a Frame (KickLabel and CloseLabel) and builds
        // one checkbox.
        Assert.Equal(1, Count("Permissions screen restyled: 2 buttons, 1 boxes, 3 texts (font Lobby SDF)"));
    }

    [Fact]
    public void Restyle_dresses_the_permissions_canvas()
    {
        Tick();
        var canvas = Canvas(Lobby.Permissions);
        var bg = canvas.GetChild(0);
        Assert.Equal("PCSkin Lobby BG", bg.name);
        Assert.Equal(["background_clean", "leaves_left", "leaves_right", "wave_wide", "water_slide"],
            bg.GetComponentsInChildren<Image>(true).Select(i => i.sprite.name));

        var header = Find(canvas, "RootPage").GetChild(0);
        Assert.Equal(("PCSkin Header", "order_waiting"), (header.name, header.GetComponent<Image>().sprite.name));

        var wide = Get<Image>(Find(canvas, "KickLabel"), "Frame");
        Assert.Equal(("age_normal", Image.Type.Sliced), (wide.sprite.name, wide.type));
        Assert.Equal(3.2f, wide.pixelsPerUnitMultiplier, 3); // art 64 high on a 20-high button
        var glyph = Get<TMP_Text>(wide.transform, "PCSkin Glyph");
        Assert.Equal(("Kick", Color.white), (glyph.text, glyph.color));
        Assert.Equal(11.2f, glyph.fontSizeMax, 3); // a word: 0.8 of the label's 14
        Assert.EndsWith("(PCSkin rim)", glyph.fontSharedMaterial.name);
        Assert.Equal(0f, Get<TMP_Text>(canvas, "KickLabel").color.a);
        var square = Get<Image>(Find(canvas, "CloseLabel"), "Frame");
        Assert.Equal(("checkbox_empty", Image.Type.Simple), (square.sprite.name, square.type));
        Assert.Equal(new Color(0.56f, 0.95f, 1f), Get<TMP_Text>(square.transform, "PCSkin Glyph").color);

        var box = Find(canvas, "PVPCheckbox");
        Assert.Equal("PCSkin Box", box.GetChild(0).name);
        Assert.Equal("checkbox_checked", Get<Image>(box, "Checkmark_01").sprite.name);
        var page = Find(canvas, "PerPlayerPages");
        var row = Find(page, "PCSkin Row");
        // Lobby puts AllowPVPLabel at y 20, so the row sits at the same height, one sibling before
        // it.
        Assert.Equal(Find(page, "AllowPVPLabel").GetSiblingIndex() - 1, row.GetSiblingIndex());
        Assert.Equal(20f, row.localPosition.y);

        var title = Get<TMP_Text>(canvas, "Permissions");
        Assert.Equal(Color.white, title.color);
        Assert.True(title.fontStyle.HasFlag(FontStyles.UpperCase));
        Assert.Same(glyph.fontSharedMaterial, title.fontSharedMaterial);
    }

    [Fact]
    public void Tick_keeps_the_lobby_restyle_in_place_every_two_seconds()
    {
        Tick();
        var canvas = Canvas(Lobby.Permissions);
        var title = Get<TMP_Text>(canvas, "Permissions");
        var label = Get<TMP_Text>(canvas, "KickLabel");
        var glyph = Get<TMP_Text>(canvas, "PCSkin Glyph");
        title.color = Color.white with { g = 0f };
        label.text = "Ban";
        label.color = Color.white;

        // The first Tick ran both screens and pushed their next run 2 seconds ahead. After 1.9
        // seconds nothing is re-applied yet; after 2.1 the label's new text is copied to the
        // glyph, the title turns white again and the label goes back to alpha 0.
        Engine.Step(1.9f);
        Assert.Equal(("Kick", 0f), (glyph.text, title.color.g));
        Engine.Step(0.2f);
        Assert.Equal(("Ban", Color.white, 0f), (glyph.text, title.color, label.color.a));
        // The backdrop marker stops a second restyle, so there is still one backdrop and one log
        // line.
        Assert.Equal(1, canvas.GetComponentsInChildren<Transform>(true).Count(t => t.name == "PCSkin Lobby BG"));
        Assert.Equal(1, Count("Permissions screen restyled"));
    }

    [Fact]
    public void A_recreated_canvas_is_restyled_again()
    {
        Tick();
        // The rebuilt vanilla canvases lack the backdrop, so the next Tick restyles them. The
        // counts are 2 because the first Tick logged once already.
        foreach (var pc in new[] { Lobby.Permissions, Lobby.Ticket })
            Object.Destroy(Canvas(pc).gameObject);
        Lobby.PermissionsCanvas(Lobby.Permissions.transform.GetChild(0));
        var ticket = Lobby.TicketCanvas(Lobby.Ticket.transform.GetChild(0));
        Tick();
        Assert.Equal(2, Count("Permissions screen restyled: 2 buttons"));
        Assert.Equal("PCSkin Lobby BG", Canvas(Lobby.Permissions).GetChild(0).name);
        Assert.Equal(2, Count("Ticket screen restyled: 3 texts"));
        Assert.Equal("PCSkin Ticket BG", ticket.GetChild(0).name);
        // Texts destroyed with the old canvases must be dropped from the color lists, as
        // TicketScreen does with RemoveAll, since the stub's color getter throws on a destroyed
        // object.
        Assert.DoesNotContain("[Error", _log.ToString());
    }

    [Fact]
    public void Missing_park_art_leaves_buttons_vanilla_and_pictures_disabled()
    {
        // The sprites are removed before the first restyle, so Spr finds nothing under those
        // names.
        foreach (var s in Resources.FindObjectsOfTypeAll<Sprite>())
            if (s.name is "age_normal" or "leaves_left" or "background_clean") Object.Destroy(s);
        Tick();
        var canvas = Canvas(Lobby.Permissions);
        var label = Find(canvas, "KickLabel");
        var frame = Get<Image>(label, "Frame");
        Assert.Equal(("SquareFrame", 0), (frame.sprite.name, frame.transform.childCount));
        Assert.Equal(1f, label.GetComponent<TMP_Text>().color.a);
        Assert.False(Get<Image>(canvas, "Leaves L").enabled);
        Assert.True(Get<Image>(canvas, "Leaves R").enabled);
        Assert.False(Canvas(Lobby.Ticket).GetChild(0).GetComponent<Image>().enabled);
        // CloseLabel's art, checkbox_empty, is still there, so it alone is restyled.
        Assert.Equal(1, Count("Permissions screen restyled: 1 buttons"));
    }

    [Fact]
    public void Ticket_screen_is_restyled_once_and_its_colors_kept()
    {
        Tick();
        var canvas = Canvas(Lobby.Ticket);
        var bg = canvas.GetChild(0).GetComponent<RectTransform>();
        Assert.Equal(("PCSkin Ticket BG", "background_clean"), (bg.name, bg.GetComponent<Image>().sprite.name));
        // The backdrop has sizeDelta 0 by 0 and anchors 0 to 1, so it takes the whole 200 by 160
        // of the canvas.
        Assert.Equal((200f, 160f), (bg.rect.width, bg.rect.height));
        var texts = canvas.GetComponentsInChildren<TMP_Text>(true);
        Assert.All(texts, t => Assert.Equal(Color.white, t.color));

        // Depth first, texts[0] is Title. The next Tick writes white back from the stored pairs
        // without restyling again.
        texts[0].color = Color.white with { b = 0f };
        Tick();
        Assert.Equal(Color.white, texts[0].color);
        Assert.Equal(1, Count("Ticket screen restyled"));
    }
}
