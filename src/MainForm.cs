/*
 * Stages TLS-related machine settings in a Profile and moves them between the on-screen controls,
 * template and backup files, registry export files and the local machine. LoadProfile fills the
 * two setting grids, the five check lists and the suite list from a Profile while the loading flag
 * is set, so change handlers don't count the fill as an edit. Sync copies grid cells, text boxes
 * and checked suites back into that same Profile before a template is saved or a registry file is
 * exported. Most buttons share ActionButton_Click, which dispatches on the control's Name inside
 * RunAction so any exception becomes an error dialog. The dirty flag is set by edits and cleared
 * by loads and saves, and Discard uses it to ask before replacing the profile or closing.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
namespace TlsWorkbench
{
    public partial class MainForm : Form
    {
        /// <summary>
        /// The staged profile. LoadProfile replaces it whole; grid edits reach it only when Sync
        /// runs.
        /// </summary>
        private Profile profile;
        /// <summary>
        /// True while staged edits have not been written to a template; Discard reads it before
        /// anything replaces the profile.
        /// </summary>
        private bool dirty;
        private IContainer components;
        private TableLayoutPanel mainLayout;
        private TableLayoutPanel headerLayout;
        private PictureBox brandLogo;
        private PictureBox aboutLogo;
        private TableLayoutPanel protocolGroups;
        private Label protocolLegend;
        private CheckedListBox serverProtocolsList;
        private CheckedListBox clientProtocolsList;
        private CheckedListBox ciphersList;
        private CheckedListBox hashesList;
        private CheckedListBox keyExchangesList;
        private Label titleLabel;
        private TabControl tabs;
        private TabPage schannelTab;
        private TabPage advancedTab;
        private TabPage suitesTab;
        private TabPage templatesTab;
        private TabPage sitesTab;
        private TabPage scannerTab;
        private TabPage aboutTab;
        private TabPage helpTab;
        private TableLayoutPanel helpLayout;
        private Label helpSummary;
        private TextBox helpSearch;
        private TableLayoutPanel helpColumns;
        private ListBox helpTopics;
        private RichTextBox helpText;
        private DataGridView settings;
        private DataGridViewTextBoxColumn settingsGroupColumn;
        private DataGridViewTextBoxColumn settingsSettingColumn;
        private DataGridViewTextBoxColumn settingsValueColumn;
        private DataGridView advanced;
        private DataGridViewTextBoxColumn advancedGroupColumn;
        private DataGridViewTextBoxColumn advancedSettingColumn;
        private DataGridViewTextBoxColumn advancedValueColumn;
        private TableLayoutPanel suiteLayout;
        private CheckBox suiteDefault;
        private CheckedListBox suites;
        private FlowLayoutPanel suiteActions;
        private TextBox suiteText;
        private Button addSuiteButton;
        private Button removeSuiteButton;
        private Button upSuiteButton;
        private Button downSuiteButton;
        private TableLayoutPanel templateLayout;
        private Label nameLabel;
        private Label authorLabel;
        private Label descriptionLabel;
        private Label encodingLabel;
        private Label osLabel;
        private Label presetLabel;
        private Label filesLabel;
        private Label folderLabel;
        private TextBox profileName;
        private TextBox author;
        private TextBox description;
        private CheckBox overrideEnabled;
        private ComboBox templateOs;
        private FlowLayoutPanel presetActions;
        private Button defaultPresetButton;
        private Button bestPresetButton;
        private Button strictPresetButton;
        private Button pci32PresetButton;
        private Button fips140PresetButton;
        private FlowLayoutPanel templateFileActions;
        private Button loadTemplateButton;
        private Button saveTemplateButton;
        private Label historicalLabel;
        private FlowLayoutPanel discoveryActions;
        private ComboBox discovered;
        private Button refreshTemplatesButton;
        private Button loadDiscoveredButton;
        private TableLayoutPanel sitesLayout;
        private FlowLayoutPanel siteActions;
        private Button refreshSitesButton;
        private ListBox sites;
        private TableLayoutPanel scannerLayout;
        private TableLayoutPanel scannerInputs;
        private Label scannerDomainLabel;
        private Label scannerEmailLabel;
        private TextBox scannerEmail;
        private CheckBox scanPermission;
        private CheckBox forceNewScan;
        private FlowLayoutPanel scannerActions;
        private Button checkServiceButton;
        private Button startScanButton;
        private Button cancelScanButton;
        private Button importScanButton;
        private Label scannerStatus;
        private TableLayoutPanel scannerResults;
        private Label providerMessagesLabel;
        private RichTextBox providerMessages;
        private Label scannerReportLabel;
        private RichTextBox scannerReport;
        private Label scannerDescription;
        private TextBox domain;
        private Button openScannerButton;
        private TableLayoutPanel aboutLayout;
        private RichTextBox aboutDescription;
        private FlowLayoutPanel restartActions;
        private Button restartButton;
        private FlowLayoutPanel mainActions;
        private Button readMachineButton;
        private Button backupButton;
        private Button previewButton;
        private Button exportButton;
        private Button applyButton;
        private Button restoreButton;
        private Label status;
        private SslLabsClient? sslLabsClient;
        private CancellationTokenSource? scannerCancellation;
        private SslLabsInfo? scannerInfo;
        private DateTimeOffset scannerInfoTime;
        private string scannerInfoEmail = "";
        private bool scannerBusy;
        /// <summary>
        /// Starts true so events raised by InitializeComponent and the first LoadProfile don't call
        /// Dirty; LoadProfile sets it to false as its last step.
        /// </summary>
        private bool loading = true;
        /// <summary>
        /// Checks both values because DesignMode is not yet set while a constructor runs, whereas
        /// LicenseManager.UsageMode already reports design time there.
        /// </summary>
        private bool IsDesignSession => LicenseManager.UsageMode == LicenseUsageMode.Designtime || DesignMode;
        /// <summary>Creates the application window.</summary>
        public MainForm()
        {
            InitializeComponent();
            // In the designer only the layout is built; help, profile loading and template
            // discovery are skipped.
            if (IsDesignSession)
            {
                return;
            }
            // Mono's RichTextBox resets its formatting when its handle is created, which would drop
            // the bold heading of the first topic, so the handle is created before any topic shows.
            _ = helpText.Handle;
            InitializeHelp();
            // Defaults the OS choice only when none is selected; presets and imports receive this
            // value.
            if (templateOs.SelectedIndex < 0) templateOs.SelectedItem = "Windows2016";
            // LoadProfile also clears loading and dirty, so the form opens with no pending edits.
            profile = Profile.Empty(); LoadProfile(profile, "Listo · Los cambios se preparan sin modificar el equipo");
            // Only IO and access errors from the folder scan are caught and shown in the status
            // line; any other exception leaves the constructor.
            try { DiscoverTemplates(); }
            catch (System.IO.IOException exception) { status.Text = "Búsqueda de plantillas: " + UiText.Error(exception); }
            catch (UnauthorizedAccessException exception) { status.Text = "Búsqueda de plantillas: " + UiText.Error(exception); }
        }

        private void titleLabel_Click(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Rebuilds the topic list from the current search text. Setting a selection raises
        /// HelpTopics_SelectedIndexChanged, which renders that topic; when nothing matches, no
        /// selection event fires, so the message is written directly.
        /// </summary>
        private void InitializeHelp()
        {
            // Captured before Clear, which drops the selection. Items.Contains uses Equals, so the
            // topic is kept only if an equal item comes back from the search.
            HelpTopic? current = helpTopics.SelectedItem as HelpTopic;
            helpTopics.BeginUpdate();
            try
            {
                helpTopics.Items.Clear();
                foreach (HelpTopic topic in HelpContent.Search(helpSearch.Text))
                {
                    helpTopics.Items.Add(topic);
                }
                if (current is not null && helpTopics.Items.Contains(current))
                {
                    helpTopics.SelectedItem = current;
                }
                else if (helpTopics.Items.Count > 0)
                {
                    helpTopics.SelectedIndex = 0;
                }
                else
                {
                    helpText.Text = "No hay temas que coincidan. Prueba con otra palabra o borra la búsqueda para ver toda la ayuda.";
                }
            }
            finally
            {
                // In finally so list redrawing resumes even if the search throws.
                helpTopics.EndUpdate();
            }
        }

        private void HelpSearch_TextChanged(object? sender, EventArgs e)
        {
            if (!IsDesignSession)
            {
                InitializeHelp();
            }
        }

        private void HelpTopics_SelectedIndexChanged(object? sender, EventArgs e)
        {
            if (IsDesignSession || helpTopics.SelectedItem is not HelpTopic topic)
            {
                return;
            }
            // Shows the title, a blank line, then the body. The whole text is reset to the base
            // font first, so the bold heading from an earlier topic doesn't carry over, and then
            // only the title's characters are made bold at 11 pt. The heading font is not disposed
            // here: Mono's RichTextBox keeps drawing with the Font object it is given.
            helpText.Text = topic.Title + Environment.NewLine + Environment.NewLine + topic.Body;
            helpText.SelectAll();
            helpText.SelectionFont = helpText.Font;
            helpText.Select(0, topic.Title.Length);
            Font heading = new(helpText.Font.FontFamily, 11f, FontStyle.Bold);
            helpText.SelectionFont = heading;
            // Collapsing the selection to the start and scrolling to the caret leaves the view at
            // the top of the topic.
            helpText.Select(0, 0);
            helpText.ScrollToCaret();
        }

        /// <summary>
        /// Shared click handler. Dispatch is by the control's Name string, so a renamed button no
        /// longer matches any case, and with no default branch an unmatched name does nothing.
        /// </summary>
        private void ActionButton_Click(object? sender, EventArgs e)
        {
            if (IsDesignSession)
            {
                return;
            }
            RunAction(() =>
            {
                switch (((Control)sender!).Name)
                {
                    case "addSuiteButton":
                        // Throwing here lets RunAction show the message as an error dialog. The
                        // trimmed name is added checked, whether or not the list already holds it.
                        if (string.IsNullOrWhiteSpace(suiteText.Text))
                        {
                            throw new System.ArgumentException("Escribe el nombre de un conjunto de cifrado.");
                        }
                        suites.Items.Add(suiteText.Text.Trim(), true); suiteText.Clear(); Dirty();
                        break;
                    case "removeSuiteButton":
                        // With no selected suite, nothing is removed and the dirty flag is
                        // unchanged.
                        if (suites.SelectedIndex >= 0) { suites.Items.RemoveAt(suites.SelectedIndex); Dirty(); }
                        break;
                    case "upSuiteButton": MoveSuite(-1); break;
                    case "downSuiteButton": MoveSuite(1); break;
                    case "loadTemplateButton": LoadTemplate(); break;
                    case "saveTemplateButton": SaveTemplate(); break;
                    case "refreshTemplatesButton": DiscoverTemplates(); break;
                    case "loadDiscoveredButton":
                        // The pattern both checks that a file is selected and binds its full path.
                        if (discovered.SelectedItem is not string file) throw new System.InvalidOperationException("No se ha seleccionado una plantilla .ictpl en la carpeta de trabajo.");
                        // Declining the discard prompt leaves the current profile as it is.
                        if (!Discard()) break;
                        LoadProfile(Profile.Import(file, profile, (string?)templateOs.SelectedItem), "Plantilla de la carpeta de trabajo cargada");
                        break;
                    case "refreshSitesButton":
                        // Items are shown through their ToString text, and the status line reports
                        // how many were found.
                        sites.Items.Clear(); sites.Items.AddRange(Machine.Sites().Cast<object>().ToArray());
                        status.Text = $"Se encontraron {sites.Items.Count} enlaces HTTPS de IIS";
                        break;
                    case "openScannerButton": OpenScanner(); break;
                    case "restartButton":
                        if (!Discard()) break;
                        // The discard prompt comes first, then a separate reboot confirmation;
                        // either one can stop the reboot.
                        if (MessageBox.Show(this, "¿Deseas reiniciar este equipo inmediatamente? Guarda y cierra antes tus otros trabajos.", "Reiniciar Windows", MessageBoxButtons.YesNo, MessageBoxIcon.Warning) == DialogResult.Yes)
                        {
                            Machine.Reboot();
                        }
                        break;
                    case "readMachineButton":
                        if (!Discard()) break;
                        LoadProfile(Machine.Read(), "Configuración del equipo leída");
                        break;
                    case "backupButton": Backup(); break;
                    case "previewButton": Preview(); break;
                    case "exportButton": ExportRegistry(); break;
                    case "applyButton": Apply(); break;
                    case "restoreButton": Restore(); break;
                }
            });
        }

        /// <summary>
        /// The button's Tag holds the preset id. LoadProfile clears dirty, so it is set again
        /// afterwards: an unsaved preset then triggers the discard prompt, while the status line
        /// keeps the load message.
        /// </summary>
        private void Preset_Click(object? sender, EventArgs e) => RunAction(() =>
        {
            if (IsDesignSession || !Discard()) return;
            string id = (string)((Button)sender!).Tag!;
            LoadProfile(Profile.Preset(id, (string?)templateOs.SelectedItem), "Perfil histórico de 2020 preparado: " + UiText.Preset(id));
            dirty = true;
        });

        /// <summary>
        /// Catches every exception so a failing action never escapes an event handler. Any work
        /// done before the throw stays done; only the status line and a modal dialog report the
        /// failure.
        /// </summary>
        private void RunAction(Action action)
        {
            try { action(); }
            catch (Exception exception)
            {
                status.Text = "No se pudo completar la operación";
                MessageBox.Show(this, UiText.Error(exception), "zenteTo Protege", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Both handlers skip the events raised while LoadProfile is filling controls.
        /// </summary>
        private void StagedEdit(object? sender, EventArgs e) { if (!loading) Dirty(); }
        private void Grid_CellValueChanged(object? sender, DataGridViewCellEventArgs e) { if (!loading) Dirty(); }
        /// <summary>
        /// Clearing ThrowException stops the grid from raising its own error for a bad value; the
        /// problem is reported in the status line only.
        /// </summary>
        private void Grid_DataError(object? sender, DataGridViewDataErrorEventArgs e) { e.ThrowException = false; status.Text = "El valor de configuración no es válido"; }
        /// <summary>
        /// Owner-draws list items. The guard skips the draw calls that have no valid item index.
        /// The text rectangle is widened to HorizontalExtent when that is larger: for example,
        /// bounds 300 wide with an extent of 500 give a 500-wide rectangle, so long text is not cut
        /// off at the visible edge. NoPrefix shows '&amp;' literally instead of as a mnemonic.
        /// </summary>
        private void BrandList_DrawItem(object? sender, DrawItemEventArgs e)
        {
            if (sender is not ListBox list || e.Index < 0 || e.Index >= list.Items.Count) return;
            using SolidBrush background = new((e.State & DrawItemState.Selected) != 0 ? Color.FromArgb(210, 227, 214) : Color.White);
            e.Graphics!.FillRectangle(background, e.Bounds);
            TextRenderer.DrawText(e.Graphics, list.GetItemText(list.Items[e.Index]), e.Font, new Rectangle(e.Bounds.X + 4, e.Bounds.Y, Math.Max(e.Bounds.Width - 4, list.HorizontalExtent), e.Bounds.Height), Color.FromArgb(63, 70, 65), TextFormatFlags.Left | TextFormatFlags.VerticalCenter | TextFormatFlags.SingleLine | TextFormatFlags.NoPrefix);
            e.DrawFocusRectangle();
        }

        /// <summary>
        /// Owner-draws tab headers, shading the selected one and drawing focus 4 px inside the
        /// header bounds.
        /// </summary>
        private void Tabs_DrawItem(object? sender, DrawItemEventArgs e)
        {
            using (SolidBrush background = new(e.Index == tabs.SelectedIndex ? Color.FromArgb(210, 227, 214) : Color.FromArgb(240, 245, 241)))
            {
                e.Graphics!.FillRectangle(background, e.Bounds);
                TextRenderer.DrawText(e.Graphics, tabs.TabPages[e.Index].Text, e.Font, e.Bounds, Color.FromArgb(63, 70, 65), TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter | TextFormatFlags.SingleLine);
                if ((e.State & DrawItemState.Focus) != 0)
                {
                    ControlPaint.DrawFocusRectangle(e.Graphics, Rectangle.Inflate(e.Bounds, -4, -4));
                }
            }
        }

        private void AboutLayout_Resize(object? sender, EventArgs e)
        {
            // Centres a content column at most 1000 px wide. A 1400 px client gives (1400-1000)/2
            // = 200 px per side; a 900 px client gives -50, which is raised to the 20 px minimum.
            int horizontalMargin = Math.Max(20, (aboutLayout.ClientSize.Width - 1000) / 2);
            Padding padding = new(horizontalMargin, 20, horizontalMargin, 12);
            // Assigning only on change avoids a relayout when the padding is already correct.
            if (aboutLayout.Padding != padding)
            {
                aboutLayout.Padding = padding;
            }
        }

        /// <summary>
        /// The callers own these dialogs and dispose them with using.
        /// </summary>
        private static OpenFileDialog Open(string filter) => new() { Filter = filter, CheckFileExists = true };
        private static SaveFileDialog Save(string filter, string file) => new() { Filter = filter, FileName = file, OverwritePrompt = true };

        private void Dirty() { dirty = true; status.Text = "Cambios pendientes · La configuración del equipo no se ha modificado"; }
        /// <summary>
        /// Returns true without asking when nothing is pending; otherwise it returns true only if
        /// the user answers Yes.
        /// </summary>
        private bool Discard() => !dirty || MessageBox.Show(this, "¿Deseas descartar los cambios pendientes? Guarda antes una plantilla si quieres conservarlos.", "Cambios sin guardar", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes;

        /// <summary>
        /// Lists *.ictpl files in the process's current directory, sorted by full path, and selects
        /// the first one so the load button works without a pick.
        /// </summary>
        private void DiscoverTemplates()
        {
            discovered.Items.Clear();
            if (Directory.Exists(Environment.CurrentDirectory))
            {
                // GetFiles can throw IO or access errors. The constructor catches those; the
                // refresh button reports them through RunAction.
                discovered.Items.AddRange(Directory.GetFiles(Environment.CurrentDirectory, "*.ictpl").OrderBy(x => x).Cast<object>().ToArray());
            }
            if (discovered.Items.Count > 0) discovered.SelectedIndex = 0;
        }

        private void LoadTemplate()
        {
            // The discard prompt comes before the file dialog; cancelling either one leaves the
            // profile untouched.
            if (!Discard()) return;
            using OpenFileDialog open = Open("Plantillas compatibles con IIS Crypto|*.ictpl|Plantillas XML|*.xml|Todos los archivos|*.*");
            if (open.ShowDialog(this) == DialogResult.OK)
            {
                LoadProfile(Profile.Import(open.FileName, profile, (string?)templateOs.SelectedItem), "Plantilla incorporada al perfil actual");
            }
        }

        private void SaveTemplate()
        {
            // Sync runs first so pending grid edits are saved, and its Validate call can throw
            // before the dialog opens. Dirty is cleared only after Save returns.
            Sync();
            using SaveFileDialog save = Save("Plantillas compatibles con IIS Crypto|*.ictpl|Plantillas XML|*.xml", "perfil-tls.ictpl");
            if (save.ShowDialog(this) == DialogResult.OK) { profile.Save(save.FileName); dirty = false; status.Text = "Plantilla guardada"; }
        }

        private Uri ScannerUrl()
        {
            // A trailing dot is removed: "example.com." becomes "example.com". CheckHostName
            // reports Dns only for names, so IP addresses and text carrying a scheme, port or path
            // are rejected.
            string host = domain.Text.Trim().TrimEnd('.');
            if (Uri.CheckHostName(host) != UriHostNameType.Dns)
            {
                throw new System.FormatException("Escribe un dominio DNS válido, sin prefijo https://, puerto ni ruta.");
            }
            // The host is escaped into the query string, which also carries the service's
            // hide-results and clear-cache flags.
            return new("https://www.ssllabs.com/ssltest/analyze.html?d=" + Uri.EscapeDataString(host) + "&hideResults=on&clearCache=on");
        }

        private void OpenScanner()
        {
            Uri uri = ScannerUrl();
            if (MessageBox.Show(this, "¿Deseas abrir SSL Labs para " + domain.Text.Trim() + "? Se contactará a un servicio externo que puede iniciar el análisis remoto del servidor.", "Servicio externo", MessageBoxButtons.YesNo, MessageBoxIcon.Information) == DialogResult.Yes)
            {
                // UseShellExecute makes the operating system open the URL with the default browser
                // instead of trying to run it as an executable.
                Process.Start(new ProcessStartInfo(uri.AbsoluteUri) { UseShellExecute = true });
            }
        }

        private void Backup()
        {
            using SaveFileDialog save = Save("Respaldo JSON|*.json", "respaldo-tls-" + DateTime.Now.ToString("yyyyMMdd-HHmmss") + ".json");
            if (save.ShowDialog(this) == DialogResult.OK)
            {
                Machine.Backup(save.FileName);
                status.Text = "Respaldo del equipo guardado";
            }
        }

        private void ExportRegistry()
        {
            // The file holds whatever Machine.Plan produces for the synced profile; it is written
            // as UTF-16 with a byte-order mark, the encoding of version 5 registry files.
            Sync(); using SaveFileDialog save = Save("Archivo del registro|*.reg", "cambios-tls.reg");
            if (save.ShowDialog(this) == DialogResult.OK) { File.WriteAllText(save.FileName, RegFile.Render(Machine.Plan(profile)), System.Text.Encoding.Unicode); status.Text = "Archivo del registro exportado"; }
        }

        private void Restore()
        {
            // The write-permission check runs before any prompt or file dialog.
            Machine.EnsureWritePermission();
            if (!Discard()) return;
            using OpenFileDialog open = Open("Respaldo JSON|*.json|Todos los archivos|*.*");
            if (open.ShowDialog(this) != DialogResult.OK) return;
            if (MessageBox.Show(this, "¿Deseas restaurar los valores del registro de este equipo desde el respaldo?", "Restaurar configuración", MessageBoxButtons.YesNo, MessageBoxIcon.Warning) != DialogResult.Yes) return;
            // The machine is read again after restoring, so the grids show the restored values and
            // the dirty flag is cleared.
            Machine.Restore(open.FileName); LoadProfile(Machine.Read(), "Respaldo restaurado · Puede ser necesario reiniciar");
        }

        /// <summary>
        /// Values are looked up by the key group/name. A setting goes to the advanced grid when its
        /// group contains "Advanced" or its name contains FIPS or DHE, compared case-insensitively;
        /// a name containing "DHE" therefore lands there whatever its group. Missing values show as
        /// empty cells. Each row's Tag holds its Setting, which Sync and Protocol_ItemCheck use to
        /// map the row back.
        /// </summary>
        private void LoadProfile(Profile p, string message)
        {
            // Loading is raised first because clearing rows, adding rows and setting check boxes
            // all fire change events.
            loading = true; profile = p; settings.Rows.Clear(); advanced.Rows.Clear();
            foreach (Setting s in Catalog.Settings)
            {
                var grid = s.Group.Contains("Advanced", StringComparison.OrdinalIgnoreCase) || s.Name.Contains("FIPS", StringComparison.OrdinalIgnoreCase) || s.Name.Contains("DHE", StringComparison.OrdinalIgnoreCase) ? advanced : settings;
                p.Values.TryGetValue(s.Group + "/" + s.Name, out string? value);
                int row = grid.Rows.Add(UiText.Group(s.Group), UiText.SettingName(s.Name), value ?? ""); grid.Rows[row].Tag = s;
            }
            LoadCheckLists(p); suiteDefault.Checked = p.SuitesDefault;
            profileName.Text = p.Name; author.Text = p.Author; description.Text = p.Description; overrideEnabled.Checked = p.OverrideEnabled;
            // Loading is lowered last, after every control has been filled.
            loading = false; dirty = false; status.Text = message;
        }

        /// <summary>
        /// Groups other than "advanced" map to the five lists, and any unmatched group falls
        /// through to the key-exchange list. State comes from the value: a missing key gives
        /// Indeterminate, "0" gives Unchecked, and any other value, such as "-1" or "1", gives
        /// Checked.
        /// </summary>
        private void LoadCheckLists(Profile p)
        {
            foreach (var list in new[] { serverProtocolsList, clientProtocolsList, ciphersList, hashesList, keyExchangesList }) list.Items.Clear();
            foreach (Setting s in Catalog.Settings.Where(s => s.Group != "advanced"))
            {
                var list = s.Group switch { "serverProtocols" => serverProtocolsList, "clientProtocols" => clientProtocolsList, "ciphers" => ciphersList, "hashes" => hashesList, _ => keyExchangesList };
                string? value = p.Values.GetValueOrDefault(s.Group + "/" + s.Name);
                CheckState state = value is null ? CheckState.Indeterminate : value == "0" ? CheckState.Unchecked : CheckState.Checked;
                list.Items.Add(new CheckSetting(s), state);
            }
            suites.Items.Clear();
            // The suite list is the profile's suites in their own order, followed by each suite
            // from the five Windows2016 presets not already listed. Distinct keeps first
            // occurrences, and only suites in the profile start checked.
            string[] historical = new[] { "default", "best", "strict", "pci32", "fips140" }.SelectMany(id => Profile.Preset(id, "Windows2016").Suites).ToArray();
            foreach (string suite in p.Suites.Concat(historical).Distinct(StringComparer.Ordinal))
            {
                suites.Items.Add(suite, p.Suites.Contains(suite, StringComparer.Ordinal));
            }
        }

        /// <summary>
        /// Replaces the default toggle with a three-step cycle: Unchecked to Indeterminate to
        /// Checked and back to Unchecked. The new state is written into the Value cell of the
        /// settings-grid row whose Tag is the same Setting: "0" for Unchecked, "-1" for Checked and
        /// empty for Indeterminate, which Sync stores as null. Single requires exactly one such row
        /// in the settings grid and throws otherwise.
        /// </summary>
        private void Protocol_ItemCheck(object? sender, ItemCheckEventArgs e)
        {
            if (loading || IsDesignSession || sender is not CheckedListBox list)
            {
                return;
            }
            e.NewValue = e.CurrentValue == CheckState.Unchecked ? CheckState.Indeterminate : e.CurrentValue == CheckState.Indeterminate ? CheckState.Checked : CheckState.Unchecked;
            Setting setting = ((CheckSetting)list.Items[e.Index]).Setting;
            var cell = settings.Rows.Cast<DataGridViewRow>().Single(r => Equals(r.Tag, setting)).Cells[2];
            cell.Value = e.NewValue == CheckState.Unchecked ? "0" : e.NewValue == CheckState.Checked ? "-1" : "";
            Dirty();
        }

        private void Suites_ItemCheck(object? sender, ItemCheckEventArgs e)
        {
            if (!loading && !IsDesignSession)
            {
                Dirty();
            }
        }

        /// <summary>
        /// Checking the default option disables the suite list and the name box.
        /// </summary>
        private void SuiteDefault_CheckedChanged(object? sender, EventArgs e)
        {
            suites.Enabled = suiteText.Enabled = !suiteDefault.Checked;
            if (!loading) Dirty();
        }

        /// <summary>
        /// EndEdit commits any cell still being edited, so its text is included. A blank or
        /// whitespace cell is stored as null. Name and author are trimmed but the description is
        /// not. Only checked suites are kept, in list order. Validate runs last, so the profile is
        /// already updated even when it throws.
        /// </summary>
        private void Sync()
        {
            settings.EndEdit(); advanced.EndEdit();
            foreach (DataGridView grid in new[] { settings, advanced })
            {
                foreach (DataGridViewRow row in grid.Rows)
                {
                    Setting s = (Setting)row.Tag!; string? value = Convert.ToString(row.Cells[2].Value)?.Trim();
                    profile.Values[s.Group + "/" + s.Name] = string.IsNullOrEmpty(value) ? null : value;
                }
            }
            profile.Name = profileName.Text.Trim(); profile.Author = author.Text.Trim(); profile.Description = description.Text; profile.OverrideEnabled = overrideEnabled.Checked;
            profile.Suites = suites.CheckedItems.Cast<string>().ToList(); profile.SuitesDefault = suiteDefault.Checked; profile.Validate();
        }

        private void MainForm_FormClosing(object? sender, FormClosingEventArgs e)
        {
            // Cancels closing when the user chooses to keep pending changes.
            if (!IsDesignSession && !Discard()) e.Cancel = true;
        }
    }
}
