// Stand-in for the PatchAll(Type) overload of the host's own Harmony build, which Lib.Harmony lacks.
using System;

namespace HarmonyLib;

public static class HarmonyExtensions
{
    /// <summary>Applies the patches of one patch class.</summary>
    public static void PatchAll(this Harmony harmony, Type type) => harmony.CreateClassProcessor(type).Patch();
}
