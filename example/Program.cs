/*
 * Does the host's part and no more: loads the game's lobby (stand-in), does the loader's part (finds
 * the [BepInPlugin] class in the plug-in's assembly, creates it, calls Load), runs Unity's frames for
 * a few seconds, then prints each computer's canvas tree.
 */
using System.Reflection;
using BepInEx;
using BepInEx.Unity.IL2CPP;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

Lobby.Load();
var plugin = typeof(WaterparkPcSkin.Plugin).Assembly.GetTypes().Single(t => t.GetCustomAttribute<BepInPlugin>() != null);
((BasePlugin)Activator.CreateInstance(plugin)!).Load();
for (var frame = 0; frame < 180; frame++) Engine.Step(1f / 60f);

foreach (var pc in new[] { Lobby.Permissions, Lobby.Ticket })
{
    Console.WriteLine($"\n{pc.name}");
    Print(pc.transform.GetChild(0).GetChild(0), "  ");
}

// One line a node: its name, then its picture and its text with their colors.
static void Print(Transform t, string indent)
{
    var line = indent + t.name;
    var img = t.GetComponent<Image>();
    if (img != null)
        line += $"  [image {(img.sprite != null ? img.sprite.name : "none")} {img.type} {img.color}{(img.enabled ? "" : " disabled")}]";
    var text = t.GetComponent<TMP_Text>();
    if (text != null) line += $"  [text \"{text.text}\" {text.color} {text.fontStyle}]";
    Console.WriteLine(line);
    for (var i = 0; i < t.childCount; i++) Print(t.GetChild(i), indent + "  ");
}
