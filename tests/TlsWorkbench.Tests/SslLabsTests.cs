/*
 * Tests the SSL Labs client and the window's external-analysis tab. StandIn is a class fixture
 * shared by the tests in SslLabsTests: it runs stubs/ssllabs_standin.py under python3 on a free
 * loopback port, points SSLLABS_API_URL at that port and waits until it accepts connections. The
 * window tests drive MainForm through Ui.Run: they press buttons, answer confirmation dialogs with
 * Ui.Answer and poll the status label with Ui.Until while messages are pumped. The remaining tests
 * call SslLabsClient's static checks, ParseReport and SslLabsPresentation directly, or give the
 * client a fixed HTTP answer through the Answer handler.
 */
using System.Diagnostics;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;

namespace TlsWorkbench.Tests;

/// <summary>Runs stubs/ssllabs_standin.py on a free loopback port and points the program at it.</summary>
public sealed class StandIn : IDisposable
{
    private readonly Process process;
    public StandIn()
    {
        // Binding to port 0 lets the system choose a free port, and the listener is stopped right
        // away so the script can bind that port.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        // The loop walks up the parent folders from the test output folder until one of them
        // contains stubs.
        string root = AppContext.BaseDirectory;
        while (!Directory.Exists(Path.Combine(root, "stubs"))) root = Path.GetDirectoryName(root)!;
        process = Process.Start(new ProcessStartInfo("python3", $"\"{Path.Combine(root, "stubs", "ssllabs_standin.py")}\" {port}") { UseShellExecute = false, RedirectStandardError = true })!;
        // Standard error is redirected and read asynchronously with an empty handler, so the
        // script's output is drained and discarded.
        process.ErrorDataReceived += (_, _) => { };
        process.BeginErrorReadLine();
        // The variable is set for the whole process, so every client created during these tests is
        // aimed at the local port; Dispose clears it.
        Environment.SetEnvironmentVariable("SSLLABS_API_URL", $"http://127.0.0.1:{port}/api/v4/");
        // The loop tries to connect up to 100 times, 100 ms apart, which is about 10 seconds. The
        // constructor returns on the first successful connection; if every try fails it simply
        // ends after the last one.
        for (int i = 0; i < 100; i++)
        {
            try { using var client = new TcpClient("127.0.0.1", port); return; }
            catch (SocketException) { Thread.Sleep(100); }
        }
    }
    /// <summary>
    /// Kill ends the script, and the variable is reset so that it no longer points at the closed
    /// port.
    /// </summary>
    public void Dispose() { process.Kill(); Environment.SetEnvironmentVariable("SSLLABS_API_URL", null); }
}

/// <summary>
/// xUnit creates one StandIn for all the tests in this class and passes it to the constructor.
/// </summary>
public class SslLabsTests(StandIn standIn) : IClassFixture<StandIn>
{
    /// <summary>
    /// A Progress with no handler, for calls that need a progress sink whose reports are not
    /// checked.
    /// </summary>
    static readonly IProgress<SslLabsReport> Ignore = new Progress<SslLabsReport>();

    /// <summary>
    /// Returns the given status and body for any request, so the client's error handling can be
    /// tested without a network.
    /// </summary>
    sealed class Answer(HttpStatusCode status, string body) : HttpMessageHandler
    {
        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken) =>
            Task.FromResult(new HttpResponseMessage(status) { Content = new StringContent(body) });
    }

    static void Setup(Form form, string email, string domain)
    {
        form.Find<TextBox>("scannerEmail").Text = email;
        form.Find<TextBox>("domain").Text = domain;
        form.Find<CheckBox>("scanPermission").Checked = true;
    }

    [Fact]
    public void ExternalAnalysisChecksTheServiceThenAnalyzesUntilReady()
    {
        Assert.NotNull(standIn);
        Ui.Run(form =>
        {
            // The spaces around the email and the mixed-case domain with a trailing dot test
            // normalization, and the report later shows localhost.
            Setup(form, " yo@ejemplo.org ", "LocalHost.");
            var status = form.Find<Label>("scannerStatus");
            form.Press("checkServiceButton");
            // The service check runs asynchronously, so the label is polled; its text ends with
            // the number of busy assessments out of 25.
            Assert.True(Ui.Until(() => status.Text.StartsWith("Disponibilidad: ")));
            Assert.EndsWith("/25 evaluaciones ocupadas. Lee todos los avisos antes de analizar.", status.Text);
            Assert.StartsWith("Servicio local de prueba", form.Find<RichTextBox>("providerMessages").Text);
            var seen = new HashSet<string>();
            // Answer starts its timer before the press, so the modal confirmation opened by
            // startScanButton is closed with Yes.
            Ui.Answer(DialogResult.Yes);
            form.Press("startScanButton");
            // Every label text seen while polling is kept, so the intermediate states can be
            // checked once the report is ready; the wait here is 40 seconds.
            Assert.True(Ui.Until(() => { seen.Add(status.Text); return status.Text == "Informe listo."; }, 40));
            Assert.Contains("SSL Labs está resolviendo el dominio…", seen);
            Assert.Contains("Análisis en curso en SSL Labs…", seen);
            Assert.Contains("Dominio: localhost" + Environment.NewLine + "Estado: Informe listo." + Environment.NewLine + "· 127.0.0.1 (localhost) · Calificación: Sin dato · ", form.Find<RichTextBox>("scannerReport").Text);
        });
    }

    [Fact]
    public void ExternalAnalysisReportsCancellationUnresolvableNamesAndBadInput()
    {
        Ui.Run(form =>
        {
            var status = form.Find<Label>("scannerStatus");
            Setup(form, "yo@ejemplo", "localhost");
            // An email with no dot in its domain is refused and the error dialog is closed with
            // OK; the status is asserted right after the press, without polling.
            Ui.Answer(DialogResult.OK);
            form.Press("checkServiceButton");
            Assert.Equal("No se pudo completar la consulta.", status.Text);
            // nadie.invalid cannot be resolved, so the service ends in an error state, and the
            // report shows the service's message.
            Setup(form, "yo@ejemplo.org", "nadie.invalid");
            form.Press("checkServiceButton");
            Assert.True(Ui.Until(() => status.Text.StartsWith("Disponibilidad: ")));
            Ui.Answer(DialogResult.Yes);
            form.Press("startScanButton");
            Assert.True(Ui.Until(() => status.Text == "SSL Labs no pudo completar el análisis."));
            Assert.Contains("Mensaje: Unable to resolve domain name", form.Find<RichTextBox>("scannerReport").Text);
            form.Find<TextBox>("domain").Text = "localhost";
            // With forceNewScan ticked, the test waits until cancel is enabled, presses it, and
            // then expects the start button to be enabled again.
            form.Find<CheckBox>("forceNewScan").Checked = true;
            Ui.Answer(DialogResult.Yes);
            form.Press("startScanButton");
            Assert.True(Ui.Until(() => form.Find<Button>("cancelScanButton").Enabled));
            form.Press("cancelScanButton");
            Assert.True(Ui.Until(() => status.Text.StartsWith("Consulta cancelada")));
            Assert.True(form.Find<Button>("startScanButton").Enabled);
        });
    }

    [Theory]
    [InlineData("")]
    [InlineData("yo@ejemplo")]
    [InlineData("yo@ejemplo.")]
    [InlineData("yo@a@ejemplo.org")]
    [InlineData("yo @ejemplo.org")]
    public void ValidateEmailRefusesWhatIsNotOneRegisteredAddress(string email)
    {
        // Each InlineData address is refused. A 243-character local part plus @ejemplo.org, 255
        // characters in all, is refused too, and a valid address comes back trimmed.
        Assert.Throws<FormatException>(() => SslLabsClient.ValidateEmail(email));
        Assert.Throws<FormatException>(() => SslLabsClient.ValidateEmail(new string('a', 243) + "@ejemplo.org"));
        Assert.Equal("yo@ejemplo.org", SslLabsClient.ValidateEmail(" yo@ejemplo.org "));
    }

    [Fact]
    public void NormalizeHostAcceptsOnlyDnsNames()
    {
        // A URL with a scheme is refused, while a bare name is trimmed, lower-cased and loses its
        // trailing dot.
        Assert.Equal("Escribe un dominio DNS válido, sin prefijo https://, puerto ni ruta.", Assert.Throws<FormatException>(() => SslLabsClient.NormalizeHost("https://ejemplo.org")).Message);
        Assert.Equal("ejemplo.org", SslLabsClient.NormalizeHost(" Ejemplo.ORG. "));
    }

    /// <summary>
    /// Text that is not JSON, a JSON array, and an object whose status is a number are all refused
    /// with FormatException.
    /// </summary>
    [Theory]
    [InlineData("no es json")]
    [InlineData("[]")]
    [InlineData("{\"host\":\"a.org\",\"status\":1}")]
    public void ParseReportRefusesAnythingButAReport(string json) =>
        Assert.Throws<FormatException>(() => SslLabsClient.ParseReport(json));

    [Fact]
    public void AnImportedReportShowsItsGradesAndUnverifiedSource()
    {
        // Passing true to Render puts the unverified-source line first. An endpoint with a
        // serverName shows it in parentheses, hasWarnings adds "con advertencias", and a
        // statusMessage follows the grade.
        var report = SslLabsClient.ParseReport("{\"host\":\"ejemplo.org\",\"status\":\"READY\",\"endpoints\":[{\"ipAddress\":\"192.0.2.1\",\"grade\":\"A+\",\"statusMessage\":\"Ready\"},{\"ipAddress\":\"192.0.2.2\",\"serverName\":\"b.ejemplo.org\",\"grade\":\"B\",\"hasWarnings\":true}]}");
        Assert.Equal(string.Join(Environment.NewLine,
            "Fuente: archivo JSON importado; su origen no se verifica.", "Dominio: ejemplo.org", "Estado: Informe listo.",
            "· 192.0.2.1 · Calificación: A+ · Ready", "· 192.0.2.2 (b.ejemplo.org) · Calificación: B con advertencias"), SslLabsPresentation.Render(report, true));
        // A state that has no Spanish text is shown raw after a label.
        Assert.Equal("Estado de SSL Labs: QUEUED", SslLabsPresentation.State("QUEUED"));
    }

    [Theory]
    [InlineData(441, "el correo no está registrado en la API")]
    [InlineData(429, "demasiadas solicitudes")]
    [InlineData(503, "el servicio no está disponible")]
    [InlineData(529, "el servicio está sobrecargado")]
    public async Task AnErrorStatusIsExplainedWithTheServiceMessages(int status, string reason)
    {
        // The client joins the status code, a Spanish reason for it and the service's error
        // message at the end.
        using var client = new SslLabsClient(new HttpClient(new Answer((HttpStatusCode)status, "{\"errors\":[{\"message\":\"detalle del servicio\"}]}")), new Uri("http://127.0.0.1/api/v4/"));
        var error = await Assert.ThrowsAsync<HttpRequestException>(() => client.GetInfoAsync("yo@ejemplo.org", CancellationToken.None));
        Assert.StartsWith($"SSL Labs respondió con el estado {status}: {reason}", error.Message);
        Assert.EndsWith(" detalle del servicio", error.Message);
    }

    [Fact]
    public async Task AnalyzeRefusesWhenTheServiceIsFullAndWithoutAnEmail()
    {
        using var client = new SslLabsClient(null, null);
        // An info that describes a full service is refused with InvalidOperationException. An
        // empty email reaches the service, and its 400 answer comes back as HttpRequestException
        // carrying the reason and the service's message.
        await Assert.ThrowsAsync<InvalidOperationException>(() => client.AnalyzeAsync("localhost", "yo@ejemplo.org", new SslLabsInfo(2, 2, 0, []), false, Ignore, CancellationToken.None));
        var error = await Assert.ThrowsAsync<HttpRequestException>(() => client.AnalyzeAsync("localhost", "", null, false, Ignore, CancellationToken.None));
        Assert.Equal("SSL Labs respondió con el estado 400: la solicitud no fue aceptada. The email header is required", error.Message);
    }
}
