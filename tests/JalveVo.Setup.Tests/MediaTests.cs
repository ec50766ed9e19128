/*
 * Covers Media's decision rules and Probe's launch, result parsing and cleanup with a scripted
 * executable in place of the Companion.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Xunit;

public sealed class MediaTests {
  [Fact] public void NextStepAndPackRestartRules() {
    Assert.Equal(Media.ActionNeeded.None,Media.NextStep("","ProfessionalN"));
    Assert.Equal(Media.ActionNeeded.InstallPack,Media.NextStep("0xC00D36E3","ProfessionalN"));
    Assert.Equal(Media.ActionNeeded.RepairWindows,Media.NextStep("0xC00D36E3","Education"));
    Assert.Equal(Media.ActionNeeded.RepairWindows,Media.NextStep("Unable to load DLL 'mfplat.dll'",""));
    Assert.True(Media.PackNeedsRestart(0)); Assert.True(Media.PackNeedsRestart(3010)); Assert.False(Media.PackNeedsRestart(unchecked((int)0x800F0954)));
  }
  // A stand-in Companion: a script that checks the probe script it is given and prints the line that the page would report.
  private static string Stage(string line) {
    string stage=Path.Combine(Path.GetTempPath(),Path.GetRandomFileName()), app=Path.Combine(stage,"Apps","companion","resources","app"), exe=Path.Combine(stage,"Apps","companion","Waifustuff Companion.exe");
    Directory.CreateDirectory(app);
    // The script prints only if the probe script argument and the page beside it exist and
    // ELECTRON_RUN_AS_NODE is empty. Since the test sets that variable first, a pass shows Probe
    // wrote both files and stripped it.
    File.WriteAllText(exe,"#!/bin/sh\ntest -f \"$1\" && test -f \"$(dirname \"$1\")/wk-setup-probe.html\" && test -z \"$ELECTRON_RUN_AS_NODE\" && echo '"+line+"'\n");
    // The executable is a shell script, so this needs /bin/sh and chmod.
    Process.Start("chmod","+x \""+exe+"\"").WaitForExit();
    return stage;
  }
  [Fact] public void ProbeReturnsThePlaybackLineAndRemovesItsFiles() {
    Environment.SetEnvironmentVariable("ELECTRON_RUN_AS_NODE","1");
    string stage=Stage("ok,Aiko Sora idle animation 512x512,0.4");
    try {
      Assert.Equal("Aiko Sora idle animation 512x512,0.4",Media.Probe(stage,CancellationToken.None,false));
      // Probe must leave the app folder empty after success.
      Assert.Empty(Directory.GetFiles(Path.Combine(stage,"Apps","companion","resources","app")));
    } finally { Directory.Delete(stage,true); }
    stage=Stage("error,4 MEDIA_ERR_SRC_NOT_SUPPORTED");
    // The reported error line must appear in the exception text.
    try { Assert.Contains("error,4",Assert.Throws<IOException>(()=>Media.Probe(stage,CancellationToken.None,false)).Message); }
    finally { Directory.Delete(stage,true); }
  }
}
