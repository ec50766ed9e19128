/*
 * Checks whether Windows can play the Companion's animations and applies a remedy if it cannot.
 * Check starts and stops Media Foundation and returns an empty string or an error text. NextStep
 * turns that text and the registry edition into an action, and InstallPack runs DISM elevated and
 * returns its exit code. Probe writes a hidden Electron page into a staged Companion, runs it, and
 * returns the playback line the page reports.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using Microsoft.Win32;

internal static class Media {
  internal enum ActionNeeded { None, RepairWindows, InstallPack }
  /// <summary>
  /// The Companion executable runs this as its entry script. It exits as soon as the page title
  /// starts with "ok," or "error," and prints that title as one stdout line.
  /// </summary>
  private const string ProbeScript = @"// Setup's playback probe: the Companion's Electron runtime opens the page hidden and prints the line it reports.
const {app,BrowserWindow}=require('electron'),path=require('path');
app.whenReady().then(()=>{const w=new BrowserWindow({show:false,webPreferences:{autoplayPolicy:'no-user-gesture-required'}});
  w.on('page-title-updated',(e,t)=>{if(/^(ok|error),/.test(t)){process.stdout.write(t+'\n');app.exit(0);}});
  w.loadFile(path.join(__dirname,'wk-setup-probe.html'));});
";
  /// <summary>
  /// The video src climbs four folders from Apps/companion/resources/app, so it points at
  /// wk-setup-idle.webm in the stage root. Success is reported only once currentTime passes 0,
  /// meaning playback actually advanced.
  /// </summary>
  private const string ProbePage = @"<!DOCTYPE html><meta charset=""utf-8""><video muted autoplay></video><script>
const v=document.querySelector('video');
v.onerror=()=>{document.title='error,'+(v.error?v.error.code+' '+v.error.message:'media');};
v.ontimeupdate=()=>{if(v.currentTime>0)document.title='ok,Aiko Sora idle animation '+v.videoWidth+'x'+v.videoHeight+','+v.currentTime;};
v.src='../../../../wk-setup-idle.webm';
</script>
";
  [DllImport("mfplat.dll")] private static extern int MFStartup(int version, int flags);
  [DllImport("mfplat.dll")] private static extern int MFShutdown();
  internal static string Check() {
    try { int hr=MFStartup(0x20070,0); if(hr<0)return "MFStartup 0x"+hr.ToString("X8"); MFShutdown(); return ""; }
    catch(DllNotFoundException e){ return e.Message; } catch(EntryPointNotFoundException e){ return e.Message; }
  }
  internal static string Edition { get { return Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows NT\CurrentVersion","EditionID",null) as string ?? ""; } }
  /// <summary>
  /// An empty detail means Media Foundation started, so nothing is needed. Otherwise an edition
  /// ending in an uppercase N, such as ProfessionalN, gets the pack. Any other edition, including
  /// an empty one, gets RepairWindows.
  /// </summary>
  internal static ActionNeeded NextStep(string detail, string edition) { return detail.Length==0?ActionNeeded.None:edition.EndsWith("N",StringComparison.Ordinal)?ActionNeeded.InstallPack:ActionNeeded.RepairWindows; }
  internal static int InstallPack() {
    using(var dism=Process.Start(new ProcessStartInfo("dism.exe","/Online /Add-Capability /CapabilityName:Media.MediaFeaturePack~~~~0.0.1.0 /NoRestart"){Verb="runas",UseShellExecute=true})) { dism.WaitForExit(); return dism.ExitCode; }
  }
  internal static bool PackNeedsRestart(int code) { return code==0||code==3010; }
  internal static string Probe(string stage, CancellationToken token, bool de) {
    Func<string,string,string> T=(en,ger)=>de?ger:en;
    string app=Path.Combine(stage,"Apps","companion","resources","app"), script=Path.Combine(app,"wk-setup-probe.cjs"), page=Path.Combine(app,"wk-setup-probe.html");
    try {
      File.WriteAllText(page,ProbePage); File.WriteAllText(script,ProbeScript);
      var start=new ProcessStartInfo(Path.Combine(stage,"Apps","companion","Waifustuff Companion.exe"),"\""+script+"\""){WorkingDirectory=app,UseShellExecute=false,RedirectStandardOutput=true,CreateNoWindow=true};
      // These are removed from the inherited environment because, with ELECTRON_RUN_AS_NODE set,
      // the executable runs as plain Node and require('electron') yields no app or BrowserWindow.
      start.EnvironmentVariables.Remove("ELECTRON_RUN_AS_NODE"); start.EnvironmentVariables.Remove("ELECTRON_NO_ASAR");
      using(var companion=Process.Start(start)) {
        var line=companion.StandardOutput.ReadLineAsync(); bool ended=false;
        // A timeout or cancellation leaves ended false, so a still-running Companion is killed
        // before the exception leaves. The outer finally removes both files in every case.
        try { ended=line.Wait(60000,token); } finally { if(!ended&&!companion.HasExited)companion.Kill(); }
        if(!ended)throw new IOException(T("Companion did not play the character animation within 60 seconds.","Der Companion hat die Charakteranimation nicht innerhalb von 60 Sekunden abgespielt."));
        if(line.Result==null||!line.Result.StartsWith("ok,",StringComparison.Ordinal))
          throw new IOException(T("Companion could not play the character animation.","Der Companion konnte die Charakteranimation nicht abspielen.")+"\n"+line.Result);
        return line.Result.Substring(3);
      }
    } finally { File.Delete(script); File.Delete(page); }
  }
}
