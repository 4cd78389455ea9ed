/*
 * xUnit tests that start the TorreDex plugin through the Chainloader from temporary plugin
 * folders. They then check the log, the clips registered with TooManyEmotes, the audio lookups,
 * the metadata after a rebuild and the extra loadout tab. PackFixture is built once for the Pack
 * collection, so both of its test classes share one loaded pack and the global TooManyEmotes
 * state, and xUnit runs their tests one after another. Tests that turn settings off restore them
 * and rebuild in a finally block, so later tests see the defaults. SettingsTests runs the example
 * program as a child process, which keeps its config file and plugin start apart from the shared
 * state.
 */
using System.Diagnostics;
using BepInEx;
using BepInEx.Bootstrap;
using HarmonyLib;
using TMPro;
using TooManyEmotes;
using TooManyEmotes.Audio;
using TooManyEmotes.UI;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace TorreDex.Tests;

/// <summary>
/// The loader's state lasts for the test process, so the host starts the plugin here once per run:
/// from a folder without bundles, then one whose anim bundle is no bundle, then one with bundles
/// that lack a primary animation (Monetochka) and a loop animation (Gospodi).
/// </summary>
public sealed class PackFixture
{
    public PackFixture()
    {
        // All three starts and the config folder live under one fresh temp root, so files left by
        // earlier runs cannot affect the loaded pack.
        var root = Directory.CreateTempSubdirectory("torredex").FullName;
        Paths.ConfigPath = Path.Combine(root, "config");
        var anims = FentatoEmoteCatalog.All.SelectMany(d => new[] { d.PrimaryAnimPath, d.LoopAnimPath });
        var audio = Bundle(FentatoEmoteCatalog.All.SelectMany(d => new[] { d.PrimaryAudioPath, d.LoopAudioPath }));
        // The plugin logs through ManualLogSource, which writes to Console, so output is captured
        // here. The finally block restores the real writer even if a start throws.
        var console = Console.Out;
        var log = new StringWriter();
        Console.SetOut(log);
        try
        {
            Start(root, "missing", null, null);
            Start(root, "broken", "not a bundle", audio);
            // This is read between the failed starts and the good one, so it counts only what the
            // missing and broken folders registered; the test expects 0.
            ClipsAfterFailedStarts = TooManyEmotes.Plugin.customAnimationClips.Count;
            // The anim bundle leaves out monetochka.anim and gospodi_loop.anim, so the loader
            // meets one row with no primary animation and one with no loop animation.
            Start(root, "good", Bundle(anims.Except(new[] { "assets/monetochka.anim", "assets/gospodi_loop.anim" })), audio);
        }
        finally
        {
            Console.SetOut(console);
        }

        Log = log.ToString();
    }

    public string Log { get; }
    public int ClipsAfterFailedStarts { get; }

    /// <summary>
    /// OfType drops the null paths of rows that have no such file. For example, ["a.anim", null,
    /// "b.anim"] gives "UnityFS\na.anim\nb.anim", the header line plus one path per line that
    /// AssetBundle.LoadFromFile expects.
    /// </summary>
    private static string Bundle(IEnumerable<string?> paths) => "UnityFS\n" + string.Join("\n", paths.OfType<string>());

    private static void Start(string root, string folder, string? animBundle, string? audioBundle)
    {
        var dir = Path.Combine(root, folder);
        Directory.CreateDirectory(Path.Combine(dir, "assetbundles"));
        // Copies the assembly of Plugin into the folder as TorreDex.dll, which is where the
        // Chainloader looks for it.
        File.Copy(typeof(Plugin).Assembly.Location, Path.Combine(dir, "TorreDex.dll"));
        // When either bundle is null, no bundle files are written, so the "missing" start gets an
        // empty assetbundles folder.
        if (animBundle != null && audioBundle != null)
        {
            File.WriteAllText(Path.Combine(dir, "assetbundles", "valikemotesanim"), animBundle);
            File.WriteAllText(Path.Combine(dir, "assetbundles", "valikemotesaudio"), audioBundle);
        }

        // PluginPath must be set before each Start, because Chainloader.Start scans only that
        // folder.
        Paths.PluginPath = dir;
        Chainloader.Start();
    }
}

/// <summary>
/// Ties PackFixture to the name "Pack": xUnit builds it once and passes the same instance to every
/// class marked [Collection("Pack")].
/// </summary>
[CollectionDefinition("Pack")]
public sealed class PackCollection : ICollectionFixture<PackFixture>
{
}

[Collection("Pack")]
public sealed class StartAndRegisterTests
{
    private readonly PackFixture _pack;

    public StartAndRegisterTests(PackFixture pack) => _pack = pack;

    [Fact]
    public void Start_logs_missing_and_broken_bundles_and_a_later_start_loads_the_pack()
    {
        Assert.Contains("Missing AssetBundles under", _pack.Log);
        Assert.Contains("Failed to load TorreDex AssetBundles.", _pack.Log);
        Assert.Equal(0, _pack.ClipsAfterFailedStarts);
        Assert.Contains("TorreDex ready with 52 active emotes.", _pack.Log);
    }

    [Fact]
    public void Register_names_clips_after_the_keys_with_start_and_loop_pairs()
    {
        var clips = TooManyEmotes.Plugin.customAnimationClips.ToDictionary(c => c.name);
        var loops = TooManyEmotes.Plugin.customAnimationClipsLoopDict;
        Assert.Equal(52, clips.Count);
        Assert.Contains("fentato_livsey", clips.Keys);
        Assert.Contains("fentato_domino_start", clips.Keys);
        Assert.Equal("fentato_domino_loop", loops["fentato_domino_loop"].name);
        Assert.NotSame(clips["fentato_zagorami_start"], loops["fentato_zagorami_loop"]);
        // audioClipsDictDmcaFree is private to AudioManager, so it is read through AccessTools
        // reflection. The pack's clips are expected there, already in the Loaded state.
        var audio = (Dictionary<string, AudioClip>)AccessTools.Field(typeof(AudioManager), "audioClipsDictDmcaFree").GetValue(null)!;
        Assert.Equal("fentato_zagorami_loop", audio["fentato_zagorami_loop"].name);
        Assert.Equal(AudioDataLoadState.Loaded, audio["fentato_domino_start"].loadState);
    }

    [Fact]
    public void Register_skips_a_row_without_primary_and_clones_a_missing_loop_animation()
    {
        Assert.Contains("Could not load primary animation 'assets/monetochka.anim' for 'Monetochka'.", _pack.Log);
        Assert.DoesNotContain(TooManyEmotes.Plugin.customAnimationClips, c => c.name.StartsWith("fentato_monetochka"));
        Assert.Contains("Could not load loop animation 'assets/gospodi_loop.anim'", _pack.Log);
        var primary = TooManyEmotes.Plugin.customAnimationClips.Single(c => c.name == "fentato_gospodi_start");
        Assert.NotSame(primary, TooManyEmotes.Plugin.customAnimationClipsLoopDict["fentato_gospodi_loop"]);
    }

    [Fact]
    public void Audio_lookups_find_the_pack_clips_by_name()
    {
        // Both lookups go through the Harmony prefix and postfix, so an unknown name must still
        // reach the original methods and give null and false.
        Assert.Equal("fentato_psl_loop", AudioManager.LoadAudioClip("fentato_psl_loop")?.name);
        Assert.Null(AudioManager.LoadAudioClip("unknown"));
        Assert.True(AudioManager.AudioExists("fentato_psl_start"));
        Assert.False(AudioManager.AudioExists("unknown"));
    }
}

[Collection("Pack")]
public sealed class MetadataAndTabTests
{
    [Fact]
    public void Metadata_is_applied_after_every_rebuild()
    {
        // The list is rebuilt first, so the asserts run on fresh UnlockableEmote objects that only
        // the BuildEmotesList postfix could have filled in.
        EmotesManager.BuildEmotesList();
        var livsey = EmotesManager.allUnlockableEmotesDict["fentato_livsey"];
        var domino = EmotesManager.allUnlockableEmotesDict["fentato_domino"];
        Assert.Equal("Dr Livsey", livsey.displayName);
        Assert.True(livsey.canMoveWhileEmoting);
        Assert.False(domino.canMoveWhileEmoting);
        Assert.False(livsey.isBoomboxAudio);
        Assert.Equal(("fentato_domino_start", "fentato_domino_loop"), (domino.overrideAudioClipName, domino.overrideAudioLoopClipName));
        Assert.Equal("", livsey.overrideAudioLoopClipName);
        Assert.True(livsey.complementary);
        Assert.Contains(livsey, EmotesManager.complementaryEmotes);
        // complementaryEmotesDefault is private, so it is read by reflection; livsey must be in
        // both complementary lists and absent from tier 0.
        Assert.Contains(livsey, (List<UnlockableEmote>)AccessTools.Field(typeof(EmotesManager), "complementaryEmotesDefault").GetValue(null)!);
        Assert.DoesNotContain(livsey, EmotesManager.allEmotesTier0);
    }

    [Fact]
    public void Metadata_follows_each_setting_when_it_is_off()
    {
        WithSettingsOff(() =>
        {
            EmotesManager.BuildEmotesList();
            var livsey = EmotesManager.allUnlockableEmotesDict["fentato_livsey"];
            Assert.False(livsey.canMoveWhileEmoting);
            Assert.True(livsey.isBoomboxAudio);
            Assert.False(livsey.complementary);
        }, PluginConfig.EnableTraversalEmotes, PluginConfig.PlayAudioWithoutBoombox, PluginConfig.UnlockAllByDefault);
    }

    [Fact]
    public void Tab_is_added_once_with_scaled_tabs()
    {
        // InitializeUI and OpenEmoteMenu both reach EnsureCustomLoadoutTabRegistered through the
        // patches, so 8 tabs after both calls shows that the second call adds none.
        EmotesManager.BuildEmotesList();
        EmoteMenu.InitializeUI();
        EmoteMenu.OpenEmoteMenu();

        var tabs = EmoteMenu.emoteLoadoutUIElementsList;
        Assert.Equal(8, tabs.Count);
        Assert.Equal(8, EmoteMenu.emoteLoadouts.Count);
        // Awake numbers tabs from the 0 that InitializeUI sets, so the added tab must be the
        // eighth to pass through Awake: id 7, with uiCount left at 8.
        Assert.Equal(("EmoteLoadout_7", 7, 8), (tabs[7].name, tabs[7].id, EmoteLoadoutUIElement.uiCount));
        Assert.Equal("<color=#66CCFF>Fentato</color>", tabs[7].textContainer!.text);
        Assert.Equal(52, EmoteMenu.emoteLoadouts[7].Count);
        // Every size is expected scaled by 0.9375: spacing 4 becomes 3.75, tab height 40 becomes
        // 37.5 and label height 30 becomes 28.125.
        Assert.Equal(4f * 0.9375f, tabs[0].transform.parent!.GetComponent<VerticalLayoutGroup>()!.spacing);
        foreach (var tab in new[] { tabs[0], tabs[7] })
        {
            var label = tab.GetComponentInChildren<TextMeshPro>(true)!;
            Assert.Equal(40f * 0.9375f, tab.GetComponent<RectTransform>()!.sizeDelta.y);
            Assert.Equal(40f * 0.9375f, tab.GetComponent<LayoutElement>()!.preferredHeight);
            // minHeight is expected to keep its default of -1, so only the preferred height is
            // changed.
            Assert.Equal(-1f, tab.GetComponent<LayoutElement>()!.minHeight);
            Assert.Equal(30f * 0.9375f, label.rectTransform.sizeDelta.y);
            // fontSizeMax is rounded to two places before the comparison, so float error in how it
            // was computed cannot fail the test.
            Assert.Equal((7.2f, 15.35f), (label.fontSizeMin, MathF.Round(label.fontSizeMax, 2)));
        }
    }

    [Fact]
    public void Tab_is_not_added_when_its_setting_is_off()
    {
        WithSettingsOff(() =>
        {
            EmotesManager.BuildEmotesList();
            EmoteMenu.InitializeUI();
            // With AddCustomCategoryTab off, only the seven built-in tabs are expected.
            Assert.Equal(7, EmoteMenu.emoteLoadoutUIElementsList.Count);
        }, PluginConfig.AddCustomCategoryTab);
    }

    [Fact]
    public void Tab_holds_only_unlocked_emotes_when_they_are_not_unlocked_by_default()
    {
        // With UnlockAllByDefault off, no pack emote is unlocked right after the reset, so
        // InitializeUI adds no tab. OpenEmoteMenu adds the tab once livsey is unlocked.
        WithSettingsOff(() =>
        {
            EmotesManager.BuildEmotesList();
            SessionManager.ResetEmotesLocal();
            EmoteMenu.InitializeUI();
            Assert.Equal(7, EmoteMenu.emoteLoadoutUIElementsList.Count);

            var livsey = EmotesManager.allUnlockableEmotesDict["fentato_livsey"];
            SessionManager.UnlockEmoteLocal(livsey);
            EmoteMenu.OpenEmoteMenu();
            Assert.Equal(8, EmoteMenu.emoteLoadoutUIElementsList.Count);
            // The same list object is kept. The UnlockEmoteLocal and ResetEmotesLocal postfixes
            // must refresh it in place for it to grow to 2 and then empty without being fetched
            // again.
            var tab = EmoteMenu.emoteLoadouts[7];
            Assert.Equal(new[] { livsey }, tab);

            SessionManager.UnlockEmoteLocal(EmotesManager.allUnlockableEmotesDict["fentato_psl"]);
            Assert.Equal(2, tab.Count);
            SessionManager.ResetEmotesLocal();
            Assert.Empty(tab);
        }, PluginConfig.UnlockAllByDefault);
    }

    /// <summary>
    /// Sets each given setting to false for the test and back to true afterwards, even when an
    /// assert throws. The rebuild in the finally block reapplies metadata under the restored
    /// settings, so later tests in the collection see the default emotes.
    /// </summary>
    private static void WithSettingsOff(Action test, params BepInEx.Configuration.ConfigEntry<bool>[] settings)
    {
        try
        {
            Array.ForEach(settings, s => s.Value = false);
            test();
        }
        finally
        {
            Array.ForEach(settings, s => s.Value = true);
            EmotesManager.BuildEmotesList();
        }
    }
}

/// <summary>
/// Not in the Pack collection: it works in a separate process and its own temp folder, so it shares
/// no state with the fixture.
/// </summary>
public sealed class SettingsTests
{
    [Fact]
    public void Settings_are_read_from_the_config_file_and_saved_back()
    {
        var dir = Directory.CreateTempSubdirectory("torredex-run").FullName;
        var config = Path.Combine(dir, "BepInEx", "config", "TorreDex.cfg");
        Directory.CreateDirectory(Path.GetDirectoryName(config)!);
        // Only IncludeDuplicateTitles is written, as false; the other settings must be added with
        // their defaults when the plugin binds them.
        File.WriteAllText(config, "[Emotes]\nIncludeDuplicateTitles = false\n");
        // The program sets ConfigPath from its working directory, so running it in dir makes it
        // read and rewrite this config file; the fentato_rat_dance argument checks whether that
        // emote exists.
        var start = new ProcessStartInfo("dotnet", new[] { Path.Combine(AppContext.BaseDirectory, "Example.dll"), "fentato_rat_dance" })
        {
            WorkingDirectory = dir,
            RedirectStandardOutput = true,
        };

        using var example = Process.Start(start)!;
        // The output is read to the end before WaitForExit, so a full output pipe cannot block the
        // child process.
        var output = example.StandardOutput.ReadToEnd();
        example.WaitForExit();

        // With IncludeDuplicateTitles false, the count is expected to drop from 52 to 46 active
        // emotes, and fentato_rat_dance is expected to be among those left out.
        Assert.Contains("TorreDex ready with 46 active emotes.", output);
        Assert.Contains("fentato_rat_dance: no such emote", output);
        var saved = File.ReadAllText(config);
        Assert.Contains("IncludeDuplicateTitles = false", saved);
        foreach (var key in new[] { "UnlockAllByDefault", "PlayAudioWithoutBoombox", "EnableTraversalEmotes", "AddCustomCategoryTab" })
        {
            Assert.Contains($"{key} = true", saved);
        }
    }
}
