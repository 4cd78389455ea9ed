// Stand-in for the TooManyEmotes mod: its emote lists, unlocks, audio look-ups and the emote wheel's
// loadout tabs, as real lists. The methods that the plugin patches are never inlined, so a patch holds.
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace TooManyEmotes
{
    public static class Plugin
    {
        public static List<AnimationClip> customAnimationClips = new();
        public static HashSet<AnimationClip> customAnimationClipsHash = new();
        public static Dictionary<string, AnimationClip> customAnimationClipsLoopDict = new();
        public static List<AnimationClip> complementaryAnimationClips = new();
        public static GameObject radialMenuPrefab = CreateRadialMenuPrefab();

        /// <summary>A placeholder of the wheel's prefab: MenuUI/EmoteLoadouts with one loadout tab.</summary>
        private static GameObject CreateRadialMenuPrefab()
        {
            var prefab = new GameObject("RadialMenu", typeof(RectTransform));
            var menuUI = new GameObject("MenuUI", typeof(RectTransform));
            menuUI.transform.SetParent(prefab.transform);
            var loadouts = new GameObject("EmoteLoadouts", typeof(RectTransform), typeof(VerticalLayoutGroup));
            loadouts.transform.SetParent(menuUI.transform);
            loadouts.GetComponent<VerticalLayoutGroup>()!.spacing = 4f;

            var loadout = new GameObject("EmoteLoadout", typeof(RectTransform), typeof(LayoutElement), typeof(Image));
            loadout.transform.SetParent(loadouts.transform);
            ((RectTransform)loadout.transform).sizeDelta = new Vector2(160f, 40f);
            loadout.GetComponent<LayoutElement>()!.preferredHeight = 40f;
            var label = new GameObject("Text", typeof(RectTransform), typeof(TextMeshPro));
            label.transform.SetParent(loadout.transform);
            label.GetComponent<TextMeshPro>()!.fontSize = 16f;
            ((RectTransform)label.transform).sizeDelta = new Vector2(150f, 30f);
            return prefab;
        }
    }

    public sealed class UnlockableEmote
    {
        public string emoteName = string.Empty;
        public string displayName = string.Empty;
        public string overrideAudioClipName = string.Empty;
        public string overrideAudioLoopClipName = string.Empty;
        public bool complementary;
        public bool canMoveWhileEmoting;
        public bool isBoomboxAudio = true;
    }

    public static class EmotesManager
    {
        public static Dictionary<string, UnlockableEmote> allUnlockableEmotesDict = new();
        public static List<UnlockableEmote> allUnlockableEmotes = new();
        public static List<UnlockableEmote> complementaryEmotes = new();
        public static List<UnlockableEmote> allEmotesTier0 = new();
        public static List<UnlockableEmote> allEmotesTier1 = new();
        public static List<UnlockableEmote> allEmotesTier2 = new();
        public static List<UnlockableEmote> allEmotesTier3 = new();
        private static List<UnlockableEmote> complementaryEmotesDefault = new();

        /// <summary>Makes fresh emotes from the custom clips; the complementary ones go apart from the tiers.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void BuildEmotesList()
        {
            allUnlockableEmotesDict = new();
            allUnlockableEmotes = new();
            complementaryEmotesDefault = new();
            allEmotesTier0 = new();
            allEmotesTier1 = new();
            allEmotesTier2 = new();
            allEmotesTier3 = new();
            foreach (var clip in Plugin.customAnimationClips)
            {
                var name = clip.name.EndsWith("_start") ? clip.name[..^"_start".Length] : clip.name;
                var emote = new UnlockableEmote
                {
                    emoteName = name,
                    displayName = name,
                    complementary = Plugin.complementaryAnimationClips.Contains(clip),
                };
                allUnlockableEmotes.Add(emote);
                allUnlockableEmotesDict[name] = emote;
                (emote.complementary ? complementaryEmotesDefault : allEmotesTier0).Add(emote);
            }

            complementaryEmotes = new List<UnlockableEmote>(complementaryEmotesDefault);
        }
    }

    public static class SessionManager
    {
        // The local player's unlocks, by emote name, so they outlast a rebuild of the emote list.
        private static readonly HashSet<string> UnlockedEmoteNames = new();

        public static bool IsEmoteUnlocked(UnlockableEmote emote, string playerUsername = "") =>
            UnlockedEmoteNames.Contains(emote.emoteName);

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void UnlockEmoteLocal(UnlockableEmote emote, bool purchased = false, string playerUsername = "") =>
            UnlockedEmoteNames.Add(emote.emoteName);

        /// <summary>A new session: only the complementary emotes are unlocked.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void ResetEmotesLocal()
        {
            UnlockedEmoteNames.Clear();
            UnlockedEmoteNames.UnionWith(EmotesManager.allUnlockableEmotes.Where(e => e.complementary).Select(e => e.emoteName));
        }
    }

    /// <summary>The mod's data for its own emotes, props and music: the stand-in has none.</summary>
    public static class AdditionalEmoteData
    {
        public static void SetAdditionalEmoteData()
        {
        }

        public static void SetAdditionalPropData()
        {
        }

        public static void SetAdditionalMusicData()
        {
        }

        public static void SetCanMoveWhileEmoting(string emoteName)
        {
            if (EmotesManager.allUnlockableEmotesDict.TryGetValue(emoteName, out var emote))
            {
                emote.canMoveWhileEmoting = true;
            }
        }

        public static void SetEmoteDoesNotUseBoombox(string emoteName)
        {
            if (EmotesManager.allUnlockableEmotesDict.TryGetValue(emoteName, out var emote))
            {
                emote.isBoomboxAudio = false;
            }
        }
    }
}

namespace TooManyEmotes.Audio
{
    public static class AudioManager
    {
        private static HashSet<AudioClip> loadedAudioClips = new();
        private static HashSet<AudioClip> loadedAudioClipsDmcaFree = new();
        private static Dictionary<string, AudioClip> audioClipsDictDmca = new();
        private static Dictionary<string, AudioClip> audioClipsDictDmcaFree = new();

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static AudioClip? LoadAudioClip(string clipName) =>
            audioClipsDictDmca.TryGetValue(clipName, out var clip) ? clip : audioClipsDictDmcaFree.GetValueOrDefault(clipName);

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool AudioExists(string audioName) =>
            audioClipsDictDmca.ContainsKey(audioName) || audioClipsDictDmcaFree.ContainsKey(audioName);
    }
}

namespace TooManyEmotes.UI
{
    public static class EmoteMenu
    {
        private static readonly string[] LoadoutNames = { "Favorites", "Legendary", "Epic", "Rare", "Common", "Complementary", "All" };

        public static GameObject? menuGameObject;
        public static List<EmoteLoadoutUIElement> emoteLoadoutUIElementsList = new();
        public static List<List<UnlockableEmote>> emoteLoadouts = new();

        /// <summary>The HUD wakes: the wheel is made with its 7 tabs, then hidden.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void InitializeUI()
        {
            menuGameObject = Object.Instantiate(Plugin.radialMenuPrefab);
            EmoteLoadoutUIElement.uiCount = 0;
            var loadouts = menuGameObject.transform.Find("MenuUI/EmoteLoadouts")!;
            var first = loadouts.GetChild(0).gameObject.AddComponent<EmoteLoadoutUIElement>();
            emoteLoadoutUIElementsList = new() { first };
            while (emoteLoadoutUIElementsList.Count < LoadoutNames.Length)
            {
                emoteLoadoutUIElementsList.Add(Object.Instantiate(first, loadouts));
            }

            emoteLoadouts = new()
            {
                new List<UnlockableEmote>(),
                EmotesManager.allEmotesTier3,
                EmotesManager.allEmotesTier2,
                EmotesManager.allEmotesTier1,
                EmotesManager.allEmotesTier0,
                EmotesManager.complementaryEmotes,
                EmotesManager.allUnlockableEmotes,
            };
            for (var i = 0; i < LoadoutNames.Length; i++)
            {
                var element = emoteLoadoutUIElementsList[i];
                element.name = $"EmoteLoadout_{i}";
                element.loadoutName = LoadoutNames[i];
                element.textContainer!.text = LoadoutNames[i];
            }

            menuGameObject.SetActive(false);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void OpenEmoteMenu() => menuGameObject?.SetActive(true);
    }

    public sealed class EmoteLoadoutUIElement : MonoBehaviour
    {
        public static int uiCount;

        public int id;
        public string loadoutName = string.Empty;
        public Image? backgroundImage;
        public TextMeshPro? textContainer;

        private void Awake()
        {
            id = uiCount++;
            backgroundImage = GetComponentInChildren<Image>(true);
            textContainer = GetComponentInChildren<TextMeshPro>(true);
            textContainer!.text = loadoutName;
        }

        /// <summary>Changes only how the tab is drawn, and nothing is drawn here.</summary>
        public void OnHover(bool hovered = true)
        {
        }
    }
}
