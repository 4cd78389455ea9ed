/*
 * Holds a fixed table of 53 emote definitions, each pairing a lookup key and a display name with
 * relative asset paths, a movement flag and a duplicate-name flag. FentatoEmoteDef is a positional
 * readonly record struct, so rows compare by value and cannot be changed after they are built. The
 * table is data only: FentatoEmoteCatalog has no methods, and All is its single member. Four rows
 * set LoopAnimPath and four set LoopAudioPath, with Dancin Domino and Lucid Dreams in both groups.
 */
namespace TorreDex;

/// <summary>
/// Describes one emote by file paths under assets/. Every row sets both primary paths, and the two
/// Loop paths are set independently of each other. Internet Yamero has a loop animation but no loop
/// audio. Za Lesami and PSL have loop audio but no loop animation. Dancin Domino and Lucid Dreams
/// have both.
/// </summary>
internal readonly record struct FentatoEmoteDef(
    string Key,
    string DisplayName,
    string PrimaryAnimPath,
    string? LoopAnimPath,
    string PrimaryAudioPath,
    string? LoopAudioPath,
    bool CanMove,
    bool IsDuplicateTitle);

/// <summary>
/// Keys are unique across the rows, but they do not always match the file names behind them:
/// monetochka plays assets/kazdij_raz.ogg, zagorami is shown as Za Lesami, and most rows with a
/// loop part name their files with _start and _loop suffixes while Internet Yamero uses
/// internet_yameroloop.anim, so a path cannot be rebuilt from a key. Gospodi Pomiluj, like Internet
/// Yamero, pairs a loop animation with a single audio file. Audio comes as .ogg, .mp3 and .wav, and
/// the extension varies even among the CanMove rows, where Dr Livsey uses .mp3 and Oiiaa Cat Moving
/// uses .ogg.
/// </summary>
internal static class FentatoEmoteCatalog
{
    /// <summary>
    /// Of the 53 rows, eight set CanMove and seven set IsDuplicateTitle. The CanMove rows are the
    /// runs, Starman, Stairs, Dr Livsey and Oiiaa Cat Moving, and the EnableTraversalEmotes
    /// description names four of them. Each of the seven duplicate rows, and no other row, ends its
    /// DisplayName with ' (Fentato)'. Keep that flag and that suffix in step when adding a row.
    /// </summary>
    internal static readonly FentatoEmoteDef[] All = new[]
    {
        new FentatoEmoteDef("monetochka", "Monetochka", "assets/monetochka.anim", null, "assets/kazdij_raz.ogg", null, false, false),
        new FentatoEmoteDef("raspiat", "Raspiat", "assets/raspiat.anim", null, "assets/raspiat.mp3", null, false, false),
        new FentatoEmoteDef("livsey", "Dr Livsey", "assets/livsey.anim", null, "assets/livsey.mp3", null, true, false),
        new FentatoEmoteDef("rat_dance", "Rat Dance (Fentato)", "assets/rat_dance.anim", null, "assets/rat_dance.mp3", null, false, true),
        new FentatoEmoteDef("t_rex", "T-Rex (Fentato)", "assets/t_rex.anim", null, "assets/t_rex.mp3", null, false, true),
        new FentatoEmoteDef("gaston", "Gaston, Ti Wizil!", "assets/gaston.anim", null, "assets/gaston.mp3", null, false, false),
        new FentatoEmoteDef("headlock", "Headlock", "assets/headlock.anim", null, "assets/headlock.mp3", null, false, false),
        new FentatoEmoteDef("laugh", "Laugh", "assets/laugh.anim", null, "assets/laugh.mp3", null, false, false),
        new FentatoEmoteDef("number", "Number", "assets/number.anim", null, "assets/number.mp3", null, false, false),
        new FentatoEmoteDef("bolnownoge", "Bolno W Noge", "assets/bolnownoge.anim", null, "assets/bolnownoge.mp3", null, false, false),
        new FentatoEmoteDef("fast_run", "Fast Run", "assets/fast_run.anim", null, "assets/fast_run.mp3", null, true, false),
        new FentatoEmoteDef("fnaf_run", "Fnaf Run", "assets/fnaf_run.anim", null, "assets/fnaf_run.mp3", null, true, false),
        new FentatoEmoteDef("naruto_run", "Naruto Run", "assets/naruto_run.anim", null, "assets/naruto_run.mp3", null, true, false),
        new FentatoEmoteDef("weird_run", "Weird Run", "assets/weird_run.anim", null, "assets/weird_run.mp3", null, true, false),
        new FentatoEmoteDef("poshel", "Poshel", "assets/poshel.anim", null, "assets/poshel.mp3", null, false, false),
        new FentatoEmoteDef("starman", "Starman", "assets/starman.anim", null, "assets/starman.mp3", null, true, false),
        new FentatoEmoteDef("vmeste_my", "Vmeste My", "assets/vmeste_my.anim", null, "assets/vmeste_my.mp3", null, false, false),
        new FentatoEmoteDef("brooklin_blood", "Brooklin Blood", "assets/brooklin_blood.anim", null, "assets/brooklin_blood.mp3", null, false, false),
        new FentatoEmoteDef("internet_yamero", "Internet Yamero", "assets/internet_yamero.anim", "assets/internet_yameroloop.anim", "assets/internet_yamero.mp3", null, false, false),
        new FentatoEmoteDef("oiiaa", "Oiiaa Cat", "assets/oiiaa.anim", null, "assets/oiiaa.mp3", null, false, false),
        new FentatoEmoteDef("oiiaa_moving", "Oiiaa Cat Moving", "assets/oiiaa_moving.anim", null, "assets/oiiaa_moving.ogg", null, true, false),
        new FentatoEmoteDef("silly_dance", "Silly Dance", "assets/silly_dance.anim", null, "assets/silly_dance.ogg", null, false, false),
        new FentatoEmoteDef("bara_bere", "Bara Bere", "assets/bara_bere.anim", null, "assets/bara_bere.mp3", null, false, false),
        new FentatoEmoteDef("gospodi", "Gospodi Pomiluj", "assets/gospodi_start.anim", "assets/gospodi_loop.anim", "assets/gospodi_pomiluj.mp3", null, false, false),
        new FentatoEmoteDef("laggy_bear", "Laggy Bear", "assets/laggy_bear.anim", null, "assets/laggy_bear.ogg", null, false, false),
        new FentatoEmoteDef("lifecouldbe_dream", "Life Could Be Dream", "assets/lifecouldbe_dream.anim", null, "assets/lifecouldbe_dream.mp3", null, false, false),
        new FentatoEmoteDef("phone_call", "Phone Call", "assets/phone_call.anim", null, "assets/phone_call.mp3", null, false, false),
        new FentatoEmoteDef("piano_playing", "Piano Playing", "assets/piano_playing.anim", null, "assets/piano_playing.mp3", null, false, false),
        new FentatoEmoteDef("stairs", "Stairs", "assets/stairs.anim", null, "assets/stairs.mp3", null, true, false),
        new FentatoEmoteDef("thank_you", "Thank You", "assets/thank_you.anim", null, "assets/thank_you.mp3", null, false, false),
        new FentatoEmoteDef("zagorami", "Za Lesami", "assets/zagorami.anim", null, "assets/zagorami_start.mp3", "assets/zagorami_loop.mp3", false, false),
        new FentatoEmoteDef("kchertu_lubov", "K Chertu Lubov", "assets/kchertu_lubov.anim", null, "assets/kchertu_lubov.mp3", null, false, false),
        new FentatoEmoteDef("psl", "PSL", "assets/psl.anim", null, "assets/psl_start.ogg", "assets/psl_loop.ogg", false, false),
        new FentatoEmoteDef("domino", "Dancin Domino (Fentato)", "assets/domino_start.anim", "assets/domino_loop.anim", "assets/domino_start.wav", "assets/domino_loop.wav", false, true),
        new FentatoEmoteDef("dare", "Dare", "assets/dare.anim", null, "assets/dare.mp3", null, false, false),
        new FentatoEmoteDef("blue_shirtguy", "Blue Shirt Guy", "assets/blue_shirtguy.anim", null, "assets/blue_shirtguy.wav", null, false, false),
        new FentatoEmoteDef("back_on74", "Back On 74", "assets/back_on74.anim", null, "assets/back_on74.wav", null, false, false),
        new FentatoEmoteDef("get_lucky", "Get Lucky", "assets/get_lucky.anim", null, "assets/get_lucky.wav", null, false, false),
        new FentatoEmoteDef("moonlight", "Moonlight", "assets/moonlight.anim", null, "assets/moonlight.wav", null, false, false),
        new FentatoEmoteDef("whachu_want", "What You Want (Fentato)", "assets/whachu_want.anim", null, "assets/whachu_want.wav", null, false, true),
        new FentatoEmoteDef("firework", "Firework (Fentato)", "assets/firework.anim", null, "assets/firework.ogg", null, false, true),
        new FentatoEmoteDef("kehlani", "Kehlani (Fentato)", "assets/kehlani.anim", null, "assets/kehlani.ogg", null, false, true),
        new FentatoEmoteDef("shuffle", "Hardstyle Shuffle", "assets/shuffle.anim", null, "assets/shuffle.mp3", null, false, false),
        new FentatoEmoteDef("67", "67", "assets/67.anim", null, "assets/67.mp3", null, false, false),
        new FentatoEmoteDef("lucid", "Lucid Dreams (Fentato)", "assets/lucid_start.anim", "assets/lucid_loop.anim", "assets/lucid_start.wav", "assets/lucid_loop.wav", false, true),
        new FentatoEmoteDef("nizmoo", "Nizmoo", "assets/nizmoo.anim", null, "assets/nizmoo.mp3", null, false, false),
        new FentatoEmoteDef("jajca", "Jajca", "assets/inthened_jajca.anim", null, "assets/intheend_jajca.mp3", null, false, false),
        new FentatoEmoteDef("invincible", "Invincible Edit", "assets/invincible.anim", null, "assets/invincible.mp3", null, false, false),
        new FentatoEmoteDef("get_away", "Get Away", "assets/get_away.anim", null, "assets/get_away.mp3", null, false, false),
        new FentatoEmoteDef("fruity20", "Fruity", "assets/fruity20.anim", null, "assets/fruity20.mp3", null, false, false),
        new FentatoEmoteDef("stakillaz", "Stakillaz", "assets/stakillaz.anim", null, "assets/stakillaz.mp3", null, false, false),
        new FentatoEmoteDef("na_grani", "Na Grani", "assets/na_grani.anim", null, "assets/na_grani.mp3", null, false, false),
        new FentatoEmoteDef("xonada", "Montagem Xonada", "assets/xonada.anim", null, "assets/xonada.mp3", null, false, false),
    };
}
