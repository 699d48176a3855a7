using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace TlsWorkbench;

public partial class MainForm : Form
{
    /// <summary>
    /// Creates and configures all WinForms controls, layout panels, tabs, and event handlers for the TLS security configuration interface.
    /// </summary>
    private void InitializeComponent()
    {
        System.ComponentModel.ComponentResourceManager resources = new(typeof(MainForm));
        Color ink = Color.FromArgb(63, 70, 65), page = Color.FromArgb(247, 250, 247), light = Color.FromArgb(232, 240, 233), dark = Color.FromArgb(48, 88, 64), accent = Color.FromArgb(88, 119, 96), selection = Color.FromArgb(210, 227, 214);

        mainLayout = new TableLayoutPanel(); headerLayout = new TableLayoutPanel(); titleLabel = new Label(); brandLogo = new PictureBox(); tabs = new TabControl();
        schannelTab = new TabPage(); protocolGroups = new TableLayoutPanel(); protocolLegend = new Label(); serverProtocolsList = new CheckedListBox(); clientProtocolsList = new CheckedListBox(); ciphersList = new CheckedListBox(); hashesList = new CheckedListBox(); keyExchangesList = new CheckedListBox();
        settings = new DataGridView(); settingsGroupColumn = new DataGridViewTextBoxColumn(); settingsSettingColumn = new DataGridViewTextBoxColumn(); settingsValueColumn = new DataGridViewTextBoxColumn();
        advancedTab = new TabPage(); advanced = new DataGridView(); advancedGroupColumn = new DataGridViewTextBoxColumn(); advancedSettingColumn = new DataGridViewTextBoxColumn(); advancedValueColumn = new DataGridViewTextBoxColumn();
        suitesTab = new TabPage(); suiteLayout = new TableLayoutPanel(); suiteDefault = new CheckBox(); suites = new CheckedListBox(); suiteActions = new FlowLayoutPanel(); suiteText = new TextBox(); addSuiteButton = new Button(); removeSuiteButton = new Button(); upSuiteButton = new Button(); downSuiteButton = new Button();
        templatesTab = new TabPage(); templateLayout = new TableLayoutPanel(); nameLabel = new Label(); authorLabel = new Label(); descriptionLabel = new Label(); encodingLabel = new Label(); osLabel = new Label(); presetLabel = new Label(); filesLabel = new Label(); folderLabel = new Label();
        profileName = new TextBox(); author = new TextBox(); description = new TextBox(); overrideEnabled = new CheckBox(); templateOs = new ComboBox();
        presetActions = new FlowLayoutPanel(); defaultPresetButton = new Button(); bestPresetButton = new Button(); strictPresetButton = new Button(); pci32PresetButton = new Button(); fips140PresetButton = new Button();
        templateFileActions = new FlowLayoutPanel(); loadTemplateButton = new Button(); saveTemplateButton = new Button(); historicalLabel = new Label(); discoveryActions = new FlowLayoutPanel(); discovered = new ComboBox(); refreshTemplatesButton = new Button(); loadDiscoveredButton = new Button();
        sitesTab = new TabPage(); sitesLayout = new TableLayoutPanel(); siteActions = new FlowLayoutPanel(); refreshSitesButton = new Button(); sites = new ListBox();
        scannerTab = new TabPage(); scannerLayout = new TableLayoutPanel(); scannerDescription = new Label(); scannerInputs = new TableLayoutPanel(); scannerDomainLabel = new Label(); domain = new TextBox(); scannerEmailLabel = new Label(); scannerEmail = new TextBox(); scanPermission = new CheckBox(); forceNewScan = new CheckBox();
        scannerActions = new FlowLayoutPanel(); checkServiceButton = new Button(); startScanButton = new Button(); cancelScanButton = new Button(); importScanButton = new Button(); openScannerButton = new Button(); scannerStatus = new Label();
        scannerResults = new TableLayoutPanel(); scannerReportLabel = new Label(); providerMessagesLabel = new Label(); scannerReport = new RichTextBox(); providerMessages = new RichTextBox();
        aboutTab = new TabPage(); aboutLayout = new TableLayoutPanel(); aboutLogo = new PictureBox(); aboutDescription = new RichTextBox(); restartActions = new FlowLayoutPanel(); restartButton = new Button();
        helpTab = new TabPage(); helpLayout = new TableLayoutPanel(); helpSummary = new Label(); helpSearch = new TextBox(); helpColumns = new TableLayoutPanel(); helpTopics = new ListBox(); helpText = new RichTextBox();
        mainActions = new FlowLayoutPanel(); readMachineButton = new Button(); backupButton = new Button(); previewButton = new Button(); exportButton = new Button(); applyButton = new Button(); restoreButton = new Button(); status = new Label();

        var suspended = new Control[] { mainLayout, headerLayout, tabs, schannelTab, advancedTab, suitesTab, suiteLayout, suiteActions, templatesTab, templateLayout, presetActions, templateFileActions, discoveryActions, sitesTab, sitesLayout, siteActions, scannerTab, scannerLayout, scannerInputs, scannerActions, scannerResults, aboutTab, aboutLayout, restartActions, helpTab, helpLayout, helpColumns, mainActions };
        var initialized = new ISupportInitialize[] { brandLogo, settings, advanced, aboutLogo };
        foreach (var control in suspended) control.SuspendLayout();
        foreach (var item in initialized) item.BeginInit();
        SuspendLayout();

        void SetupButton(Button button, string name, string text, int x, int y, int width, int height, int tabIndex, bool primary, EventHandler click)
        {
            button.AutoSize = true; button.BackColor = primary ? dark : light; button.FlatAppearance.BorderColor = Color.FromArgb(131, 168, 141);
            button.FlatAppearance.MouseDownBackColor = primary ? ink : Color.FromArgb(183, 209, 190); button.FlatAppearance.MouseOverBackColor = primary ? Color.FromArgb(62, 108, 79) : selection;
            button.FlatStyle = FlatStyle.Flat; button.ForeColor = primary ? Color.White : ink; button.Location = new Point(x, y); button.Margin = new Padding(4); button.Name = name;
            button.Padding = new Padding(8, 4, 8, 4); button.Size = new Size(width, height); button.TabIndex = tabIndex; button.Text = text; button.UseVisualStyleBackColor = false; button.Click += click;
        }
        void SetupScannerButton(Button button, string name, string text, int x, int width, int tabIndex)
        {
            SetupButton(button, name, text, x, 3, width, 42, tabIndex, false, ScannerButton_Click);
            button.Margin = new Padding(3); button.Padding = new Padding(5);
        }
        void SetupFieldLabel(Label label, string name, string text, int x, int y, int width, int height, int tabIndex)
        {
            label.Anchor = AnchorStyles.Left; label.AutoSize = true; label.ForeColor = ink; label.Location = new Point(x, y); label.Name = name; label.Size = new Size(width, height); label.TabIndex = tabIndex; label.Text = text;
        }
        void SetupFieldBox(TextBox box, string name, int y, int height, int tabIndex)
        {
            box.Anchor = AnchorStyles.Left | AnchorStyles.Right; box.BackColor = Color.White; box.ForeColor = ink; box.Location = new Point(181, y); box.Name = name; box.Size = new Size(852, height); box.TabIndex = tabIndex; box.TextChanged += StagedEdit;
        }
        void SetupTab(TabPage tab, string name, Control content, int tabIndex, string text)
        {
            tab.BackColor = page; tab.Controls.Add(content); tab.ForeColor = ink; tab.Location = new Point(4, 36); tab.Name = name; tab.Size = new Size(1054, 506); tab.TabIndex = tabIndex; tab.Text = text;
        }
        void SetupGrid(DataGridView grid, string name, Size size, DataGridViewColumn[] columns)
        {
            grid.AllowUserToAddRows = false; grid.AllowUserToDeleteRows = false;
            grid.AlternatingRowsDefaultCellStyle = new DataGridViewCellStyle { BackColor = Color.FromArgb(242, 247, 243) };
            grid.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill; grid.BackgroundColor = Color.White; grid.BorderStyle = BorderStyle.None;
            grid.ColumnHeadersDefaultCellStyle = new DataGridViewCellStyle { Alignment = DataGridViewContentAlignment.MiddleLeft, BackColor = Color.FromArgb(226, 237, 229), Font = new Font("Segoe UI", 10F), ForeColor = ink, SelectionBackColor = Color.FromArgb(226, 237, 229), SelectionForeColor = ink, WrapMode = DataGridViewTriState.True };
            grid.ColumnHeadersHeight = 38; grid.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.DisableResizing; grid.Columns.AddRange(columns);
            grid.DefaultCellStyle = new DataGridViewCellStyle { Alignment = DataGridViewContentAlignment.MiddleLeft, BackColor = Color.White, Font = new Font("Segoe UI", 10F), ForeColor = ink, SelectionBackColor = selection, SelectionForeColor = Color.FromArgb(26, 52, 35), WrapMode = DataGridViewTriState.False };
            grid.Dock = DockStyle.Fill; grid.EnableHeadersVisualStyles = false; grid.GridColor = Color.FromArgb(218, 230, 221); grid.Location = new Point(0, 0); grid.Name = name;
            grid.RowHeadersVisible = false; grid.RowHeadersWidth = 45; grid.Size = size; grid.TabIndex = 0;
            grid.CellValueChanged += Grid_CellValueChanged; grid.DataError += Grid_DataError;
        }
        void SetupColumns(DataGridViewColumn group, DataGridViewColumn setting, DataGridViewColumn value, string prefix, string valueHeader)
        {
            group.FillWeight = 35F; group.HeaderText = "Grupo"; group.MinimumWidth = 6; group.Name = prefix + "GroupColumn"; group.ReadOnly = true;
            setting.FillWeight = 60F; setting.HeaderText = "Configuración"; setting.MinimumWidth = 6; setting.Name = prefix + "SettingColumn"; setting.ReadOnly = true;
            value.HeaderText = valueHeader; value.MinimumWidth = 6; value.Name = prefix + "ValueColumn";
        }
        void SetupProtocolList(CheckedListBox list, string name, int column, int row, string title, int rowSpan)
        {
            list.Name = name; list.Dock = DockStyle.Fill; list.CheckOnClick = true; list.ThreeDCheckBoxes = false; list.HorizontalScrollbar = true; list.IntegralHeight = false; list.BackColor = Color.White; list.ForeColor = ink;
            list.ItemCheck += Protocol_ItemCheck;
            protocolGroups.Controls.Add(list, column, row);
            protocolGroups.Controls.Add(new Label { Text = title, Dock = DockStyle.Fill, ForeColor = accent }, column, row - 1);
            if (rowSpan > 1) protocolGroups.SetRowSpan(list, rowSpan);
        }

        mainLayout.ColumnCount = 1; mainLayout.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
        mainLayout.Controls.Add(headerLayout, 0, 0); mainLayout.Controls.Add(tabs, 0, 1); mainLayout.Controls.Add(mainActions, 0, 2); mainLayout.Controls.Add(status, 0, 3);
        mainLayout.Dock = DockStyle.Fill; mainLayout.ForeColor = ink; mainLayout.Location = new Point(0, 0); mainLayout.Name = "mainLayout"; mainLayout.Padding = new Padding(18); mainLayout.RowCount = 4;
        mainLayout.RowStyles.Add(new RowStyle(SizeType.Absolute, 65)); mainLayout.RowStyles.Add(new RowStyle(SizeType.Percent, 100)); mainLayout.RowStyles.Add(new RowStyle(SizeType.Absolute, 60)); mainLayout.RowStyles.Add(new RowStyle(SizeType.Absolute, 28));
        mainLayout.Size = new Size(1104, 741); mainLayout.TabIndex = 0;

        headerLayout.BackColor = Color.White; headerLayout.ColumnCount = 2;
        headerLayout.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100)); headerLayout.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 250));
        headerLayout.Controls.Add(titleLabel, 0, 0); headerLayout.Controls.Add(brandLogo, 1, 0);
        headerLayout.Dock = DockStyle.Fill; headerLayout.ForeColor = ink; headerLayout.Location = new Point(18, 18); headerLayout.Margin = new Padding(0); headerLayout.Name = "headerLayout"; headerLayout.RowCount = 1;
        headerLayout.RowStyles.Add(new RowStyle(SizeType.Percent, 100)); headerLayout.Size = new Size(1068, 65); headerLayout.TabIndex = 0;
        titleLabel.AutoSize = true; titleLabel.Dock = DockStyle.Fill; titleLabel.Font = new Font("Segoe UI", 13F, FontStyle.Bold); titleLabel.ForeColor = dark; titleLabel.Location = new Point(3, 0); titleLabel.Name = "titleLabel"; titleLabel.Size = new Size(812, 65); titleLabel.TabIndex = 0;
        titleLabel.Text = "Revisión y configuración de seguridad TLS de Windows";
        brandLogo.AccessibleName = "Logo de zenteTo"; brandLogo.Dock = DockStyle.Fill; brandLogo.Image = (Image)resources.GetObject("brandLogo.Image"); brandLogo.Location = new Point(826, 0); brandLogo.Margin = new Padding(8, 0, 0, 8); brandLogo.Name = "brandLogo";
        brandLogo.Size = new Size(242, 57); brandLogo.SizeMode = PictureBoxSizeMode.Zoom; brandLogo.TabIndex = 1; brandLogo.TabStop = false;

        tabs.Controls.AddRange([schannelTab, advancedTab, suitesTab, templatesTab, sitesTab, scannerTab, aboutTab, helpTab]);
        tabs.Dock = DockStyle.Fill; tabs.DrawMode = TabDrawMode.OwnerDrawFixed; tabs.Location = new Point(21, 86); tabs.Name = "tabs"; tabs.Padding = new Point(13, 8); tabs.SelectedIndex = 0; tabs.Size = new Size(1062, 546); tabs.TabIndex = 1;
        tabs.DrawItem += Tabs_DrawItem;

        schannelTab.BackColor = page; schannelTab.Controls.Add(settings); settings.Visible = false; schannelTab.Controls.Add(protocolGroups); schannelTab.ForeColor = ink; schannelTab.Location = new Point(4, 39); schannelTab.Name = "schannelTab";
        schannelTab.Size = new Size(1054, 503); schannelTab.TabIndex = 0; schannelTab.Text = "Protocolos y cifrados";
        SetupGrid(settings, "settings", new Size(1054, 503), [settingsGroupColumn, settingsSettingColumn, settingsValueColumn]);
        SetupColumns(settingsGroupColumn, settingsSettingColumn, settingsValueColumn, "settings", "Valor: 0 = desactivado; -1/1 = activado; vacío = predeterminado");

        advancedTab.BackColor = page; advancedTab.Controls.Add(advanced); advancedTab.ForeColor = ink; advancedTab.Location = new Point(4, 36); advancedTab.Name = "advancedTab"; advancedTab.Size = new Size(1054, 506); advancedTab.TabIndex = 1; advancedTab.Text = "Opciones avanzadas";
        SetupGrid(advanced, "advanced", new Size(1054, 506), [advancedGroupColumn, advancedSettingColumn, advancedValueColumn]);
        SetupColumns(advancedGroupColumn, advancedSettingColumn, advancedValueColumn, "advanced", "Valor: FIPS 0/1; DHE en bits; vacío = predeterminado");

        SetupTab(suitesTab, "suitesTab", suiteLayout, 2, "Conjuntos de cifrado");
        suiteLayout.ColumnCount = 1; suiteLayout.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
        suiteLayout.Controls.Add(suiteDefault, 0, 0); suiteLayout.Controls.Add(suites, 0, 1); suiteLayout.Controls.Add(suiteActions, 0, 2);
        suiteLayout.Dock = DockStyle.Fill; suiteLayout.ForeColor = ink; suiteLayout.Location = new Point(0, 0); suiteLayout.Name = "suiteLayout"; suiteLayout.Padding = new Padding(12); suiteLayout.RowCount = 3;
        suiteLayout.RowStyles.Add(new RowStyle(SizeType.Absolute, 35)); suiteLayout.RowStyles.Add(new RowStyle(SizeType.Percent, 100)); suiteLayout.RowStyles.Add(new RowStyle(SizeType.Absolute, 85));
        suiteLayout.Size = new Size(1054, 506); suiteLayout.TabIndex = 0;
        suiteDefault.AutoSize = true; suiteDefault.ForeColor = ink; suiteDefault.Location = new Point(15, 15); suiteDefault.Name = "suiteDefault"; suiteDefault.Size = new Size(379, 24); suiteDefault.TabIndex = 0;
        suiteDefault.Text = "Usar el orden de cifrado predeterminado del sistema"; suiteDefault.CheckedChanged += SuiteDefault_CheckedChanged;
        suites.BackColor = Color.White; suites.Dock = DockStyle.Fill; suites.ForeColor = ink; suites.Location = new Point(15, 50); suites.Name = "suites"; suites.Size = new Size(1024, 356); suites.TabIndex = 1;
        suiteActions.AutoScroll = true; suiteActions.Controls.AddRange([suiteText, addSuiteButton, removeSuiteButton, upSuiteButton, downSuiteButton]);
        suiteActions.Dock = DockStyle.Fill; suiteActions.ForeColor = ink; suiteActions.Location = new Point(15, 412); suiteActions.Name = "suiteActions"; suiteActions.Padding = new Padding(8); suiteActions.Size = new Size(1024, 79); suiteActions.TabIndex = 2;
        suiteText.BackColor = Color.White; suiteText.ForeColor = ink; suiteText.Location = new Point(11, 11); suiteText.Name = "suiteText"; suiteText.Size = new Size(420, 27); suiteText.TabIndex = 0;
        SetupButton(addSuiteButton, "addSuiteButton", "Agregar", 438, 12, 91, 40, 1, false, ActionButton_Click);
        SetupButton(removeSuiteButton, "removeSuiteButton", "Quitar", 537, 12, 89, 40, 2, false, ActionButton_Click);
        SetupButton(upSuiteButton, "upSuiteButton", "↑", 634, 12, 75, 40, 3, false, ActionButton_Click);
        SetupButton(downSuiteButton, "downSuiteButton", "↓", 717, 12, 75, 40, 4, false, ActionButton_Click);

        SetupTab(templatesTab, "templatesTab", templateLayout, 3, "Plantillas");
        templateLayout.AutoScroll = true; templateLayout.ColumnCount = 2;
        templateLayout.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 160)); templateLayout.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
        templateLayout.Controls.Add(nameLabel, 0, 0); templateLayout.Controls.Add(authorLabel, 0, 1); templateLayout.Controls.Add(descriptionLabel, 0, 2); templateLayout.Controls.Add(encodingLabel, 0, 3); templateLayout.Controls.Add(osLabel, 0, 4);
        templateLayout.Controls.Add(presetLabel, 0, 5); templateLayout.Controls.Add(filesLabel, 0, 6); templateLayout.Controls.Add(folderLabel, 0, 8);
        templateLayout.Controls.Add(profileName, 1, 0); templateLayout.Controls.Add(author, 1, 1); templateLayout.Controls.Add(description, 1, 2); templateLayout.Controls.Add(overrideEnabled, 1, 3); templateLayout.Controls.Add(templateOs, 1, 4);
        templateLayout.Controls.Add(presetActions, 1, 5); templateLayout.Controls.Add(templateFileActions, 1, 6); templateLayout.Controls.Add(historicalLabel, 0, 7); templateLayout.Controls.Add(discoveryActions, 1, 8);
        templateLayout.Dock = DockStyle.Fill; templateLayout.ForeColor = ink; templateLayout.Location = new Point(0, 0); templateLayout.Name = "templateLayout"; templateLayout.Padding = new Padding(18); templateLayout.RowCount = 10;
        foreach (var height in new[] { 42, 42, 80, 42, 42, 52, 52, 52, 52 }) templateLayout.RowStyles.Add(new RowStyle(SizeType.Absolute, height));
        templateLayout.RowStyles.Add(new RowStyle(SizeType.Percent, 100)); templateLayout.Size = new Size(1054, 506); templateLayout.TabIndex = 0;
        SetupFieldLabel(nameLabel, "nameLabel", "Nombre del perfil", 21, 29, 128, 20, 0);
        SetupFieldLabel(authorLabel, "authorLabel", "Autor", 21, 71, 46, 20, 1);
        SetupFieldLabel(descriptionLabel, "descriptionLabel", "Descripción", 21, 142, 87, 20, 2);
        SetupFieldLabel(encodingLabel, "encodingLabel", "Habilitación de protocolos", 21, 203, 115, 40, 3);
        SetupFieldLabel(osLabel, "osLabel", "Versión de Windows", 21, 255, 143, 20, 4);
        SetupFieldLabel(presetLabel, "presetLabel", "Perfiles históricos", 21, 307, 123, 20, 5);
        SetupFieldLabel(filesLabel, "filesLabel", "Archivos de plantillas", 21, 369, 150, 20, 6);
        SetupFieldLabel(folderLabel, "folderLabel", "Carpeta de trabajo", 21, 493, 134, 20, 7);
        SetupFieldBox(profileName, "profileName", 25, 27, 8);
        SetupFieldBox(author, "author", 67, 27, 9);
        description.Multiline = true; SetupFieldBox(description, "description", 112, 80, 10);
        overrideEnabled.Anchor = AnchorStyles.Left; overrideEnabled.AutoSize = true; overrideEnabled.ForeColor = ink; overrideEnabled.Location = new Point(181, 211); overrideEnabled.Name = "overrideEnabled"; overrideEnabled.Size = new Size(291, 24); overrideEnabled.TabIndex = 11;
        overrideEnabled.Text = "Usar el valor 1 para habilitar protocolos"; overrideEnabled.CheckedChanged += StagedEdit;
        templateOs.Anchor = AnchorStyles.Left; templateOs.BackColor = Color.White; templateOs.DropDownStyle = ComboBoxStyle.DropDownList; templateOs.ForeColor = ink;
        templateOs.Items.AddRange(["Windows2003", "Windows2008", "Windows2008R2", "Windows2012", "Windows2012R2", "Windows2016", "Windows2019", "Windows2022", "Windows2025"]);
        templateOs.Location = new Point(181, 252); templateOs.Name = "templateOs"; templateOs.Size = new Size(200, 28); templateOs.TabIndex = 12;
        presetActions.AutoScroll = true; presetActions.Controls.AddRange([defaultPresetButton, bestPresetButton, strictPresetButton, pci32PresetButton, fips140PresetButton]);
        presetActions.Dock = DockStyle.Fill; presetActions.ForeColor = ink; presetActions.Location = new Point(181, 289); presetActions.Name = "presetActions"; presetActions.Size = new Size(852, 56); presetActions.TabIndex = 13;
        SetupButton(defaultPresetButton, "defaultPresetButton", "Predeterminado", 4, 4, 144, 40, 0, false, Preset_Click); defaultPresetButton.Tag = "default";
        SetupButton(bestPresetButton, "bestPresetButton", "Buenas prácticas", 156, 4, 147, 40, 1, false, Preset_Click); bestPresetButton.Tag = "best";
        SetupButton(strictPresetButton, "strictPresetButton", "Estricto", 311, 4, 86, 40, 2, false, Preset_Click); strictPresetButton.Tag = "strict";
        SetupButton(pci32PresetButton, "pci32PresetButton", "PCI 3.2", 405, 4, 81, 40, 3, false, Preset_Click); pci32PresetButton.Tag = "pci32";
        SetupButton(fips140PresetButton, "fips140PresetButton", "FIPS 140-2", 494, 4, 106, 40, 4, false, Preset_Click); fips140PresetButton.Tag = "fips140";
        templateFileActions.AutoScroll = true; templateFileActions.Controls.AddRange([loadTemplateButton, saveTemplateButton]);
        templateFileActions.Dock = DockStyle.Fill; templateFileActions.ForeColor = ink; templateFileActions.Location = new Point(181, 351); templateFileActions.Name = "templateFileActions"; templateFileActions.Size = new Size(852, 56); templateFileActions.TabIndex = 14;
        SetupButton(loadTemplateButton, "loadTemplateButton", "Cargar plantilla…", 4, 4, 150, 40, 0, false, ActionButton_Click);
        SetupButton(saveTemplateButton, "saveTemplateButton", "Guardar plantilla…", 162, 4, 159, 40, 1, true, ActionButton_Click);
        historicalLabel.AutoSize = true; templateLayout.SetColumnSpan(historicalLabel, 2); historicalLabel.Dock = DockStyle.Fill; historicalLabel.ForeColor = Color.FromArgb(135, 72, 32); historicalLabel.Location = new Point(21, 410); historicalLabel.Name = "historicalLabel";
        historicalLabel.Padding = new Padding(0, 8, 0, 0); historicalLabel.Size = new Size(1012, 62); historicalLabel.TabIndex = 15; historicalLabel.Text = resources.GetString("historicalLabel.Text");
        discoveryActions.AutoScroll = true; discoveryActions.Controls.AddRange([discovered, refreshTemplatesButton, loadDiscoveredButton]);
        discoveryActions.Dock = DockStyle.Fill; discoveryActions.ForeColor = ink; discoveryActions.Location = new Point(181, 475); discoveryActions.Name = "discoveryActions"; discoveryActions.Size = new Size(852, 56); discoveryActions.TabIndex = 16;
        discovered.BackColor = Color.White; discovered.DropDownStyle = ComboBoxStyle.DropDownList; discovered.ForeColor = ink; discovered.Location = new Point(3, 3); discovered.Name = "discovered"; discovered.Size = new Size(290, 28); discovered.TabIndex = 0;
        SetupButton(refreshTemplatesButton, "refreshTemplatesButton", "Actualizar", 300, 4, 103, 40, 1, false, ActionButton_Click);
        SetupButton(loadDiscoveredButton, "loadDiscoveredButton", "Cargar selección", 411, 4, 146, 40, 2, false, ActionButton_Click);

        SetupTab(sitesTab, "sitesTab", sitesLayout, 4, "Sitios locales");
        sitesLayout.ColumnCount = 1; sitesLayout.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 20));
        sitesLayout.Controls.Add(siteActions, 0, 0); sitesLayout.Controls.Add(sites, 0, 1);
        sitesLayout.Dock = DockStyle.Fill; sitesLayout.ForeColor = ink; sitesLayout.Location = new Point(0, 0); sitesLayout.Name = "sitesLayout"; sitesLayout.RowCount = 2;
        sitesLayout.RowStyles.Add(new RowStyle(SizeType.Absolute, 60)); sitesLayout.RowStyles.Add(new RowStyle(SizeType.Percent, 100)); sitesLayout.Size = new Size(1054, 506); sitesLayout.TabIndex = 0;
        siteActions.AutoScroll = true; siteActions.Controls.Add(refreshSitesButton);
        siteActions.Dock = DockStyle.Fill; siteActions.ForeColor = ink; siteActions.Location = new Point(3, 3); siteActions.Name = "siteActions"; siteActions.Padding = new Padding(8); siteActions.Size = new Size(1048, 54); siteActions.TabIndex = 0;
        SetupButton(refreshSitesButton, "refreshSitesButton", "Actualizar sitios locales de IIS", 12, 12, 232, 40, 0, false, ActionButton_Click);
        sites.BackColor = Color.White; sites.Dock = DockStyle.Fill; sites.ForeColor = ink; sites.Location = new Point(3, 63); sites.Name = "sites"; sites.Size = new Size(1048, 440); sites.TabIndex = 1;

        SetupTab(scannerTab, "scannerTab", scannerLayout, 5, "Análisis externo");
        scannerLayout.AutoScroll = true; scannerLayout.ColumnCount = 1; scannerLayout.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
        scannerLayout.Controls.Add(scannerDescription, 0, 0); scannerLayout.Controls.Add(scannerInputs, 0, 1); scannerLayout.Controls.Add(scannerActions, 0, 2); scannerLayout.Controls.Add(scannerStatus, 0, 3); scannerLayout.Controls.Add(scannerResults, 0, 4);
        scannerLayout.Dock = DockStyle.Fill; scannerLayout.ForeColor = ink; scannerLayout.Location = new Point(0, 0); scannerLayout.Name = "scannerLayout"; scannerLayout.Padding = new Padding(12); scannerLayout.RowCount = 5;
        scannerLayout.RowStyles.Add(new RowStyle(SizeType.Absolute, 115)); scannerLayout.RowStyles.Add(new RowStyle(SizeType.Absolute, 120)); scannerLayout.RowStyles.Add(new RowStyle(SizeType.Absolute, 60)); scannerLayout.RowStyles.Add(new RowStyle(SizeType.Absolute, 40)); scannerLayout.RowStyles.Add(new RowStyle(SizeType.Percent, 100));
        scannerLayout.Size = new Size(1054, 506); scannerLayout.TabIndex = 0;
        scannerDescription.Dock = DockStyle.Fill; scannerDescription.ForeColor = ink; scannerDescription.Location = new Point(15, 12); scannerDescription.MaximumSize = new Size(900, 0); scannerDescription.Name = "scannerDescription"; scannerDescription.Size = new Size(900, 115); scannerDescription.TabIndex = 0;
        scannerDescription.Text = resources.GetString("scannerDescription.Text");
        scannerInputs.ColumnCount = 4;
        scannerInputs.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 110)); scannerInputs.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50)); scannerInputs.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 100)); scannerInputs.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50));
        scannerInputs.Controls.Add(scannerDomainLabel, 0, 0); scannerInputs.Controls.Add(domain, 1, 0); scannerInputs.Controls.Add(scannerEmailLabel, 2, 0); scannerInputs.Controls.Add(scannerEmail, 3, 0); scannerInputs.Controls.Add(scanPermission, 0, 1); scannerInputs.Controls.Add(forceNewScan, 0, 2);
        scannerInputs.Dock = DockStyle.Fill; scannerInputs.ForeColor = ink; scannerInputs.Location = new Point(15, 130); scannerInputs.Name = "scannerInputs"; scannerInputs.RowCount = 3;
        scannerInputs.RowStyles.Add(new RowStyle(SizeType.Absolute, 35)); scannerInputs.RowStyles.Add(new RowStyle(SizeType.Absolute, 45)); scannerInputs.RowStyles.Add(new RowStyle(SizeType.Absolute, 35));
        scannerInputs.Size = new Size(1024, 114); scannerInputs.TabIndex = 1;
        SetupFieldLabel(scannerDomainLabel, "scannerDomainLabel", "Dominio público", 3, 0, 71, 35, 0);
        domain.BackColor = Color.White; domain.Dock = DockStyle.Fill; domain.ForeColor = ink; domain.Location = new Point(113, 3); domain.Name = "domain"; domain.PlaceholderText = "Dominio público, por ejemplo: ejemplo.org"; domain.Size = new Size(401, 27); domain.TabIndex = 1;
        SetupFieldLabel(scannerEmailLabel, "scannerEmailLabel", "Correo API", 520, 7, 80, 20, 2);
        scannerEmail.BackColor = Color.White; scannerEmail.Dock = DockStyle.Fill; scannerEmail.ForeColor = ink; scannerEmail.Location = new Point(620, 3); scannerEmail.MaxLength = 254; scannerEmail.Name = "scannerEmail";
        scannerEmail.PlaceholderText = "Correo previamente registrado en SSL Labs"; scannerEmail.Size = new Size(401, 27); scannerEmail.TabIndex = 3;
        scannerInputs.SetColumnSpan(scanPermission, 4); scanPermission.Dock = DockStyle.Fill; scanPermission.ForeColor = ink; scanPermission.Location = new Point(3, 38); scanPermission.Name = "scanPermission"; scanPermission.Size = new Size(1018, 39); scanPermission.TabIndex = 4;
        scanPermission.Text = "Estoy autorizado a evaluar el dominio y revisé las condiciones de la API. Se compartirán datos con Qualys.";
        forceNewScan.AutoSize = true; scannerInputs.SetColumnSpan(forceNewScan, 4); forceNewScan.ForeColor = ink; forceNewScan.Location = new Point(3, 83); forceNewScan.Name = "forceNewScan"; forceNewScan.Size = new Size(489, 24); forceNewScan.TabIndex = 5;
        forceNewScan.Text = "Solicitar un análisis nuevo en lugar de reutilizar un informe disponible";
        scannerActions.AutoScroll = true; scannerActions.Controls.AddRange([checkServiceButton, startScanButton, cancelScanButton, importScanButton, openScannerButton]);
        scannerActions.Dock = DockStyle.Fill; scannerActions.ForeColor = ink; scannerActions.Location = new Point(15, 250); scannerActions.Name = "scannerActions"; scannerActions.Size = new Size(1024, 54); scannerActions.TabIndex = 2; scannerActions.WrapContents = false;
        SetupScannerButton(checkServiceButton, "checkServiceButton", "1. Consultar servicio", 3, 162, 0);
        SetupScannerButton(startScanButton, "startScanButton", "2. Analizar aquí", 171, 133, 1); startScanButton.Enabled = false;
        SetupScannerButton(cancelScanButton, "cancelScanButton", "Cancelar consulta", 310, 147, 2); cancelScanButton.Enabled = false;
        SetupScannerButton(importScanButton, "importScanButton", "Importar informe JSON…", 463, 195, 3);
        SetupButton(openScannerButton, "openScannerButton", "Ver en SSL Labs…", 665, 4, 193, 40, 4, false, ActionButton_Click);
        scannerStatus.Dock = DockStyle.Fill; scannerStatus.ForeColor = ink; scannerStatus.Location = new Point(15, 307); scannerStatus.Name = "scannerStatus"; scannerStatus.Size = new Size(1024, 40); scannerStatus.TabIndex = 3;
        scannerStatus.Text = "Introduce un correo registrado, consulta el servicio y lee los avisos antes de analizar. No se envía nada al abrir esta pestaña.";
        scannerResults.ColumnCount = 2; scannerResults.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 70)); scannerResults.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 30));
        scannerResults.Controls.Add(scannerReportLabel, 0, 0); scannerResults.Controls.Add(providerMessagesLabel, 1, 0); scannerResults.Controls.Add(scannerReport, 0, 1); scannerResults.Controls.Add(providerMessages, 1, 1);
        scannerResults.Dock = DockStyle.Fill; scannerResults.ForeColor = ink; scannerResults.Location = new Point(15, 350); scannerResults.Name = "scannerResults"; scannerResults.RowCount = 2;
        scannerResults.RowStyles.Add(new RowStyle(SizeType.Absolute, 30)); scannerResults.RowStyles.Add(new RowStyle(SizeType.Percent, 100)); scannerResults.Size = new Size(1024, 141); scannerResults.TabIndex = 4;
        scannerReportLabel.AutoSize = true; scannerReportLabel.ForeColor = ink; scannerReportLabel.Location = new Point(3, 0); scannerReportLabel.Name = "scannerReportLabel"; scannerReportLabel.Size = new Size(211, 20); scannerReportLabel.TabIndex = 0; scannerReportLabel.Text = "Resultados de Qualys SSL Labs";
        providerMessagesLabel.AutoSize = true; providerMessagesLabel.ForeColor = ink; providerMessagesLabel.Location = new Point(719, 0); providerMessagesLabel.Name = "providerMessagesLabel"; providerMessagesLabel.Size = new Size(218, 20); providerMessagesLabel.TabIndex = 1; providerMessagesLabel.Text = "Avisos originales del proveedor";
        scannerReport.BackColor = Color.White; scannerReport.DetectUrls = false; scannerReport.Dock = DockStyle.Fill; scannerReport.ForeColor = ink; scannerReport.Location = new Point(3, 33); scannerReport.Name = "scannerReport"; scannerReport.ReadOnly = true; scannerReport.Size = new Size(710, 105); scannerReport.TabIndex = 2;
        scannerReport.Text = "Sin informe. Las calificaciones y observaciones aparecerán aquí cuando el proveedor las entregue. También puedes importar un informe JSON propio sin conectarte a la API.";
        providerMessages.BackColor = Color.White; providerMessages.DetectUrls = false; providerMessages.Dock = DockStyle.Fill; providerMessages.ForeColor = ink; providerMessages.Location = new Point(719, 33); providerMessages.Name = "providerMessages"; providerMessages.ReadOnly = true; providerMessages.Size = new Size(302, 105); providerMessages.TabIndex = 3;
        providerMessages.Text = "Se muestran todos los avisos recibidos mediante info, sin traducir ni omitir contenido. No hay avisos descargados todavía.";

        SetupTab(aboutTab, "aboutTab", aboutLayout, 6, "Acerca de");
        aboutLayout.ColumnCount = 1; aboutLayout.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 20));
        aboutLayout.Controls.Add(aboutLogo, 0, 0); aboutLayout.Controls.Add(aboutDescription, 0, 1); aboutLayout.Controls.Add(restartActions, 0, 2);
        aboutLayout.Dock = DockStyle.Fill; aboutLayout.ForeColor = ink; aboutLayout.Location = new Point(0, 0); aboutLayout.Name = "aboutLayout"; aboutLayout.Padding = new Padding(20); aboutLayout.RowCount = 3;
        aboutLayout.RowStyles.Add(new RowStyle(SizeType.Absolute, 105)); aboutLayout.RowStyles.Add(new RowStyle(SizeType.Percent, 100)); aboutLayout.RowStyles.Add(new RowStyle(SizeType.Absolute, 60));
        aboutLayout.Size = new Size(1054, 506); aboutLayout.TabIndex = 0;
        aboutLogo.AccessibleName = "Logo de zenteTo"; aboutLogo.Dock = DockStyle.Fill; aboutLogo.Image = (Image)resources.GetObject("aboutLogo.Image"); aboutLogo.Location = new Point(23, 23); aboutLogo.Name = "aboutLogo"; aboutLogo.Size = new Size(1008, 99);
        aboutLogo.SizeMode = PictureBoxSizeMode.Zoom; aboutLogo.TabIndex = 0; aboutLogo.TabStop = false;
        aboutDescription.BackColor = Color.White; aboutDescription.BorderStyle = BorderStyle.None; aboutDescription.DetectUrls = false; aboutDescription.Dock = DockStyle.Fill; aboutDescription.Font = new Font("Segoe UI", 10F); aboutDescription.ForeColor = ink;
        aboutDescription.Location = new Point(23, 128); aboutDescription.Name = "aboutDescription"; aboutDescription.ReadOnly = true; aboutDescription.ScrollBars = RichTextBoxScrollBars.Vertical; aboutDescription.Size = new Size(1008, 295); aboutDescription.TabIndex = 0;
        aboutDescription.Text = resources.GetString("aboutDescription.Text");
        restartActions.AutoScroll = true; restartActions.Controls.Add(restartButton);
        restartActions.Dock = DockStyle.Fill; restartActions.ForeColor = ink; restartActions.Location = new Point(23, 429); restartActions.Name = "restartActions"; restartActions.Padding = new Padding(8); restartActions.Size = new Size(1008, 54); restartActions.TabIndex = 1;
        SetupButton(restartButton, "restartButton", "Reiniciar Windows…", 12, 12, 170, 40, 0, false, ActionButton_Click);

        SetupTab(helpTab, "helpTab", helpLayout, 7, "Ayuda"); helpTab.Padding = new Padding(12);
        helpLayout.ColumnCount = 1; helpLayout.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
        helpLayout.Controls.Add(helpSummary, 0, 0); helpLayout.Controls.Add(helpSearch, 0, 1); helpLayout.Controls.Add(helpColumns, 0, 2);
        helpLayout.Dock = DockStyle.Fill; helpLayout.ForeColor = ink; helpLayout.Location = new Point(12, 12); helpLayout.Name = "helpLayout"; helpLayout.RowCount = 3;
        helpLayout.RowStyles.Add(new RowStyle(SizeType.Absolute, 65)); helpLayout.RowStyles.Add(new RowStyle(SizeType.Absolute, 38)); helpLayout.RowStyles.Add(new RowStyle(SizeType.Percent, 100));
        helpLayout.Size = new Size(1030, 482); helpLayout.TabIndex = 0;
        helpSummary.Dock = DockStyle.Fill; helpSummary.ForeColor = ink; helpSummary.Location = new Point(3, 0); helpSummary.Name = "helpSummary"; helpSummary.Size = new Size(1024, 65); helpSummary.TabIndex = 0;
        helpSummary.Text = "Guía de uso y seguridad · Riesgos conocidos, condiciones y mitigaciones.\nInformación educativa: no es un diagnóstico de vulnerabilidades de este equipo. Revisión: 31/10/2026.";
        helpSearch.BackColor = Color.White; helpSearch.Dock = DockStyle.Fill; helpSearch.ForeColor = ink; helpSearch.Location = new Point(3, 68); helpSearch.Name = "helpSearch"; helpSearch.PlaceholderText = "Buscar un tema: TLS, POODLE, RC4, DHE, FIPS, respaldo…";
        helpSearch.Size = new Size(1024, 27); helpSearch.TabIndex = 1; helpSearch.TextChanged += HelpSearch_TextChanged;
        helpColumns.ColumnCount = 2; helpColumns.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 30)); helpColumns.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 70));
        helpColumns.Controls.Add(helpTopics, 0, 0); helpColumns.Controls.Add(helpText, 1, 0);
        helpColumns.Dock = DockStyle.Fill; helpColumns.ForeColor = ink; helpColumns.Location = new Point(3, 106); helpColumns.Name = "helpColumns"; helpColumns.RowCount = 1;
        helpColumns.RowStyles.Add(new RowStyle(SizeType.Percent, 100)); helpColumns.Size = new Size(1024, 373); helpColumns.TabIndex = 2;
        helpTopics.BackColor = Color.White; helpTopics.Dock = DockStyle.Fill; helpTopics.ForeColor = ink; helpTopics.HorizontalScrollbar = true; helpTopics.IntegralHeight = false; helpTopics.Location = new Point(0, 0); helpTopics.Margin = new Padding(0, 0, 10, 0);
        helpTopics.Name = "helpTopics"; helpTopics.Size = new Size(297, 373); helpTopics.TabIndex = 0; helpTopics.SelectedIndexChanged += HelpTopics_SelectedIndexChanged;
        helpText.BackColor = Color.White; helpText.BorderStyle = BorderStyle.FixedSingle; helpText.DetectUrls = false; helpText.Dock = DockStyle.Fill; helpText.Font = new Font("Segoe UI", 10F); helpText.ForeColor = ink; helpText.Location = new Point(307, 0); helpText.Margin = new Padding(0);
        helpText.Name = "helpText"; helpText.ReadOnly = true; helpText.ScrollBars = RichTextBoxScrollBars.Vertical; helpText.Size = new Size(717, 373); helpText.TabIndex = 1;
        helpText.Text = "Selecciona un tema para leer la explicación y sus fuentes técnicas. La ayuda funciona sin conexión.";

        mainActions.AutoScroll = true; mainActions.BackColor = light; mainActions.Controls.AddRange([readMachineButton, backupButton, previewButton, exportButton, applyButton, restoreButton]);
        mainActions.Dock = DockStyle.Fill; mainActions.ForeColor = ink; mainActions.Location = new Point(21, 638); mainActions.Name = "mainActions"; mainActions.Padding = new Padding(8); mainActions.Size = new Size(1062, 54); mainActions.TabIndex = 2;
        SetupButton(readMachineButton, "readMachineButton", "Leer configuración", 12, 12, 160, 40, 0, true, ActionButton_Click);
        SetupButton(backupButton, "backupButton", "Crear respaldo…", 180, 12, 145, 40, 1, false, ActionButton_Click);
        SetupButton(previewButton, "previewButton", "Revisar cambios", 333, 12, 144, 40, 2, false, ActionButton_Click);
        SetupButton(exportButton, "exportButton", "Exportar .reg…", 485, 12, 133, 40, 3, false, ActionButton_Click);
        SetupButton(applyButton, "applyButton", "Aplicar…", 626, 12, 95, 40, 4, true, ActionButton_Click);
        SetupButton(restoreButton, "restoreButton", "Restaurar respaldo…", 729, 12, 172, 40, 5, false, ActionButton_Click);
        status.BackColor = light; status.Dock = DockStyle.Fill; status.ForeColor = ink; status.Location = new Point(21, 695); status.Name = "status"; status.Padding = new Padding(8, 3, 0, 0); status.Size = new Size(1062, 28); status.TabIndex = 3; status.Text = "Listo";

        AutoScaleDimensions = new SizeF(8F, 20F);
        titleLabel.Font = new Font("Segoe UI", 11F, FontStyle.Regular); titleLabel.ForeColor = accent;
        aboutDescription.Font = new Font("Segoe UI", 10F, FontStyle.Regular); aboutDescription.ForeColor = ink; aboutDescription.BackColor = page;
        aboutLayout.Resize += AboutLayout_Resize;
        helpText.ForeColor = ink;
        foreach (var box in new[] { helpText, aboutDescription, scannerReport, providerMessages }) box.BorderStyle = BorderStyle.None;
        helpSummary.Font = new Font("Segoe UI", 10F, FontStyle.Regular); scannerDescription.Font = new Font("Segoe UI", 10F, FontStyle.Regular);
        foreach (var grid in new[] { settings, advanced }) { grid.CellBorderStyle = DataGridViewCellBorderStyle.SingleHorizontal; grid.ColumnHeadersBorderStyle = DataGridViewHeaderBorderStyle.None; }
        templateLayout.AutoScrollMinSize = new Size(0, 490);
        helpTopics.DrawMode = DrawMode.OwnerDrawFixed; helpTopics.ItemHeight = 23; helpTopics.DrawItem += BrandList_DrawItem;
        ((ListBox)suites).ItemHeight = 23;
        sites.DrawMode = DrawMode.OwnerDrawFixed; sites.ItemHeight = 23; sites.DrawItem += BrandList_DrawItem;

        protocolGroups.Dock = DockStyle.Fill; protocolGroups.Padding = new Padding(16); protocolGroups.ColumnCount = 4; protocolGroups.RowCount = 5; protocolGroups.Name = "protocolGroups";
        for (int i = 0; i < 4; i++) protocolGroups.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 25));
        protocolGroups.RowStyles.Add(new RowStyle(SizeType.Absolute, 28)); protocolGroups.RowStyles.Add(new RowStyle(SizeType.Percent, 50)); protocolGroups.RowStyles.Add(new RowStyle(SizeType.Absolute, 28)); protocolGroups.RowStyles.Add(new RowStyle(SizeType.Percent, 50)); protocolGroups.RowStyles.Add(new RowStyle(SizeType.Absolute, 48));
        protocolLegend.Text = "Marcado: habilitado · Sin marcar: deshabilitado · Marca gris: predeterminado de Windows. Los cambios se preparan hasta pulsar Aplicar."; protocolLegend.Dock = DockStyle.Fill; protocolLegend.ForeColor = ink;
        protocolGroups.Controls.Add(protocolLegend, 0, 4); protocolGroups.SetColumnSpan(protocolLegend, 4);
        suites.CheckOnClick = true; suites.ItemCheck += Suites_ItemCheck;
        SetupProtocolList(serverProtocolsList, "serverProtocolsList", 0, 1, "Protocolos de servidor", 1);
        SetupProtocolList(clientProtocolsList, "clientProtocolsList", 0, 3, "Protocolos de cliente", 1);
        SetupProtocolList(ciphersList, "ciphersList", 1, 1, "Cifrados", 3);
        SetupProtocolList(hashesList, "hashesList", 2, 1, "Hashes", 3);
        SetupProtocolList(keyExchangesList, "keyExchangesList", 3, 1, "Intercambio de claves", 3);

        Icon = (Icon)resources.GetObject("$this.Icon"); AutoScaleMode = AutoScaleMode.Font; BackColor = page; ClientSize = new Size(1104, 741); Controls.Add(mainLayout);
        Font = new Font("Segoe UI", 10F); MinimumSize = new Size(900, 650); Name = "MainForm"; Text = "zenteTo Protege · Configuración TLS de Windows";
        FormClosing += MainForm_FormClosing;

        foreach (var control in suspended) control.ResumeLayout(false);
        foreach (var item in initialized) item.EndInit();
        foreach (var control in new Control[] { headerLayout, suiteLayout, suiteActions, templateLayout, presetActions, templateFileActions, discoveryActions, siteActions, scannerInputs, scannerActions, scannerResults, restartActions, helpLayout, mainActions }) control.PerformLayout();
        ResumeLayout(false);
    }
}
