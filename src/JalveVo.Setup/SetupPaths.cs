using System;
using System.IO;

internal static class SetupPaths {
  private const int MaxPath = 260;
  internal static string DefaultDirectory() { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Waifustuff"); }
  // key: a '/'-separated file of the ZIP; it lands under target, and first under Core.ReserveStage's work folder beside it (12 hex, at most "-7", ".wk").
  internal static bool PathTooLong(string target, string key) { string stage=Path.Combine(Path.GetDirectoryName(target), new string('0',12)+"-7.wk"); return Math.Max(target.Length, stage.Length)+1+key.Length>=MaxPath; }
}
