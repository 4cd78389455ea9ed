// The host's part: BepInEx starts the plugin, then the game makes its calls. Each argument is an
// emote name to unlock and show, such as fentato_psl.
using BepInEx;
using BepInEx.Bootstrap;
using TooManyEmotes;
using TooManyEmotes.Audio;
using TooManyEmotes.UI;

Paths.PluginPath = AppContext.BaseDirectory;
Paths.ConfigPath = Path.Combine(Directory.GetCurrentDirectory(), "BepInEx", "config");
Chainloader.Start();
EmoteMenu.InitializeUI();
SessionManager.ResetEmotesLocal();

foreach (var emoteName in args)
{
    if (!EmotesManager.allUnlockableEmotesDict.TryGetValue(emoteName, out var emote))
    {
        Console.WriteLine($"{emoteName}: no such emote");
        continue;
    }

    if (!SessionManager.IsEmoteUnlocked(emote))
    {
        SessionManager.UnlockEmoteLocal(emote);
    }

    Console.WriteLine($"{emote.displayName}: complementary {emote.complementary}, moves {emote.canMoveWhileEmoting}, " +
        $"boombox {emote.isBoomboxAudio}, audio {AudioManager.LoadAudioClip(emote.overrideAudioClipName)?.name ?? "none"}, " +
        $"loop audio {AudioManager.LoadAudioClip(emote.overrideAudioLoopClipName)?.name ?? "none"}");
}

EmoteMenu.OpenEmoteMenu();
for (var i = 0; i < EmoteMenu.emoteLoadoutUIElementsList.Count; i++)
{
    Console.WriteLine($"Tab {EmoteMenu.emoteLoadoutUIElementsList[i].loadoutName}: {EmoteMenu.emoteLoadouts[i].Count} emotes");
}
