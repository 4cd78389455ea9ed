/*
 * Harmony patches that call into FentatoEmoteLoader from TooManyEmotes: after the emote list is
 * rebuilt, around both audio lookups, when the emote menu is built or opened, and after a local
 * unlock or a session reset. Audio lookups use the pack's clips first and fall back to the mod's
 * own. The pack's tab is registered when the menu is built and tried again when it opens, and its
 * emote list is refreshed after each local unlock and each reset.
 */
using HarmonyLib;
using TooManyEmotes;
using TooManyEmotes.Audio;
using TooManyEmotes.UI;
using UnityEngine;

namespace TorreDex;

/// <summary>
/// Joins FentatoEmoteLoader to TooManyEmotes. Plugin.Awake applies every patch in this class.
/// </summary>
[HarmonyPatch]
internal static class TooManyEmotesPatches
{
    /// <summary>Each rebuild makes fresh emotes, so the pack's metadata is applied again.</summary>
    [HarmonyPostfix]
    [HarmonyPatch(typeof(EmotesManager), nameof(EmotesManager.BuildEmotesList))]
    private static void BuildEmotesListPostfix()
    {
        FentatoEmoteLoader.ApplyMetadataToEmotes();
    }

    /// <summary>
    /// Returning false skips the original lookup and hands back the pack's clip; returning true
    /// lets the mod search its own dictionaries as usual.
    /// </summary>
    [HarmonyPrefix]
    [HarmonyPatch(typeof(AudioManager), nameof(AudioManager.LoadAudioClip))]
    private static bool LoadAudioClipPrefix(string clipName, ref AudioClip? __result)
    {
        if (!FentatoEmoteLoader.TryGetAudioClip(clipName, out var clip))
        {
            return true;
        }

        __result = clip;
        return false;
    }

    [HarmonyPostfix]
    [HarmonyPatch(typeof(AudioManager), nameof(AudioManager.AudioExists))]
    private static void AudioExistsPostfix(string audioName, ref bool __result)
    {
        // The original result is ORed with the pack's answer, so a name counts as existing if
        // either the mod or the pack holds a clip by that name.
        __result = __result || FentatoEmoteLoader.HasAudioClip(audioName);
    }

    [HarmonyPostfix]
    [HarmonyPatch(typeof(EmoteMenu), nameof(EmoteMenu.InitializeUI))]
    private static void InitializeUIPostfix()
    {
        FentatoEmoteLoader.EnsureCustomLoadoutTabRegistered();
    }

    /// <summary>Adds the tab here when the pack list was still empty as the menu was built.</summary>
    [HarmonyPostfix]
    [HarmonyPatch(typeof(EmoteMenu), nameof(EmoteMenu.OpenEmoteMenu))]
    private static void OpenEmoteMenuPostfix()
    {
        FentatoEmoteLoader.EnsureCustomLoadoutTabRegistered();
    }

    /// <summary>
    /// The three parameter types select the UnlockEmoteLocal overload that takes an emote, a bool
    /// and a username.
    /// </summary>
    [HarmonyPostfix]
    [HarmonyPatch(typeof(SessionManager), nameof(SessionManager.UnlockEmoteLocal),
        typeof(UnlockableEmote), typeof(bool), typeof(string))]
    private static void UnlockEmoteLocalPostfix()
    {
        FentatoEmoteLoader.RefreshPackTabEmotes();
    }

    [HarmonyPostfix]
    [HarmonyPatch(typeof(SessionManager), nameof(SessionManager.ResetEmotesLocal))]
    private static void ResetEmotesLocalPostfix()
    {
        FentatoEmoteLoader.RefreshPackTabEmotes();
    }
}
