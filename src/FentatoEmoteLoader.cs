/*
 * Loads two AssetBundles from the plugin's assetbundles folder, turns each catalog entry into
 * key-named animation and audio clips, and adds them to TooManyEmotes' static clip collections
 * before asking EmotesManager to rebuild its emote list. Audio clips are kept in AudioByKey and
 * copied through reflection into AudioManager's non-public sets and dictionaries. RegisteredEmotes
 * remembers each emote's key, so ApplyMetadataToEmotes can later write the display name, unlock
 * state, movement and boombox flags onto the rebuilt UnlockableEmote objects. RefreshPackTabEmotes
 * fills a shared list that EnsureCustomLoadoutTabRegistered hands to the emote menu as an extra
 * loadout tab, and more than seven tabs shrinks the tab column. Initialize must run first, and
 * most other entry points do nothing while no emote is registered.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx.Logging;
using HarmonyLib;
using TMPro;
using TooManyEmotes;
using TooManyEmotes.Audio;
using TooManyEmotes.UI;
using UnityEngine;
using UnityEngine.UI;

namespace TorreDex;

internal static class FentatoEmoteLoader
{
    /// <summary>
    /// Rich-text tab label that also serves as the tab's identity: EnsureCustomLoadoutTabRegistered
    /// compares loadoutName ordinally against it, so the markup and text must match exactly for the
    /// duplicate check to work.
    /// </summary>
    private const string TabDisplayName = "<color=#66CCFF>Fentato</color>";

    /// <summary>
    /// Maps clip name to clip, with names such as fentato_abc or fentato_abc_start and
    /// fentato_abc_loop. The ordinal comparer makes lookups case-sensitive, unlike the
    /// case-insensitive bundle asset lookups.
    /// </summary>
    private static readonly Dictionary<string, AudioClip> AudioByKey = new(StringComparer.Ordinal);
    /// <summary>
    /// Holds one entry for each emote whose primary animation and primary audio both loaded, in the
    /// display-name order used by Initialize. It is the source for both the metadata pass and the
    /// tab list.
    /// </summary>
    private static readonly List<RegisteredEmoteMeta> RegisteredEmotes = new();
    /// <summary>
    /// This same instance is added to EmoteMenu.emoteLoadouts, so RefreshPackTabEmotes clearing and
    /// refilling it changes the tab's contents in place.
    /// </summary>
    private static readonly List<UnlockableEmote> PackTabEmotes = new();

    /// <summary>
    /// Reflection handles resolved once in Initialize. Any of them may be null if the field is not
    /// found, and every reader uses null-conditional access, so the matching step is then skipped.
    /// </summary>
    private static FieldInfo? _loadedAudioClipsField;
    private static FieldInfo? _loadedAudioClipsDmcaFreeField;
    private static FieldInfo? _audioClipsDictDmcaField;
    private static FieldInfo? _audioClipsDictDmcaFreeField;
    private static FieldInfo? _complementaryEmotesDefaultField;
    /// <summary>
    /// Set only after both bundles load successfully, so their non-null state stops Initialize from
    /// running twice, while a failed attempt leaves them null and allows a retry.
    /// </summary>
    private static AssetBundle? _animBundle;
    private static AssetBundle? _audioBundle;
    /// <summary>
    /// Re-entrancy guard: ApplyMetadataToEmotes returns at once if it is already running.
    /// </summary>
    private static bool _isApplyingMetadata;
    private static ManualLogSource? _log;

    internal static void Initialize(string pluginDirectory, ManualLogSource log)
    {
        if (_animBundle != null || _audioBundle != null)
        {
            return;
        }

        _log = log;
        // The fields are resolved before any audio is registered because RegisterAllAudioInManager
        // reads them at the end of this method.
        ResolveAudioManagerFields();

        var bundleDir = Path.Combine(pluginDirectory, "assetbundles");
        var animPath = Path.Combine(bundleDir, "valikemotesanim");
        var audioPath = Path.Combine(bundleDir, "valikemotesaudio");

        if (!File.Exists(animPath) || !File.Exists(audioPath))
        {
            _log.LogError($"Missing AssetBundles under '{bundleDir}'. Expected valikemotesanim and valikemotesaudio.");
            return;
        }

        var animBundle = AssetBundle.LoadFromFile(animPath);
        var audioBundle = AssetBundle.LoadFromFile(audioPath);
        // If only one bundle loads, the other is unloaded too, so no half-loaded pair is kept.
        // Unload(false) leaves any assets already loaded from the bundle alive.
        if (animBundle == null || audioBundle == null)
        {
            _log.LogError("Failed to load TorreDex AssetBundles.");
            animBundle?.Unload(false);
            audioBundle?.Unload(false);
            return;
        }

        _animBundle = animBundle;
        _audioBundle = audioBundle;

        // Each lookup maps an asset name, matched case-insensitively, to its exact stored name for
        // LoadAssetCaseInsensitive.
        var animLookup = BuildBundleAssetLookup(animBundle);
        var audioLookup = BuildBundleAssetLookup(audioBundle);
        // The config is read once here. Later changes to UnlockAllByDefault affect
        // ApplyMetadataToEmotes and RefreshPackTabEmotes, but not which primary clips were put
        // into complementaryAnimationClips.
        var unlockByDefault = PluginConfig.UnlockAllByDefault.Value;
        var includeDuplicates = PluginConfig.IncludeDuplicateTitles.Value;

        var registeredCount = 0;
        // Sorting by display name, ignoring case, fixes the order of RegisteredEmotes and
        // therefore of the custom tab. Entries that fail to load are skipped with a warning and
        // are not counted.
        foreach (var def in FentatoEmoteCatalog.All.OrderBy(d => d.DisplayName, StringComparer.OrdinalIgnoreCase))
        {
            if (def.IsDuplicateTitle && !includeDuplicates)
            {
                continue;
            }

            if (TryRegisterEmote(def, animBundle, audioBundle, animLookup, audioLookup, unlockByDefault))
            {
                registeredCount++;
            }
        }

        // All collected clips are copied into AudioManager in a single pass after every emote has
        // added its clips.
        RegisterAllAudioInManager();

        _log.LogInfo($"Registered {registeredCount} FentatoEmotes animations/audio clips. Rebuilding TooManyEmotes list...");
        // BuildEmotesList runs after the clips are registered, and ApplyMetadataToEmotes runs
        // after it, because the metadata is written onto UnlockableEmote objects found by key in
        // allUnlockableEmotesDict.
        EmotesManager.BuildEmotesList();
        ApplyMetadataToEmotes();
        AdditionalEmoteData.SetAdditionalEmoteData();
        AdditionalEmoteData.SetAdditionalPropData();
        AdditionalEmoteData.SetAdditionalMusicData();

        _log.LogInfo($"TorreDex ready with {RegisteredEmotes.Count} active emotes.");
    }

    /// <summary>
    /// For each registered key found in allUnlockableEmotesDict, overwrites the display name, the
    /// audio override names and the complementary flag. With UnlockAllByDefault it also adds the
    /// emote to the default and current complementary lists, skipping duplicates, and removes it
    /// from all four tier lists. It ends by rebuilding the tab list, and any exception is logged
    /// rather than thrown.
    /// </summary>
    internal static void ApplyMetadataToEmotes()
    {
        if (_isApplyingMetadata || RegisteredEmotes.Count == 0)
        {
            return;
        }

        _isApplyingMetadata = true;
        try
        {
            var traversalEnabled = PluginConfig.EnableTraversalEmotes.Value;
            var playWithoutBoombox = PluginConfig.PlayAudioWithoutBoombox.Value;
            var unlockByDefault = PluginConfig.UnlockAllByDefault.Value;
            // A null handle, or a value of another type, yields null here, and adding to the
            // default list is then skipped.
            var defaultComplementary = _complementaryEmotesDefaultField?.GetValue(null) as List<UnlockableEmote>;

            foreach (var meta in RegisteredEmotes)
            {
                if (!EmotesManager.allUnlockableEmotesDict.TryGetValue(meta.EmoteKey, out var emote) || emote == null)
                {
                    continue;
                }

                emote.displayName = meta.Def.DisplayName;
                // The flag follows the config in both directions, so turning unlock-by-default off
                // clears it. Membership in the complementary lists that was added earlier is not
                // undone.
                emote.complementary = unlockByDefault;
                emote.overrideAudioClipName = meta.PrimaryAudioKey;
                // Emotes without loop audio get an empty string instead of null.
                emote.overrideAudioLoopClipName = meta.LoopAudioKey ?? string.Empty;

                if (unlockByDefault)
                {
                    if (defaultComplementary != null && !defaultComplementary.Contains(emote))
                    {
                        defaultComplementary.Add(emote);
                    }

                    if (EmotesManager.complementaryEmotes != null && !EmotesManager.complementaryEmotes.Contains(emote))
                    {
                        EmotesManager.complementaryEmotes.Add(emote);
                    }

                    // Remove on an absent item does nothing, so repeated passes are harmless.
                    EmotesManager.allEmotesTier0?.Remove(emote);
                    EmotesManager.allEmotesTier1?.Remove(emote);
                    EmotesManager.allEmotesTier2?.Remove(emote);
                    EmotesManager.allEmotesTier3?.Remove(emote);
                }

                // Movement needs both the emote's own flag and the global traversal setting.
                if (meta.Def.CanMove && traversalEnabled)
                {
                    emote.canMoveWhileEmoting = true;
                    AdditionalEmoteData.SetCanMoveWhileEmoting(meta.EmoteKey);
                }

                if (playWithoutBoombox)
                {
                    emote.isBoomboxAudio = false;
                    AdditionalEmoteData.SetEmoteDoesNotUseBoombox(meta.EmoteKey);
                }
            }

            // The tab is rebuilt here so it reflects the unlock setting just applied.
            RefreshPackTabEmotes();
        }
        catch (Exception ex)
        {
            _log?.LogError($"Error applying TorreDex metadata: {ex}");
        }
        finally
        {
            // Reset in finally so that an exception does not lock this method out for the rest of
            // the session.
            _isApplyingMetadata = false;
        }
    }

    /// <summary>
    /// Clears the list first, so with no dictionary or no registrations the tab list ends up empty
    /// and no tab is created. Otherwise it keeps, in registration order, each registered emote that
    /// is unlocked by default or that SessionManager reports as unlocked.
    /// </summary>
    internal static void RefreshPackTabEmotes()
    {
        PackTabEmotes.Clear();

        if (EmotesManager.allUnlockableEmotesDict == null || RegisteredEmotes.Count == 0)
        {
            return;
        }

        var unlockByDefault = PluginConfig.UnlockAllByDefault.Value;
        foreach (var meta in RegisteredEmotes)
        {
            if (!EmotesManager.allUnlockableEmotesDict.TryGetValue(meta.EmoteKey, out var emote) || emote == null)
            {
                continue;
            }

            if (unlockByDefault || SessionManager.IsEmoteUnlocked(emote))
            {
                PackTabEmotes.Add(emote);
            }
        }
    }

    /// <summary>
    /// Adds at most one extra loadout tab backed by PackTabEmotes. It returns early when the config
    /// disables the tab, the list is empty, the menu is not built, the UI and loadout lists differ
    /// in length, or a tab with the same name already exists. Exceptions are logged.
    /// </summary>
    internal static void EnsureCustomLoadoutTabRegistered()
    {
        try
        {
            if (!PluginConfig.AddCustomCategoryTab.Value || PackTabEmotes.Count == 0)
            {
                return;
            }

            if (EmoteMenu.menuGameObject == null
                || EmoteMenu.emoteLoadoutUIElementsList == null
                || EmoteMenu.emoteLoadoutUIElementsList.Count == 0
                || EmoteMenu.emoteLoadouts == null)
            {
                return;
            }

            // Tab index i pairs with emoteLoadouts[i], so appending to both lists stays aligned
            // only when they start with the same length.
            if (EmoteMenu.emoteLoadoutUIElementsList.Count != EmoteMenu.emoteLoadouts.Count)
            {
                _log?.LogWarning(
                    $"Skipping custom tab '{TabDisplayName}': " +
                    $"EmoteMenu UI count ({EmoteMenu.emoteLoadoutUIElementsList.Count}) " +
                    $"!= loadout list count ({EmoteMenu.emoteLoadouts.Count}).");
                return;
            }

            for (var i = 0; i < EmoteMenu.emoteLoadoutUIElementsList.Count; i++)
            {
                var element = EmoteMenu.emoteLoadoutUIElementsList[i];
                if (element != null && string.Equals(element.loadoutName, TabDisplayName, StringComparison.Ordinal))
                {
                    return;
                }
            }

            var template = EmoteMenu.emoteLoadoutUIElementsList[0];
            if (template == null || template.transform.parent == null)
            {
                return;
            }

            var loadoutsParent = template.transform.parent;
            // The new tab goes at the end: with 6 tabs it gets id 6 and the name EmoteLoadout_6.
            var insertId = EmoteMenu.emoteLoadoutUIElementsList.Count;
            var menu = EmoteMenu.menuGameObject;
            // The clone is made with the menu active, and finally restores the original inactive
            // state even if Instantiate throws.
            var menuWasActive = menu.activeSelf;
            EmoteLoadoutUIElement? newElement = null;

            try
            {
                if (!menuWasActive)
                {
                    menu.SetActive(true);
                }

                // The static uiCount is set to the new index before cloning and to one past it
                // afterwards, so it equals the list length once the tab is added.
                EmoteLoadoutUIElement.uiCount = insertId;
                newElement = UnityEngine.Object.Instantiate(template, loadoutsParent);
            }
            finally
            {
                if (!menuWasActive && EmoteMenu.menuGameObject != null)
                {
                    EmoteMenu.menuGameObject.SetActive(false);
                }
            }

            if (newElement == null)
            {
                return;
            }

            // Instantiate copies the template's serialized values, so id, object name and
            // loadoutName must all be overwritten.
            newElement.id = insertId;
            newElement.name = $"EmoteLoadout_{insertId}";
            newElement.loadoutName = TabDisplayName;

            // When a reference is not set on the clone, it falls back to searching the children,
            // including inactive ones.
            if (newElement.backgroundImage == null)
            {
                newElement.backgroundImage = newElement.GetComponentInChildren<Image>(true);
            }

            if (newElement.textContainer == null)
            {
                newElement.textContainer = newElement.GetComponentInChildren<TextMeshPro>(true);
            }

            if (newElement.textContainer != null)
            {
                newElement.textContainer.text = TabDisplayName;
            }

            EmoteLoadoutUIElement.uiCount = insertId + 1;
            EmoteMenu.emoteLoadoutUIElementsList.Add(newElement);
            // The shared PackTabEmotes instance is added rather than a copy, so later refreshes
            // appear in this tab.
            EmoteMenu.emoteLoadouts.Add(PackTabEmotes);

            if (newElement.backgroundImage != null)
            {
                newElement.OnHover(false);
            }

            AdjustLoadoutListLayout(loadoutsParent);
        }
        catch (Exception ex)
        {
            _log?.LogError($"Error registering custom emote wheel tab '{TabDisplayName}': {ex}");
        }
    }

    /// <summary>
    /// Shrinks the tab column once it has more than seven tabs. Sizes are taken from the radial
    /// menu prefab's EmoteLoadouts, so repeated calls do not compound the shrink. scale = 7.5 /
    /// tabCount, clamped to the range 0.58 to 1: 8 tabs give 0.9375, 10 give 0.75, and 15 give 0.5,
    /// which is raised to 0.58. Spacing, row heights, font bounds and label heights are multiplied
    /// by this scale.
    /// </summary>
    private static void AdjustLoadoutListLayout(Transform loadoutsParent)
    {
        var tabCount = EmoteMenu.emoteLoadoutUIElementsList.Count;
        if (tabCount <= 7)
        {
            return;
        }

        var scale = Mathf.Clamp(7.5f / tabCount, 0.58f, 1f);
        var prefabLoadouts = TooManyEmotes.Plugin.radialMenuPrefab != null
            ? TooManyEmotes.Plugin.radialMenuPrefab.transform.Find("MenuUI/EmoteLoadouts")
            : null;

        var loadoutsLayout = loadoutsParent.GetComponent<VerticalLayoutGroup>();
        var prefabLayout = prefabLoadouts != null ? prefabLoadouts.GetComponent<VerticalLayoutGroup>() : null;
        if (loadoutsLayout != null && prefabLayout != null)
        {
            loadoutsLayout.spacing = prefabLayout.spacing * scale;
        }

        var prefabChild = prefabLoadouts != null && prefabLoadouts.childCount > 0
            ? prefabLoadouts.GetChild(0).GetComponent<RectTransform>()
            : null;
        var prefabLayoutElement = prefabChild != null
            ? prefabChild.GetComponent<LayoutElement>()
            : null;
        var prefabLabel = prefabChild != null ? prefabChild.GetComponentInChildren<TextMeshPro>(true) : null;

        for (var i = 0; i < EmoteMenu.emoteLoadoutUIElementsList.Count; i++)
        {
            var element = EmoteMenu.emoteLoadoutUIElementsList[i];
            if (element == null)
            {
                continue;
            }

            var rect = element.GetComponent<RectTransform>();
            if (rect != null && prefabChild != null)
            {
                // Only the height scales and the width keeps the prefab's value: a prefab row 40
                // high becomes 30 with 10 tabs.
                rect.sizeDelta = new Vector2(prefabChild.sizeDelta.x, prefabChild.sizeDelta.y * scale);

                var layoutElement = element.GetComponent<LayoutElement>();
                if (layoutElement != null && prefabLayoutElement != null)
                {
                    // Only positive prefab values are copied, so an unset prefab height (0 or -1)
                    // leaves the element's own value.
                    if (prefabLayoutElement.preferredHeight > 0f)
                    {
                        layoutElement.preferredHeight = prefabLayoutElement.preferredHeight * scale;
                    }

                    if (prefabLayoutElement.minHeight > 0f)
                    {
                        layoutElement.minHeight = prefabLayoutElement.minHeight * scale;
                    }
                }
            }

            var label = element.textContainer;
            if (label != null)
            {
                // The base size is the prefab's auto-size maximum if it has one, then its fixed
                // font size, then the label's own size, and finally 16.
                float baseFontSize;
                if (prefabLabel != null && prefabLabel.enableAutoSizing && prefabLabel.fontSizeMax > 0f)
                {
                    baseFontSize = prefabLabel.fontSizeMax;
                }
                else if (prefabLabel != null && prefabLabel.fontSize > 0f)
                {
                    baseFontSize = prefabLabel.fontSize;
                }
                else
                {
                    baseFontSize = label.fontSize > 0f ? label.fontSize : 16f;
                }

                label.enableWordWrapping = false;
                label.overflowMode = TextOverflowModes.Ellipsis;
                label.enableAutoSizing = true;
                // With a base of 24 and a scale of 0.75: min = max(4, 10.8) = 10.8 and max = 24 ×
                // lerp(1, 0.75, 0.65) = 24 × 0.8375 = 20.1, so text shrinks less than the rows do.
                label.fontSizeMin = Mathf.Max(4f, baseFontSize * 0.45f);
                label.fontSizeMax = baseFontSize * Mathf.Lerp(1f, scale, 0.65f);

                // The label height is copied only when the prefab label's vertical anchors
                // coincide, because sizeDelta.y is then an absolute height rather than an offset
                // from a stretched parent.
                if (prefabLabel != null && Mathf.Approximately(
                        prefabLabel.rectTransform.anchorMin.y,
                        prefabLabel.rectTransform.anchorMax.y))
                {
                    label.rectTransform.sizeDelta = new Vector2(
                        prefabLabel.rectTransform.sizeDelta.x,
                        prefabLabel.rectTransform.sizeDelta.y * scale);
                }
            }
        }

        // Without a VerticalLayoutGroup, the whole column is scaled instead, starting from the
        // prefab's scale with a higher floor: 10 tabs give 0.75, and 12 tabs give 0.625, which is
        // raised to 0.72.
        if (loadoutsLayout == null && prefabLoadouts != null)
        {
            loadoutsParent.localScale = prefabLoadouts.localScale * Mathf.Clamp(7.5f / tabCount, 0.72f, 1f);
        }

        if (loadoutsParent is RectTransform rootRect)
        {
            // Forces a layout pass now so the new sizes take effect immediately.
            LayoutRebuilder.ForceRebuildLayoutImmediate(rootRect);
        }
    }

    /// <summary>
    /// Adds each non-null clip to both reflected HashSets and writes it under its name into both
    /// reflected dictionaries. Any collection whose field is missing or of another type is skipped.
    /// Indexer assignment replaces an existing entry instead of throwing, so a repeat call just
    /// rewrites the same entries.
    /// </summary>
    internal static void RegisterAllAudioInManager()
    {
        if (AudioByKey.Count == 0)
        {
            return;
        }

        var loaded = _loadedAudioClipsField?.GetValue(null) as HashSet<AudioClip>;
        var loadedDmcaFree = _loadedAudioClipsDmcaFreeField?.GetValue(null) as HashSet<AudioClip>;
        var dictDmca = _audioClipsDictDmcaField?.GetValue(null) as Dictionary<string, AudioClip>;
        var dictDmcaFree = _audioClipsDictDmcaFreeField?.GetValue(null) as Dictionary<string, AudioClip>;

        foreach (var (key, clip) in AudioByKey)
        {
            if (clip == null)
            {
                continue;
            }

            loaded?.Add(clip);
            loadedDmcaFree?.Add(clip);
            if (dictDmca != null)
                dictDmca[key] = clip;
            if (dictDmcaFree != null)
                dictDmcaFree[key] = clip;
        }
    }

    /// <summary>
    /// Succeeds only for a non-empty name that is present in AudioByKey and maps to a non-null
    /// clip. Matching is case-sensitive.
    /// </summary>
    internal static bool TryGetAudioClip(string clipName, out AudioClip? clip)
    {
        if (!string.IsNullOrEmpty(clipName) && AudioByKey.TryGetValue(clipName, out clip) && clip != null)
        {
            return true;
        }

        clip = null;
        return false;
    }

    /// <summary>
    /// Unlike TryGetAudioClip, this returns true for a present key even when its clip is null.
    /// </summary>
    internal static bool HasAudioClip(string clipName)
    {
        return !string.IsNullOrEmpty(clipName) && AudioByKey.ContainsKey(clipName);
    }

    /// <summary>
    /// A missing primary animation or primary audio rejects the emote. A missing loop animation
    /// falls back to a copy of the primary clip, and missing loop audio leaves the emote without
    /// loop audio. Returns true after recording a RegisteredEmoteMeta.
    /// </summary>
    private static bool TryRegisterEmote(FentatoEmoteDef def, AssetBundle animBundle, AssetBundle audioBundle,
        Dictionary<string, string> animLookup, Dictionary<string, string> audioLookup, bool unlockByDefault)
    {
        var primaryAnim = LoadAssetCaseInsensitive<AnimationClip>(animBundle, animLookup, def.PrimaryAnimPath);
        if (primaryAnim == null)
        {
            _log?.LogWarning($"Could not load primary animation '{def.PrimaryAnimPath}' for '{def.DisplayName}'.");
            return false;
        }

        var primaryAudio = LoadAssetCaseInsensitive<AudioClip>(audioBundle, audioLookup, def.PrimaryAudioPath);
        if (primaryAudio == null)
        {
            _log?.LogWarning($"Could not load primary audio '{def.PrimaryAudioPath}' for '{def.DisplayName}'.");
            return false;
        }

        // Audio data is loaded up front whenever Unity has not loaded it yet.
        if (primaryAudio.loadState == AudioDataLoadState.Unloaded)
        {
            primaryAudio.LoadAudioData();
        }

        var emoteKey = $"fentato_{def.Key}";
        // Either loop path switches the naming to the _start and _loop pair, even if the loop
        // assets then fail to load.
        var hasLoopAssets = def.LoopAnimPath != null || def.LoopAudioPath != null;

        AnimationClip? loopAnim = null;
        if (def.LoopAnimPath != null)
        {
            loopAnim = LoadAssetCaseInsensitive<AnimationClip>(animBundle, animLookup, def.LoopAnimPath);
            if (loopAnim == null)
            {
                _log?.LogWarning($"Could not load loop animation '{def.LoopAnimPath}' for '{def.DisplayName}'. Falling back to cloned primary clip.");
                loopAnim = UnityEngine.Object.Instantiate(primaryAnim);
            }
        }
        else if (def.LoopAudioPath != null)
        {
            // With loop audio but no loop animation, the primary clip is cloned. A separate object
            // is needed because the primary and loop clips receive different names below.
            loopAnim = UnityEngine.Object.Instantiate(primaryAnim);
        }

        AudioClip? loopAudio = null;
        if (def.LoopAudioPath != null)
        {
            loopAudio = LoadAssetCaseInsensitive<AudioClip>(audioBundle, audioLookup, def.LoopAudioPath);
            if (loopAudio == null)
            {
                _log?.LogWarning($"Could not load loop audio '{def.LoopAudioPath}' for '{def.DisplayName}'.");
            }
            else if (loopAudio.loadState == AudioDataLoadState.Unloaded)
            {
                loopAudio.LoadAudioData();
            }
        }

        // For key "abc" the names are "fentato_abc_start" and "fentato_abc_loop", or just
        // "fentato_abc" without loops. The animation and audio clips share these names.
        var primaryName = hasLoopAssets ? $"{emoteKey}_start" : emoteKey;
        primaryAnim.name = primaryName;

        // Creates the static collections if they are still null, so the adds below cannot hit a
        // null reference.
        TooManyEmotes.Plugin.customAnimationClips ??= new List<AnimationClip>();
        TooManyEmotes.Plugin.customAnimationClipsHash ??= new HashSet<AnimationClip>();
        TooManyEmotes.Plugin.customAnimationClipsLoopDict ??= new Dictionary<string, AnimationClip>();
        TooManyEmotes.Plugin.complementaryAnimationClips ??= new List<AnimationClip>();

        // The hash set keeps the same clip object from being added to the list twice.
        if (!TooManyEmotes.Plugin.customAnimationClipsHash.Contains(primaryAnim))
        {
            TooManyEmotes.Plugin.customAnimationClips.Add(primaryAnim);
            TooManyEmotes.Plugin.customAnimationClipsHash.Add(primaryAnim);
        }

        // Uses the unlock setting that Initialize read, not the live config.
        if (unlockByDefault && !TooManyEmotes.Plugin.complementaryAnimationClips.Contains(primaryAnim))
        {
            TooManyEmotes.Plugin.complementaryAnimationClips.Add(primaryAnim);
        }

        if (hasLoopAssets && loopAnim != null)
        {
            var loopAnimName = $"{emoteKey}_loop";
            loopAnim.name = loopAnimName;
            // Indexer assignment replaces any earlier loop clip with the same name.
            TooManyEmotes.Plugin.customAnimationClipsLoopDict[loopAnimName] = loopAnim;
        }

        primaryAudio.name = primaryName;
        AudioByKey[primaryName] = primaryAudio;

        string? loopAudioName = null;
        if (loopAudio != null)
        {
            loopAudioName = $"{emoteKey}_loop";
            loopAudio.name = loopAudioName;
            AudioByKey[loopAudioName] = loopAudio;
        }

        // LoopAudioKey is null when no loop audio was defined or it failed to load, and
        // ApplyMetadataToEmotes turns that into an empty string.
        RegisteredEmotes.Add(new RegisteredEmoteMeta(def, emoteKey, primaryName, loopAudioName));
        return true;
    }

    /// <summary>
    /// Maps each asset name to itself under a case-insensitive comparer, so any casing of a path
    /// finds the exact stored name. Names that differ only by case keep the last one seen.
    /// </summary>
    private static Dictionary<string, string> BuildBundleAssetLookup(AssetBundle bundle)
    {
        var lookup = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        foreach (var asset in bundle.GetAllAssetNames())
        {
            lookup[asset] = asset;
        }

        return lookup;
    }

    /// <summary>
    /// Unknown paths go to LoadAsset unchanged, and LoadAsset returns null for an asset the bundle
    /// lacks.
    /// </summary>
    private static T? LoadAssetCaseInsensitive<T>(AssetBundle bundle, Dictionary<string, string> lookup, string requestedPath)
        where T : UnityEngine.Object
    {
        var resolved = lookup.TryGetValue(requestedPath, out var exact) ? exact : requestedPath;
        return bundle.LoadAsset<T>(resolved);
    }

    /// <summary>
    /// Fields are looked up by name string, so a renamed field gives a null handle and the step
    /// that uses it is skipped without an error.
    /// </summary>
    private static void ResolveAudioManagerFields()
    {
        _loadedAudioClipsField = AccessTools.Field(typeof(AudioManager), "loadedAudioClips");
        _loadedAudioClipsDmcaFreeField = AccessTools.Field(typeof(AudioManager), "loadedAudioClipsDmcaFree");
        _audioClipsDictDmcaField = AccessTools.Field(typeof(AudioManager), "audioClipsDictDmca");
        _audioClipsDictDmcaFreeField = AccessTools.Field(typeof(AudioManager), "audioClipsDictDmcaFree");
        _complementaryEmotesDefaultField = AccessTools.Field(typeof(EmotesManager), "complementaryEmotesDefault");
    }

    /// <summary>
    /// EmoteKey is the fentato_-prefixed key looked up in allUnlockableEmotesDict. PrimaryAudioKey
    /// equals the primary clip name, with or without the _start suffix.
    /// </summary>
    private readonly record struct RegisteredEmoteMeta(
        FentatoEmoteDef Def,
        string EmoteKey,
        string PrimaryAudioKey,
        string? LoopAudioKey);
}
