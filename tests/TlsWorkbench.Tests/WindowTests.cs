/*
 * Drives the main window through its controls and checks both what it shows and the registry plan
 * it builds. Most tests create a Sandbox and run the form with Ui.Run or box.RunInFolder. Any
 * dialog an action raises is answered by a Ui.Answer queued before that action, so the answer must
 * come before the Press or Close. Row finds grid rows by their Setting tag, and Plan captures the
 * preview dialog's text, so many checks are made on the exported registry text.
 */
namespace TlsWorkbench.Tests;

public class WindowTests
{
    /// <summary>
    /// Single throws unless exactly one row matches, so a setting name that appears in more than
    /// one group must be given its group.
    /// </summary>
    static DataGridViewRow Row(Form form, string grid, string setting, string? group = null) =>
        form.Find<DataGridView>(grid).Rows.Cast<DataGridViewRow>().Single(r => r.Tag is Setting s && s.Name == setting && (group is null || s.Group == group));

    /// <summary>The profile as the window last synced it into the plan; the same plan Apply writes.</summary>
    static string Plan(Form form)
    {
        // Starts empty, so if the preview raises no dialog the method returns "".
        string text = "";
        // The callback joins the dialog title and its only TextBox with "\n", which is why plan
        // assertions can start with the title line.
        Ui.Answer(DialogResult.OK, dialog => text = dialog.Text + "\n" + dialog.Controls.OfType<TextBox>().Single().Text);
        form.Press("previewButton");
        return text;
    }

    [Fact]
    public void StartOpensOnAnEmptyProfileWithTemplatesAndHelp()
    {
        using var box = new Sandbox();
        Profile.Preset("best").Save(box.File("b.ictpl"));
        box.RunInFolder(form =>
        {
            Assert.Equal("Listo · Los cambios se preparan sin modificar el equipo", form.Find<Label>("status").Text);
            Assert.Equal("Sin título", form.Find<TextBox>("profileName").Text);
            Assert.Equal(box.File("b.ictpl"), form.Find<ComboBox>("discovered").SelectedItem);
            Assert.Equal(HelpContent.Topics.Count, form.Find<ListBox>("helpTopics").Items.Count);
            // With an empty profile, every cipher sits in the third, Indeterminate state.
            Assert.All(form.Find<CheckedListBox>("ciphersList").Items.Cast<object>(), (_, i) => Assert.Equal(CheckState.Indeterminate, form.Find<CheckedListBox>("ciphersList").GetItemCheckState(i)));
        });
    }

    [Fact]
    public void ProtocolListsCycleThroughDisabledDefaultAndEnabled()
    {
        using var box = new Sandbox();
        Ui.Run(form =>
        {
            var list = form.Find<CheckedListBox>("clientProtocolsList");
            // The item is found by its display text rather than a fixed index.
            int tls = list.Items.Cast<object>().Select(i => i.ToString()).ToList().IndexOf("TLS 1.2");
            // Column 2 holds the value that is written to the registry.
            var cell = Row(form, "settings", "TLS 1.2", "clientProtocols").Cells[2];
            // The cycle is Checked to "-1", then Unchecked to "0", then checking again gives
            // Indeterminate with an empty value; the fourth call returns to Checked.
            list.SetItemChecked(tls, true);
            Assert.Equal((CheckState.Checked, "-1"), (list.GetItemCheckState(tls), cell.Value));
            list.SetItemChecked(tls, false);
            Assert.Equal((CheckState.Unchecked, "0"), (list.GetItemCheckState(tls), cell.Value));
            list.SetItemChecked(tls, true);
            Assert.Equal((CheckState.Indeterminate, ""), (list.GetItemCheckState(tls), cell.Value));
            list.SetItemChecked(tls, true);
            Assert.StartsWith("Cambios pendientes", form.Find<Label>("status").Text);
            // The stored "-1" is exported as dword:ffffffff, its 32-bit two's complement.
            Assert.Contains("[HKEY_LOCAL_MACHINE\\SYSTEM\\CurrentControlSet\\Control\\SecurityProviders\\SCHANNEL\\Protocols\\TLS 1.2\\Client]\r\n\"Enabled\"=dword:ffffffff", Plan(form));
        });
    }

    [Fact]
    public void AdvancedGridEditsTheDheLengthAndFipsPolicy()
    {
        using var box = new Sandbox();
        Ui.Run(form =>
        {
            Assert.Equal("Opciones avanzadas", Row(form, "advanced", "FIPS Algorithm Policy").Cells[0].Value);
            Assert.Equal("Política de algoritmos FIPS", Row(form, "advanced", "FIPS Algorithm Policy").Cells[1].Value);
            Row(form, "advanced", "DHE Minimum Key Length").Cells[2].Value = "3072";
            Row(form, "advanced", "FIPS Algorithm Policy").Cells[2].Value = "1";
            string plan = Plan(form);
            // 3072 is 0xC00, hence dword:00000c00.
            Assert.Contains("\"ServerMinKeyBitLength\"=dword:00000c00", plan);
            Assert.Contains("[HKEY_LOCAL_MACHINE\\SYSTEM\\CurrentControlSet\\Control\\Lsa\\FipsAlgorithmPolicy]\r\n\"Enabled\"=dword:00000001", plan);
        });
    }

    [Fact]
    public void CipherSuitesAreAddedMovedCheckedAndRemoved()
    {
        using var box = new Sandbox();
        Ui.Run(form =>
        {
            var suites = form.Find<CheckedListBox>("suites");
            Assert.Equal(Profile.Preset("best").Suites, suites.Items.Cast<string>());
            Assert.Empty(suites.CheckedItems);
            // Unchecking suiteDefault enables the suite list for editing.
            form.Find<CheckBox>("suiteDefault").Checked = false;
            Assert.True(suites.Enabled);
            // The padding spaces are trimmed, since the suite is later matched as
            // "TLS_PROPIO_SHA256".
            form.Find<TextBox>("suiteText").Text = " TLS_PROPIO_SHA256 ";
            form.Press("addSuiteButton");
            int last = suites.Items.Count - 1;
            suites.SelectedIndex = last;
            form.Press("upSuiteButton");
            // A newly added suite arrives checked, and moving it up keeps its check mark.
            Assert.Equal(("TLS_PROPIO_SHA256", true), (suites.Items[last - 1], suites.GetItemChecked(last - 1)));
            suites.SetItemChecked(0, true);
            // Only item 0 and the custom suite are checked, and Functions lists them in list
            // order, separated by commas.
            Assert.Contains("\"Functions\"=\"" + suites.Items[0] + ",TLS_PROPIO_SHA256\"", Plan(form));
            suites.SelectedIndex = last - 1;
            form.Press("removeSuiteButton");
            Assert.DoesNotContain("TLS_PROPIO_SHA256", suites.Items.Cast<string>());
        });
    }

    [Fact]
    public void TemplatesTabLoadsPresetsAndTemplatesIntoTheProfile()
    {
        using var box = new Sandbox();
        File.WriteAllText(box.File("parcial.ictpl"), "<iisCryptoTemplate version=\"3\"><header><name>Parcial</name><author>Ana</author></header><schannel><ciphers><templateItem name=\"AES 128/128\" value=\"0\" /></ciphers></schannel></iisCryptoTemplate>");
        box.RunInFolder(form =>
        {
            // The OS is chosen before the preset button is pressed.
            form.Find<ComboBox>("templateOs").SelectedItem = "Windows2022";
            form.Press("strictPresetButton");
            Assert.Equal("Estricto", form.Find<TextBox>("profileName").Text);
            Assert.Equal("Perfil histórico de 2020 preparado: Estricto", form.Find<Label>("status").Text);
            Assert.Equal("TLS_AES_256_GCM_SHA384", form.Find<CheckedListBox>("suites").CheckedItems[0]);
            // The preset counts as pending work, so loading over it asks first; No keeps it.
            Ui.Answer(DialogResult.No);
            form.Press("loadDiscoveredButton");
            Assert.Equal("Estricto", form.Find<TextBox>("profileName").Text);
            Ui.Answer(DialogResult.Yes);
            form.Press("loadDiscoveredButton");
            Assert.Equal(("Parcial", "Ana"), (form.Find<TextBox>("profileName").Text, form.Find<TextBox>("author").Text));
            Assert.Equal("0", Row(form, "settings", "AES 128/128").Cells[2].Value);
            Assert.Equal("2048", Row(form, "advanced", "DHE Minimum Key Length").Cells[2].Value);
        });
    }

    [Fact]
    public void LocalSitesListsTheHttpsBindingsOfApplicationHostConfig()
    {
        using var box = new Sandbox();
        box.RunInFolder(form =>
        {
            form.Press("refreshSitesButton");
            Assert.Equal("Se encontraron 0 enlaces HTTPS de IIS", form.Find<Label>("status").Text);
            // The config folder is built under the sandbox folder, and the refresh after it reads
            // the file placed there.
            string config = Directory.CreateDirectory(Path.Combine(box.Folder, "System32", "inetsrv", "config")).FullName;
            File.WriteAllText(Path.Combine(config, "applicationHost.config"), "<configuration><system.applicationHost><sites>"
                + "<site name=\"Tienda\"><bindings><binding protocol=\"https\" bindingInformation=\"*:443:tienda.ejemplo.org\" /><binding protocol=\"http\" bindingInformation=\"*:80:\" /></bindings></site>"
                + "<site name=\"Intranet\"><bindings><binding protocol=\"https\" bindingInformation=\"*:8443:\" /></bindings></site>"
                + "<site name=\"Vacio\" /></sites></system.applicationHost></configuration>");
            form.Press("refreshSitesButton");
            // Only https bindings appear, as "site | bindingInformation"; the http binding and the
            // site without bindings add nothing.
            Assert.Equal(["Tienda | *:443:tienda.ejemplo.org", "Intranet | *:8443:"], form.Find<ListBox>("sites").Items.Cast<string>());
            Assert.Equal("Se encontraron 2 enlaces HTTPS de IIS", form.Find<Label>("status").Text);
        });
    }

    [Fact]
    public void RestartAsksThenStartsShutdown()
    {
        using var box = new Sandbox();
        // A fake shutdown.exe shell script writes its arguments to a .args file beside it; this
        // needs a Unix shell and chmod.
        File.WriteAllText(box.File("shutdown.exe"), "#!/bin/sh\necho \"$*\" > \"$0.args\"\n");
        System.Diagnostics.Process.Start("chmod", "+x " + box.File("shutdown.exe")).WaitForExit();
        string path = Environment.GetEnvironmentVariable("PATH")!;
        // The sandbox is put first on PATH so the fake is found first; the finally block restores
        // the old PATH.
        Environment.SetEnvironmentVariable("PATH", box.Folder + Path.PathSeparator + path);
        try
        {
            Ui.Run(form =>
            {
                Ui.Answer(DialogResult.No);
                form.Press("restartButton");
                // Answering No must not start the process, so no .args file exists yet.
                Assert.False(File.Exists(box.File("shutdown.exe.args")));
                Ui.Answer(DialogResult.Yes);
                form.Press("restartButton");
                // Until polls because the process runs apart from the test; it waits for non-empty
                // content, since the file can exist before echo has written it.
                Assert.True(Ui.Until(() => File.Exists(box.File("shutdown.exe.args")) && File.ReadAllText(box.File("shutdown.exe.args")) != ""));
                // echo appends the trailing newline.
                Assert.Equal("/r /t 0\n", File.ReadAllText(box.File("shutdown.exe.args")));
            });
        }
        finally { Environment.SetEnvironmentVariable("PATH", path); }
    }

    [Fact]
    public void HelpSearchIgnoresAccentsAndCaseAndShowsTheTopic()
    {
        Ui.Run(form =>
        {
            var topics = form.Find<ListBox>("helpTopics");
            var text = form.Find<RichTextBox>("helpText");
            form.Find<TabControl>("tabs").SelectedTab = form.Find<TabPage>("helpTab");
            // DoEvents lets the tab switch render before the font of the help text is inspected.
            Application.DoEvents();
            text.Select(0, 3);
            // The first characters of the shown topic are bold.
            Assert.True(text.SelectionFont.Bold);
            var search = form.Find<TextBox>("helpSearch");
            search.Text = "poodle";
            Assert.Equal(["04 · Protocolos antiguos y POODLE"], topics.Items.Cast<HelpTopic>().Select(t => t.Title));
            Assert.StartsWith("04 · Protocolos antiguos y POODLE" + Environment.NewLine, text.Text);
            // "ANO" still finds "tamaño", because the search folds case and accents.
            search.Text = "ANO";
            Assert.Contains("12 · DHE y Logjam: grupos y tamaño", topics.Items.Cast<HelpTopic>().Select(t => t.Title));
            search.Text = "xyzzy";
            // A search with no match empties the list and shows a notice instead of a topic.
            Assert.Empty(topics.Items);
            Assert.StartsWith("No hay temas que coincidan.", text.Text);
        });
    }

    [Fact]
    public void MainActionsReadTheMachineAndReviewThePlan()
    {
        using var box = new Sandbox();
        // The sandbox store is seeded with MD5 disabled before the window reads it.
        box.Store.Write(new Change(@"SYSTEM\CurrentControlSet\Control\SecurityProviders\SCHANNEL\Hashes\MD5", "Enabled", "DWord", "0"));
        Ui.Run(form =>
        {
            form.Press("readMachineButton");
            Assert.Equal("Configuración del equipo leída", form.Find<Label>("status").Text);
            Assert.Equal("Equipo " + Environment.MachineName, form.Find<TextBox>("profileName").Text);
            // Item 0 of hashesList shows the seeded value as Unchecked.
            Assert.Equal(CheckState.Unchecked, form.Find<CheckedListBox>("hashesList").GetItemCheckState(0));
            string plan = Plan(form);
            // The header counts every Catalog address, so reading the machine fills in all values.
            Assert.StartsWith("Plan de cambios del registro · " + Catalog.Addresses().Count() + " valores\n", plan);
            Assert.Contains("Hashes\\MD5]\r\n\"Enabled\"=dword:00000000", plan);
        });
    }

    [Fact]
    public void ClosingWithPendingChangesAsksFirst()
    {
        Ui.Run(form =>
        {
            // Editing the author alone counts as a pending change.
            form.Find<TextBox>("author").Text = "Ana";
            Ui.Answer(DialogResult.No);
            form.Close();
            // Answering No cancels the close, so the form stays visible.
            Assert.True(form.Visible);
            Ui.Answer(DialogResult.Yes);
            form.Close();
            // After Yes the form may be disposed or merely hidden, and either passes.
            Assert.True(form.IsDisposed || !form.Visible);
        });
    }
}
