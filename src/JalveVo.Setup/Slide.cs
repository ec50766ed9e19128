/*
 * Draws one of three introduction slides, with a heading and a line of text, in English or German.
 */
using System.Drawing;
using System.Windows.Forms;

internal sealed class Slide : Panel {
  /// <summary>
  /// Each row holds the English heading, English line, German heading and German line. RefreshSlide
  /// reads from offset 0 or 2.
  /// </summary>
  private static readonly string[][] Texts = {
    new[]{"The game","Waifu Kombat Alpha with its fighters and their character animations.","Das Spiel","Waifu Kombat Alpha mit seinen Kämpferinnen und ihren Charakteranimationen."},
    new[]{"The launcher","Starts Waifu Kombat Alpha, also from your Start menu.","Der Launcher","Startet Waifu Kombat Alpha, auch aus deinem Startmenü."},
    new[]{"The Companion","Plays your characters' animations with Windows media support.","Der Companion","Spielt die Animationen deiner Charaktere mit den Windows-Medienfunktionen ab."}};
  private readonly Label heading = new Label{Font=new Font("Segoe UI",18F,FontStyle.Bold),ForeColor=Color.White,BackColor=Color.Transparent};
  private readonly Label line = new Label{Font=new Font("Segoe UI",11F),ForeColor=Color.FromArgb(247,249,252),BackColor=Color.Transparent};
  internal int Index { get; set; }
  internal bool German { get; set; }
  internal Slide() { BackColor=Color.FromArgb(49,70,106); Controls.Add(heading); Controls.Add(line); heading.SetBounds(24,70,356,40); line.SetBounds(24,118,356,80); }
  /// <summary>
  /// Index must be 0 to 2. Setting Index or German changes nothing on screen until this is called.
  /// </summary>
  internal void RefreshSlide() { int o=German?2:0; heading.Text=Texts[Index][o]; line.Text=Texts[Index][o+1]; }
}
