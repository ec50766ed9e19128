/*
 * Drives a shown SetupWindow through language change, slide paging and closing, and checks
 * PathTooLong's arithmetic.
 */
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

public sealed class WindowTests {
  [Fact] public void WindowOpensTranslatesTurnsSlidesAndCloses() {
    using(var window=new SetupWindow(Path.GetTempPath())) {
      window.Show(); Application.DoEvents();
      Label status=window.Controls.OfType<Label>().Single(l=>l.Text.Contains("Space needed")), page=window.Controls.OfType<Label>().Single(l=>l.Text=="1 / 3");
      Assert.Matches(@"\d+[.,]\d\d GiB",status.Text);
      // Index 1 switches the window to German, which the following checks read back.
      window.Controls.OfType<ComboBox>().Single().SelectedIndex=1;
      Assert.Contains("Benötigter Platz",status.Text);
      Assert.Single(window.Controls.OfType<Button>(),b=>b.Text=="Installieren");
      Assert.Contains(window.Controls.OfType<Slide>().Single().Controls.OfType<Label>(),l=>l.Text=="Das Spiel");
      window.Controls.OfType<Button>().Single(b=>b.Text=="›").PerformClick();
      Assert.Equal("2 / 3",page.Text);
      window.Controls.OfType<Button>().Single(b=>b.Text=="Schließen").PerformClick();
      Assert.False(window.Visible);
    }
  }
  [Fact] public void PathTooLongCountsTheLongerOfTargetAndWorkFolder() {
    string home=Path.Combine(Path.GetTempPath(),"wk"), stage=Path.Combine(home,"0123456789ab-7.wk");
    // The 17-character work folder name is longer than home/W, so the work folder decides. Its
    // length plus 1 plus the key is 259 here, under 260, and 260 with one more character.
    Assert.False(SetupPaths.PathTooLong(Path.Combine(home,"W"),new string('a',258-stage.Length)));
    Assert.True(SetupPaths.PathTooLong(Path.Combine(home,"W"),new string('a',259-stage.Length)));
    string target=Path.Combine(home,new string('W',40));
    // With 40 W characters the target is longer than the work folder, and target plus 1 plus the
    // key reaches exactly 260.
    Assert.True(SetupPaths.PathTooLong(target,new string('a',259-target.Length)));
  }
}
