/*
 * Registers five boolean settings in four sections of the plugin's BepInEx config file and keeps
 * each entry in a static property. Bind must be called once before any property is read, because
 * each property starts as null. Every setting defaults to true.
 */
using BepInEx.Configuration;

namespace TorreDex;

internal static class PluginConfig
{
    /// <summary>
    /// Each entry is assigned only by Bind; read the current setting through its Value.
    /// </summary>
    internal static ConfigEntry<bool> UnlockAllByDefault { get; private set; } = null!;
    internal static ConfigEntry<bool> PlayAudioWithoutBoombox { get; private set; } = null!;
    internal static ConfigEntry<bool> IncludeDuplicateTitles { get; private set; } = null!;
    internal static ConfigEntry<bool> EnableTraversalEmotes { get; private set; } = null!;
    internal static ConfigEntry<bool> AddCustomCategoryTab { get; private set; } = null!;

    internal static void Bind(ConfigFile config)
    {
        // Section and key together name the entry in the config file, so renaming either makes
        // BepInEx treat it as a new setting that starts at its default.
        UnlockAllByDefault = config.Bind(
            "General",
            "UnlockAllByDefault",
            true,
            "When true, all TorreDex dances are placed in TooManyEmotes' Complementary category and unlocked immediately by default.");

        PlayAudioWithoutBoombox = config.Bind(
            "Audio",
            "PlayAudioWithoutBoombox",
            true,
            "When true, TorreDex dances play their audio directly without requiring a Boombox.");

        // The ' (Fentato)' label described here is the suffix on catalog rows whose
        // IsDuplicateTitle is true.
        IncludeDuplicateTitles = config.Bind(
            "Emotes",
            "IncludeDuplicateTitles",
            true,
            "When true, includes dances whose names already exist in TooManyEmotes or other packs, labeled with ' (Fentato)'.");

        EnableTraversalEmotes = config.Bind(
            "Emotes",
            "EnableTraversalEmotes",
            true,
            "When true, allows moving while performing traversal emotes such as Dr Livsey, Naruto Run, Starman, and Stairs.");

        AddCustomCategoryTab = config.Bind(
            "UI",
            "AddCustomCategoryTab",
            true,
            "When true, adds a dedicated 'Fentato' category tab to TooManyEmotes' emote wheel.");
    }
}
