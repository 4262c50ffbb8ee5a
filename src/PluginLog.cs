/*
 * Holds fixed identifiers for the plugin as static members: a release number, dotted system-name
 * strings, a folder name and a release date.
 */
using System;

namespace MelveVo.Plugin.Marketplace.Amazon;

public static class PluginLog
{
    /// <summary>
    /// Being const, this value is copied into calling assemblies at compile time, so they must be
    /// rebuilt to see a change.
    /// </summary>
    public const int ReleaseVersion = 103;
    public static string SystemName => "fox.marketplace.integration.amazon";
    public static string SystemName2 => "fox.marketplace.integration.amazon";
    public static string SystemName3 => "fox.plugin.marketplace.amazon";
    public static string SystemName2All => "fox.marketplace.*";
    public static string Folder => "MelveVo.Plugin.Marketplace.Amazon";
    /// <summary>
    /// Each read builds a new DateTime whose Kind is Unspecified, with no time-zone information.
    /// </summary>
    public static DateTime NopCommerceReleaseDate => new(2025, 10, 20);
}
