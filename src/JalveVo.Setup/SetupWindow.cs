/*
 * Shows a two-language setup window that collects a local ZIP path and an install folder, shows
 * the disk space needed and rotates a three-page slide show. Pressing Install first checks Windows
 * media support, which can stop the run or start a repair. It then opens the package and installs
 * it on a worker thread, with progress posted back to the UI thread. The running, finished and
 * repairing flags and the shared cancellation source decide what the Cancel button and closing the
 * window do. After success, the same Install button starts the launcher.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Forms = System.Windows.Forms;

internal sealed class SetupWindow : Form {
  internal const string DownloadUrl = "https://www.dropbox.com/scl/fi/DOWNLOAD_ID_PLACEHOLDER/Waifu-Kombat-Alpha-v0.1.174-2026-12-05.zip?rlkey=RLKEY_PLACEHOLDER&dl=1";
  private readonly Forms.ComboBox lang = new Forms.ComboBox();
  private readonly Forms.Label zipLabel = new Forms.Label();
  private readonly Forms.Label destinationLabel = new Forms.Label();
  private readonly Forms.Label status = new Forms.Label();
  private readonly Forms.Label intro = new Forms.Label();
  private readonly Forms.Label page = new Forms.Label();
  private readonly Forms.TextBox source = new Forms.TextBox();
  private readonly Forms.TextBox destination = new Forms.TextBox();
  private readonly Forms.Button browse = new Forms.Button();
  private readonly Forms.Button folder = new Forms.Button();
  private readonly Forms.Button install = new Forms.Button();
  private readonly Forms.Button cancel = new Forms.Button();
  private readonly Forms.Button prev = new Forms.Button();
  private readonly Forms.Button next = new Forms.Button();
  private readonly Forms.ProgressBar progress = new Forms.ProgressBar();
  private readonly Forms.CheckBox shortcut = new Forms.CheckBox();
  private readonly Slide slide = new Slide();
  private readonly Forms.Timer timer = new Forms.Timer();
  private CancellationTokenSource stop;
  private bool running;
  private bool finished;
  private bool repairing;
  private string zipDir;
  /// <summary>
  /// True only when the second list item is selected; T returns the German text then and the
  /// English text otherwise.
  /// </summary>
  private bool De { get { return lang.SelectedIndex == 1; } }
  private string T(string en, string de) { return De ? de : en; }
  private void Place(Forms.Control control, int x, int y, int w, int h) { Controls.Add(control); control.SetBounds(x, y, w, h); }
  internal SetupWindow(string baseDir) {
    zipDir = baseDir;
    // Scaling is against a 96 DPI design, so the fixed pixel bounds passed to Place below grow on
    // higher-DPI screens.
    AutoScaleMode = AutoScaleMode.Dpi; AutoScaleDimensions = new SizeF(96f, 96f);
    Text = "Waifu Kombat Alpha Setup"; StartPosition = Forms.FormStartPosition.CenterScreen; FormBorderStyle=System.Windows.Forms.FormBorderStyle.FixedDialog; MaximizeBox=false; ClientSize = new Size(780,586); Font=new Font("Segoe UI",10F); BackColor=Color.FromArgb(247,249,252);
    var title=new Forms.Label{Text="Waifu Kombat Alpha",Font=new Font("Segoe UI",20F,FontStyle.Bold),ForeColor=Color.FromArgb(36,43,65)};
    Place(title,22,12,505,47); Place(lang,620,21,137,32); lang.DropDownStyle=Forms.ComboBoxStyle.DropDownList; lang.Items.AddRange(new[]{"English","Deutsch"});
    Place(intro,25,60,733,43); Place(zipLabel,25,107,730,22); Place(source,25,132,600,30); Place(browse,635,130,120,31); Place(destinationLabel,25,169,730,22); Place(destination,25,193,600,30); Place(folder,635,191,120,31);
    Place(slide,25,241,404,254); Place(prev,25,501,43,27); Place(next,386,501,43,27); Place(page,130,502,195,25);
    prev.Text="‹"; next.Text="›"; page.TextAlign=ContentAlignment.MiddleCenter; Place(shortcut,453,246,302,58); shortcut.Checked=true;
    Place(status,453,320,304,132); Place(progress,453,462,302,22); Place(install,468,534,160,37); Place(cancel,637,534,118,37);
    install.BackColor=Color.FromArgb(49,70,106); install.ForeColor=Color.White; install.FlatStyle=Forms.FlatStyle.Flat;
    source.Text = Path.Combine(baseDir, "Waifu-Kombat-Alpha-v0.1.174-2026-12-05.zip"); destination.Text=SetupPaths.DefaultDirectory();
    // The space estimate is refreshed when the folder box loses focus, but only while idle and
    // before completion; the timer advances the slide every 9 seconds.
    lang.SelectedIndexChanged += delegate { Translate(); }; destination.Leave+=delegate{if(!running&&!finished)ShowSpace();}; prev.Click+=delegate{Change(-1);}; next.Click+=delegate{Change(1);}; timer.Interval=9000; timer.Tick+=delegate{Change(1);};
    browse.Click += delegate {
      // The folder of the chosen ZIP becomes the starting folder the next time the dialog opens.
      using(var dialog=new Forms.OpenFileDialog{Filter="ZIP (*.zip)|*.zip",InitialDirectory=zipDir})
        if(dialog.ShowDialog(this)==System.Windows.Forms.DialogResult.OK){source.Text=dialog.FileName;zipDir=Path.GetDirectoryName(dialog.FileName);} };
    folder.Click += delegate {
      // The picked folder is treated as a parent, so "Waifustuff" is appended to form the install
      // path.
      using(var dialog=new Forms.FolderBrowserDialog{Description=T("Choose the parent folder. Setup creates Waifustuff inside it.","Wähle den übergeordneten Ordner. Darin legt Setup Waifustuff an.")})
        if(dialog.ShowDialog(this)==System.Windows.Forms.DialogResult.OK) destination.Text=Path.Combine(dialog.SelectedPath,"Waifustuff"); };
    // After a finished install this button starts the launcher instead of installing again; while
    // busy it is disabled by Busy.
    install.Click += async delegate {
      if (finished) Launch(); else await BeginInstall();
    }; cancel.Click += delegate { if (running) { if(!repairing) stop.Cancel(); } else Close(); };
    // Closing during a run is refused and turned into a cancel request, except during the media
    // pack repair, which cannot be cancelled. Setting SelectedIndex last fires Translate once all
    // handlers and controls exist, which fills every caption.
    FormClosing+=delegate(object sender,FormClosingEventArgs e){if(running){e.Cancel=true;if(!repairing)stop.Cancel();}}; lang.SelectedIndex=0; AcceptButton=install;
  }
  private void Translate() {
    intro.Text=T("Install the game, launcher and Companion. Setup checks Windows media support and plays a character animation before finishing.","Installiert Spiel, Launcher und Companion. Setup prüft die Windows-Medienfunktionen und spielt vor Abschluss eine Charakteranimation ab.");
    zipLabel.Text=T("Local ZIP (optional — otherwise downloads from Dropbox)","Lokale ZIP (optional — sonst Download von Dropbox)"); destinationLabel.Text=T("Installation folder","Installationsordner");
    browse.Text=T("Select ZIP…","ZIP wählen…"); folder.Text=T("Browse…","Durchsuchen…");
    // Change(0) redraws the current slide in the new language without moving to another page.
    shortcut.Text=T("Add Waifu Kombat Alpha to my Start menu","Waifu Kombat Alpha zum Startmenü hinzufügen"); slide.German=De; Change(0);
    install.Text=T("Install","Installieren"); cancel.Text=T("Close","Schließen"); ShowSpace();
  }
  private void ShowSpace() {
    // If Core.Required rejects the path with ArgumentException, the estimate for an empty path is
    // used instead.
    long needed; try { needed=Core.Required(destination.Text); }catch(ArgumentException){ needed=Core.Required(""); }
    // When no local ZIP exists and a download URL is set, a fixed 3798074490 bytes plus 1 MiB is
    // added for the download. For example, 2147483648 bytes are shown as "2.00 GiB".
    if (!File.Exists(source.Text.Trim()) && !string.IsNullOrEmpty(DownloadUrl)) needed+=3798074490L+1024L*1024;
    status.Text=T("Space needed on the destination drive","Benötigter Platz auf dem Ziellaufwerk")+"\n"+(needed/1073741824.0).ToString("0.00")+" GiB\n\n"+
      ".NET Framework 4.8+   ✓";
  }
  /// <summary>
  /// The index wraps modulo 3: from page 3 forward goes to page 1, and from page 1 back gives
  /// (0-1+3)%3 = 2. Restarting a running timer gives a manual click a full 9 seconds.
  /// </summary>
  private void Change(int delta) { slide.Index=(slide.Index+delta+3)%3; slide.RefreshSlide(); page.Text=(slide.Index+1)+" / 3"; if(timer.Enabled){timer.Stop();timer.Start();} }
  /// <summary>
  /// Inputs stay disabled after a finished install, while Install is re-enabled so it can start the
  /// launcher.
  /// </summary>
  private void Busy(bool yes) { running=yes; lang.Enabled=browse.Enabled=folder.Enabled=source.Enabled=destination.Enabled=shortcut.Enabled=!yes && !finished; install.Enabled=!yes; cancel.Text=yes?T("Cancel","Abbrechen"):T("Close","Schließen"); if(yes)timer.Start(); else timer.Stop(); }
  /// <summary>
  /// Returns true only when no action is needed. Every other path returns false and pauses setup,
  /// and a failed pack install throws an IOException that BeginInstall reports.
  /// </summary>
  private async Task<bool> CheckMedia() {
    string detail=Media.Check(); Media.ActionNeeded action=Media.NextStep(detail, Media.Edition);
    if(action==Media.ActionNeeded.None)return true;
    if(action==Media.ActionNeeded.RepairWindows){
      string de="Windows Media Foundation konnte nicht starten. Companion benötigt die Medienfunktionen für die Wiedergabe. "+
        "Windows Update öffnen, um Windows zu prüfen oder zu reparieren? Danach Setup erneut starten.";
      if(Forms.MessageBox.Show(this,T("Windows Media Foundation could not start. Companion uses it for media playback. Open Windows Update to check or repair Windows, then run setup again?",de)+"\n\n"+detail,Text,
        MessageBoxButtons.YesNo,MessageBoxIcon.Exclamation)==System.Windows.Forms.DialogResult.Yes)
        Process.Start("ms-settings:windowsupdate");
      return false;
    }
    if(Forms.MessageBox.Show(this,T("This Windows N edition is missing working media components for Companion animations. Install Microsoft's Media Feature Pack now? Windows may ask for administrator approval and needs a restart afterwards.",
       "Dieser Windows-N-Ausgabe fehlen funktionierende Medienkomponenten für die Companion-Animationen. "+
       "Das Media Feature Pack von Microsoft jetzt installieren? Windows kann Administratorrechte anfordern und muss anschließend neu gestartet werden.")+"\n\n"+detail,
      Text,MessageBoxButtons.YesNo,MessageBoxIcon.Question)!=System.Windows.Forms.DialogResult.Yes)return false;
    // The repairing flag makes Cancel and window closing ignore the token, because the pack
    // install below is started without it; finally clears it again.
    repairing=true; cancel.Enabled=false; status.Text=T("Windows is installing the Media Feature Pack…","Windows installiert das Media Feature Pack…");
    try { int packExitCode=await Task.Run(delegate { return Media.InstallPack(); });
      // An exit code that does not call for a restart counts as failure and is shown as eight hex
      // digits, so 5 becomes "00000005".
      if(!Media.PackNeedsRestart(packExitCode))throw new IOException(T("Windows could not install the Media Feature Pack. Check Windows Update and Optional features. Windows code ",
        "Windows konnte das Media Feature Pack nicht installieren. Bitte Windows Update und Optionale Features prüfen. Windows-Code ")+packExitCode.ToString("X8"));
      // Even on success the game is not installed yet, because Windows needs a restart first.
      Forms.MessageBox.Show(this,T("Windows has accepted the media package. Restart Windows, then open this setup again to install the game and test animation playback.","Windows hat das Medienpaket angenommen. Starte Windows neu und öffne danach dieses Setup erneut, um das Spiel zu installieren und die Wiedergabe zu testen."),Text);
      return false;
    } finally { repairing=false; cancel.Enabled=true; }
  }
  private async Task BeginInstall() {
    // Values are read on the UI thread before the worker starts, so the worker never touches the
    // controls.
    string zip=source.Text.Trim(), target=destination.Text.Trim(); bool german=De;
    // A missing ZIP blocks only when no download URL is set; otherwise the path is still passed to
    // PackageSource.Open.
    if (!File.Exists(zip) && string.IsNullOrEmpty(DownloadUrl)) { Forms.MessageBox.Show(this,T("Select the downloaded alpha ZIP.","Bitte die heruntergeladene Alpha-ZIP auswählen."),Text); return; }
    if (!Path.IsPathRooted(target)) { Forms.MessageBox.Show(this,T("Enter a full destination path.","Bitte einen vollständigen Zielpfad angeben."),Text); return; }
    // Each run gets a new token source, which finally disposes and clears.
    stop=new CancellationTokenSource(); Busy(true);
    try {
      status.Text=T("Checking Windows media support…","Prüfe die Windows-Medienfunktionen…"); progress.Value=0;
      if (!await CheckMedia()) { status.Text=T("Setup paused before installing game files.","Setup wurde vor der Installation der Spieldateien angehalten."); return; }
      int last=-1; string previous=null;
      // Repeated reports with the same percent and message are dropped, so calling (40, "Copying")
      // twice posts one UI update. BeginInvoke is needed because the worker thread calls this.
      Action<int,string> update=delegate(int percent,string msg){ if(last==percent&&previous==msg)return; last=percent; previous=msg;
        BeginInvoke((Action)(delegate{progress.Value=percent;status.Text=msg+"…   "+percent+" %";})); };
      // The package is disposed on the worker thread once Install returns or throws.
      string result=await Task.Run(delegate {
        using(var package=PackageSource.Open(zip,target,german,update,stop.Token))
          return new Core(german,update,stop.Token).Install(package.FileName,target);
      });
      // Setting finished before the Busy(false) call in finally keeps the inputs locked. The full
      // path is stored because Shortcut and Launch use it.
      finished=true; progress.Value=100; destination.Text=Path.GetFullPath(target);
      // Only the text before the first comma of Install's result is shown.
      status.Text=T("Installation complete.","Installation abgeschlossen.")+"\n\n"+T("Windows media support   ✓","Windows-Medienfunktionen   ✓")+"\n"+T("Character playback verified","Charakterwiedergabe bestätigt")+"\n"+result.Split(',')[0];
      install.Text=T("Open launcher","Launcher öffnen");
      // A shortcut failure leaves the install in place and is only reported.
      if(shortcut.Checked)try{Shortcut(destination.Text);}catch(Exception e){Forms.MessageBox.Show(this,T("The game is installed. The Start menu shortcut could not be created.","Das Spiel ist installiert. Die Startmenü-Verknüpfung konnte nicht angelegt werden.")+"\n"+e.Message,Text);}
    } catch(OperationCanceledException) { status.Text=T("Installation cancelled.","Installation abgebrochen."); }
    catch(Exception e){ status.Text=T("Installation stopped.","Installation angehalten."); Forms.MessageBox.Show(this,e.Message,Text,MessageBoxButtons.OK,MessageBoxIcon.Exclamation); }
    finally { Busy(false); stop.Dispose(); stop=null; }
  }
  /// <summary>
  /// Creates or updates the Start menu Programs shortcut through the WScript.Shell COM object with
  /// late binding.
  /// </summary>
  private static void Shortcut(string target) {
    string link=Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Programs),"Waifu Kombat Alpha.lnk");
    Type shellType=Type.GetTypeFromProgID("WScript.Shell",true);
    dynamic shell=Activator.CreateInstance(shellType);
    // CreateShortcut loads an existing link of that name, so TargetPath holds its current target.
    dynamic s=shell.CreateShortcut(link);
    try {
      string exe=Path.Combine(target,"Runtimes","launcher","Waifustuff Launcher.exe");
      // A link with this name that points elsewhere is kept and an error is raised. A link with
      // the same target, compared case-insensitively, is overwritten.
      if(File.Exists(link)&&!string.Equals((string)s.TargetPath,exe,StringComparison.OrdinalIgnoreCase))
        throw new IOException("A shortcut with this name already exists.");
      // The icon is taken from index 0 of the launcher executable. finally releases both COM
      // objects even when the check above throws.
      s.TargetPath=exe; s.WorkingDirectory=target; s.IconLocation=exe+",0"; s.Save();
    } finally { Marshal.FinalReleaseComObject(s); Marshal.FinalReleaseComObject(shell); }
  }
  private void Launch() {
    // UseShellExecute is false so the child's environment can be edited before start.
    try { var start=new ProcessStartInfo(Path.Combine(destination.Text,"Runtimes","launcher","Waifustuff Launcher.exe")){WorkingDirectory=destination.Text,UseShellExecute=false};
      // These two Electron variables are removed from the environment copied from setup, so the
      // launcher does not inherit them.
      start.EnvironmentVariables.Remove("ELECTRON_RUN_AS_NODE"); start.EnvironmentVariables.Remove("ELECTRON_NO_ASAR");
      // The window closes only after the process has started; any failure is shown and setup stays
      // open.
      Process.Start(start); Close(); } catch(Exception e){Forms.MessageBox.Show(this,e.Message,Text);}
  }
}
