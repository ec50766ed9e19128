/*
 * Checks Core's install guards, giving each test a fresh random temporary folder that Dispose
 * deletes with its contents.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Threading;
using Xunit;

public sealed class CoreTests : IDisposable {
  private readonly string home=Path.Combine(Path.GetTempPath(),Path.GetRandomFileName());
  public CoreTests() { Directory.CreateDirectory(home); }
  public void Dispose() { Directory.Delete(home,true); }
  [Fact] public void InstallRefusesAZipThatIsNotTheReleaseAndLeavesNothing() {
    string zip=Path.Combine(home,"Waifu-Kombat-Alpha-v0.1.174-2026-12-05.zip"), target=Path.Combine(home,"Waifustuff");
    // The only entry mimics the release layout, but the archive is not the release. Install must
    // refuse it and leave home holding nothing but the ZIP.
    using(var archive=ZipFile.Open(zip,ZipArchiveMode.Create)) archive.CreateEntry("Waifu-Kombat-Alpha-v0.1.174-2026-12-05/ALPHA-INHALT.json");
    var e=Assert.Throws<InvalidDataException>(()=>new Core(false,(p,m)=>{},CancellationToken.None).Install(zip,target));
    Assert.Contains("does not match the alpha release",e.Message);
    Assert.Equal(new[]{zip},Directory.GetFileSystemEntries(home));
  }
  [Fact] public void DestinationRefusesAnExistingFolderAndReturnsANewOneFull() {
    Assert.Throws<IOException>(()=>Core.Destination(home));
    // The x/.. part is normalised away, showing the returned path is full.
    Assert.Equal(Path.Combine(home,"Waifustuff"),Core.Destination(Path.Combine(home,"x","..","Waifustuff")));
  }
  [Fact] public void WorkFolderIsClearedOnlyByItsOwnerWhenItHoldsExpectedFiles() {
    // The work folder is expected beside target, named from the first 12 characters of its short
    // hash.
    var core=new Core(false,(p,m)=>{},CancellationToken.None); string target=Path.Combine(home,"Waifustuff"), prefix=Path.Combine(home,Core.ShortHash(target).Substring(0,12));
    var files=new HashSet<string>(StringComparer.OrdinalIgnoreCase){".wk-install-owner","Apps/game/a.txt"}; var dirs=new HashSet<string>(StringComparer.OrdinalIgnoreCase){"Apps","Apps/game"};
    string stage=core.ReserveStage(target,"me",files,dirs);
    Assert.Equal(prefix+".wk",stage);
    Directory.CreateDirectory(Path.Combine(stage,"Apps","game")); File.WriteAllText(Path.Combine(stage,"Apps","game","a.txt"),"a");
    Assert.False(Core.ClearOwnedStage(stage,"other",files,dirs));
    Assert.True(Core.ClearOwnedStage(stage,"me",files,dirs)); Assert.False(Directory.Exists(stage));
    // A file outside the expected sets blocks clearing. The next reservation therefore moves on to
    // the -1 name, and the first folder keeps its file.
    stage=core.ReserveStage(target,"me",files,dirs); File.WriteAllText(Path.Combine(stage,"unexpected.txt"),"x");
    Assert.False(Core.ClearOwnedStage(stage,"me",files,dirs));
    Assert.Equal(prefix+"-1.wk",core.ReserveStage(target,"me",files,dirs));
    Assert.True(File.Exists(Path.Combine(stage,"unexpected.txt")));
  }
  [Fact] public void RequireFreeRefusesTooLittleSpaceInTheChosenLanguage() {
    // Free space equal to the need passes; one byte short throws in German.
    Core.RequireFree(10,10,false);
    Assert.Equal("Zu wenig freier Speicher im Zielordner.",Assert.Throws<IOException>(()=>Core.RequireFree(9,10,true)).Message);
  }
}
