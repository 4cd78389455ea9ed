/*
 * BepInEx entry point that, on Awake, binds the settings, applies the TooManyEmotes Harmony
 * patches and then starts the emote loader from the plugin's own folder.
 */
using System.IO;
using BepInEx;
using HarmonyLib;

namespace TorreDex;

[BepInPlugin(PluginGuid, PluginName, PluginVersion)]
[BepInDependency("FlipMods.TooManyEmotes", BepInDependency.DependencyFlags.HardDependency)]
[BepInDependency("luvsya.aloneemotes", BepInDependency.DependencyFlags.SoftDependency)]
public sealed class Plugin : BaseUnityPlugin
{
    public const string PluginGuid = "TorreDex";
    public const string PluginName = "TorreDex";
    public const string PluginVersion = "1.0.2";

    private Harmony? _harmony;

    private void Awake()
    {
        // PluginConfig properties stay null until Bind runs, so it comes before patching and
        // loading.
        PluginConfig.Bind(Config);

        _harmony = new Harmony(PluginGuid);
        _harmony.PatchAll(typeof(TooManyEmotesPatches));

        // Falls back to the shared BepInEx plugins folder when the assembly location yields no
        // directory.
        FentatoEmoteLoader.Initialize(Path.GetDirectoryName(Info.Location) ?? Paths.PluginPath, Logger);
    }
}
