/*
 * Handles reordering of the suites list, previewing the registry change plan and applying it to
 * the machine. Preview and Apply both call Sync before Machine.Plan(profile), so the plan reflects
 * what the form currently shows. Apply runs only after a confirmation and a chosen backup file
 * path.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace TlsWorkbench;

public partial class MainForm : Form
{
    void MoveSuite(int delta)
    {
        var actual = suites.SelectedIndex;
        // Out-of-range moves are ignored: with 3 items, moving index 2 by +1 targets 3 and
        // returns, as does having no selection (-1).
        if (actual < 0 || actual + delta < 0 || actual + delta >= suites.Items.Count) return;
        var item = suites.Items[actual];
        // The checked state is read before removal so it can be restored at the new position.
        var checkedValue = suites.GetItemChecked(actual);
        suites.Items.RemoveAt(actual);
        suites.Items.Insert(actual + delta, item);
        suites.SetItemChecked(actual + delta, checkedValue);
        suites.SelectedIndex = actual + delta;
        Dirty();
    }
    void Preview()
    {
        Sync();
        var changes = Machine.Plan(profile);
        using var form = new Form { Text = $"Plan de cambios del registro · {changes.Count} valores", Size = new Size(900, 600), BackColor = Color.FromArgb(247, 250, 247), Padding = new Padding(20), Font = Font, StartPosition = FormStartPosition.CenterParent };
        form.Controls.Add(new TextBox { Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Both, WordWrap = false, Dock = DockStyle.Fill, Font = new Font("Consolas", 10), BorderStyle = BorderStyle.None, BackColor = Color.White, ForeColor = Color.FromArgb(63, 70, 65), Text = RegFile.Render(changes) });
        form.ShowDialog(this);
    }
    void Apply()
    {
        Machine.EnsureWritePermission(); Sync();
        var changes = Machine.Plan(profile);
        if (MessageBox.Show(this, $"¿Deseas aplicar {changes.Count} valores del registro en este equipo?\nPrimero se creará un respaldo. Revisa el plan antes de continuar.", "Aplicar configuración TLS", MessageBoxButtons.YesNo, MessageBoxIcon.Warning) != DialogResult.Yes) return;
        // The suggested backup name is stamped with the current local time to the second.
        using var save = Save("Respaldo JSON|*.json", $"respaldo-tls-{DateTime.Now:yyyyMMdd-HHmmss}.json");
        // Cancelling this dialog aborts the apply, so nothing is written without a backup path.
        if (save.ShowDialog(this) != DialogResult.OK) return;
        Machine.Apply(profile, save.FileName);
        // The dirty flag is cleared only after Machine.Apply returns.
        dirty = false;
        status.Text = "Configuración aplicada · Respaldo guardado · Puede ser necesario reiniciar";
    }
    protected override void Dispose(bool disposing) { if (disposing && (components != null)) components.Dispose(); base.Dispose(disposing); }
}
