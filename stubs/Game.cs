/*
 * Plain stand-in for the game: its two computers and the lobby that holds one of each with the
 * vanilla screens, plus the park's art loaded as blank placeholder sprites of the art's sizes.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

public sealed class PermissionsComputerInteractable : MonoBehaviour { }

public sealed class TicketComputerInteractable : MonoBehaviour { }

public static class Lobby
{
    /// <summary>Park art and the vanilla art the screens use, with their sizes in pixels.</summary>
    private static readonly (string name, int w, int h)[] Art =
    [
        ("background_clean", 1024, 768), ("leaves_left", 363, 343), ("leaves_right", 372, 355),
        ("wave_wide", 992, 200), ("water_slide", 516, 390), ("age_normal", 192, 64),
        ("checkbox_empty", 64, 64), ("checkbox_checked", 64, 64), ("order_waiting", 256, 64),
        ("SquareFrame", 32, 32), ("Checkmark", 32, 32),
    ];

    private static TMP_FontAsset _font;
    private static Material _fontMat;

    public static GameObject Permissions { get; private set; }
    public static GameObject Ticket { get; private set; }

    /// <summary>Loads the lobby as a scene load does: what the last scene left, but for objects
    /// that are not saved with it, is destroyed first.</summary>
    public static void Load()
    {
        foreach (var o in Resources.FindObjectsOfTypeAll<Object>())
            if (o is not Component && (o.hideFlags & HideFlags.DontSave) == 0) Object.Destroy(o);
        foreach (var (name, w, h) in Art) _ = new Sprite { name = name, rect = new Rect(0, 0, w, h) };
        _font = new TMP_FontAsset { name = "Lobby SDF" };
        _fontMat = new Material("_OutlineWidth", "_OutlineColor") { name = "Lobby SDF Material" };

        Permissions = Computer<PermissionsComputerInteractable>("PermissionsComputer");
        PermissionsCanvas(Permissions.transform.GetChild(0));
        Ticket = Computer<TicketComputerInteractable>("TicketComputer");
        TicketCanvas(Ticket.transform.GetChild(0));
    }

    /// <summary>The permissions computer's vanilla canvas, as the game builds it under the screen.</summary>
    public static Transform PermissionsCanvas(Transform screen)
    {
        var canvas = Node("Canvas", screen, 0, 0, 200, 160);
        canvas.gameObject.AddComponent<Canvas>();
        var root = Node("RootPage", canvas, 0, 0, 200, 160);
        Text("Permissions", root, -20, 66, 100, 20, "Permissions");
        Frame(Text("KickLabel", root, 40, 30, 60, 20, "Kick"), 60, 20);
        var page = Node("PerPlayerPages", canvas, 0, 0, 200, 160);
        Text("PlayerName", page, 16, 66, 120, 20, "Player 1");
        Frame(Text("CloseLabel", page, 80, 66, 20, 20, "X"), 20, 20);
        var pvp = Text("AllowPVPLabel", page, -10, 20, 120, 20, "Allow PVP");
        var box = Text("PVPCheckbox", pvp, 79.3f, 0, 22, 22, "");
        Picture("Checkmark_01", box, "Checkmark", 16, 16);
        return canvas;
    }

    /// <summary>The ticket computer's vanilla canvas: a title and the day's ticket figures.</summary>
    public static Transform TicketCanvas(Transform screen)
    {
        var canvas = Node("Canvas", screen, 0, 0, 200, 160);
        canvas.gameObject.AddComponent<Canvas>();
        Text("Title", canvas, 0, 60, 160, 20, "Tickets");
        Text("Price", canvas, 0, 20, 160, 20, "Price: 12");
        Text("Sold", canvas, 0, -10, 160, 20, "Sold today: 0");
        return canvas;
    }

    private static GameObject Computer<T>(string name) where T : Component
    {
        var go = new GameObject(name);
        go.AddComponent<T>();
        new GameObject("Screen").transform.SetParent(go.transform, false);
        return go;
    }

    private static RectTransform Node(string name, Transform parent, float x, float y, float w, float h)
    {
        var rt = new GameObject(name).AddComponent<RectTransform>();
        rt.SetParent(parent, false);
        rt.localPosition = new Vector3(x, y, 0);
        rt.sizeDelta = new Vector2(w, h);
        return rt;
    }

    private static Transform Text(string name, Transform parent, float x, float y, float w, float h, string text)
    {
        var t = Node(name, parent, x, y, w, h).gameObject.AddComponent<TextMeshProUGUI>();
        t.text = text;
        t.font = _font;
        t.fontSharedMaterial = _fontMat;
        t.fontSize = 14f;
        t.color = new Color(0.15f, 0.15f, 0.2f);
        return t.transform;
    }

    private static void Frame(Transform label, float w, float h) => Picture("Frame", label, "SquareFrame", w, h);

    private static void Picture(string name, Transform parent, string sprite, float w, float h)
        => Node(name, parent, 0, 0, w, h).gameObject.AddComponent<Image>().sprite =
            Resources.FindObjectsOfTypeAll<Sprite>().First(s => s.name == sprite);
}
