/*
 * Drives the remote SSL Labs scanner panel through one click handler that four buttons share,
 * choosing the branch by the sender's control name. The handler either cancels, imports a local
 * JSON report, queries service availability, or starts an analysis. Starting requires a prior
 * availability result for the same email that is under five minutes old. scannerBusy and
 * scannerCancellation hold the in-flight request, and the finally block always clears them.
 * Closing the form cancels any request and disposes the shared client.
 */
using System.Security;
using System.Text.Json;

namespace TlsWorkbench;

public partial class MainForm : Form
{
    async void ScannerButton_Click(object? sender, EventArgs e)
    {
        if (IsDesignSession) return;
        var button = (Control)sender!;
        // Handled before the busy check so cancel still works while a request is in flight.
        if (button.Name == nameof(cancelScanButton)) { scannerCancellation?.Cancel(); return; }
        if (button.Name == nameof(importScanButton)) { RunAction(ImportScanReport); return; }
        // Blocks a second request while a previous awaited call is still running, since async void
        // handlers can re-enter.
        if (scannerBusy) return;
        try
        {
            if (!scanPermission.Checked) throw new InvalidOperationException("Confirma que puedes evaluar el dominio y que revisaste las condiciones del proveedor. La licencia MIT no autoriza por sí sola cualquier uso de la API.");
            var email = SslLabsClient.ValidateEmail(scannerEmail.Text);
            // Example: if availability was checked six minutes ago, or the email field has changed
            // since then, the start is refused until the service is queried again.
            if (button.Name == nameof(startScanButton) && (scannerInfo is null || scannerInfoEmail != email || DateTimeOffset.UtcNow - scannerInfoTime > TimeSpan.FromMinutes(5))) throw new InvalidOperationException("Consulta primero la disponibilidad y lee los avisos actuales de SSL Labs. Si cambias el correo o pasan cinco minutos, vuelve a consultarlos.");
            if (button.Name == nameof(startScanButton))
            {
                var normalized = SslLabsClient.NormalizeHost(domain.Text);
                // Declining returns from inside the try, so the finally block still runs and
                // re-enables the controls.
                if (MessageBox.Show(this, $"Se enviará el dominio {normalized} y el correo registrado a los servidores de Qualys SSL Labs. El proveedor puede conectarse al destino y conservar datos del análisis.\n\n¿Deseas iniciar la consulta para este dominio autorizado?", "Análisis remoto con Qualys SSL Labs", MessageBoxButtons.YesNo, MessageBoxIcon.Information) != DialogResult.Yes) return;
            }
            scannerBusy = true; SetScannerBusy(true);
            scannerCancellation = new();
            // Created on first use and reused for later requests until the form closes.
            sslLabsClient ??= new(null, null);
            if (button.Name == nameof(checkServiceButton))
            {
                scannerStatus.Text = "Consultando la disponibilidad de Qualys SSL Labs…";
                // Cleared before the await so that a failed check leaves no stale result and the
                // start button stays disabled.
                scannerInfo = null;
                var info = await sslLabsClient.GetInfoAsync(email, scannerCancellation.Token);
                // The form may have closed during the await, so controls are not touched after
                // that.
                if (IsDisposed || Disposing) return;
                scannerInfo = info; scannerInfoEmail = email; scannerInfoTime = DateTimeOffset.UtcNow;
                providerMessages.Text = info.Messages.Count == 0 ? "SSL Labs no remitió avisos en esta respuesta." : string.Join(Environment.NewLine + Environment.NewLine, info.Messages);
                scannerStatus.Text = $"Disponibilidad: {info.CurrentAssessments}/{info.MaxAssessments} evaluaciones ocupadas. Lee todos los avisos antes de analizar.";
            }
            else if (button.Name == nameof(startScanButton))
            {
                var normalized = SslLabsClient.NormalizeHost(domain.Text);
                scannerReport.Text = "Solicitando el informe de " + normalized + " a Qualys SSL Labs…";
                var cancellation = scannerCancellation.Token;
                // The captured token stops late progress updates from overwriting the cancellation
                // message.
                var progress = new Progress<SslLabsReport>(report => { if (IsDisposed || Disposing || cancellation.IsCancellationRequested) return; scannerStatus.Text = SslLabsPresentation.State(report.State); scannerReport.Text = SslLabsPresentation.Render(report); });
                var report = await sslLabsClient.AnalyzeAsync(normalized, email, scannerInfo, forceNewScan.Checked, progress, scannerCancellation.Token);
                if (IsDisposed || Disposing) return;
                scannerReport.Text = SslLabsPresentation.Render(report);
                scannerStatus.Text = SslLabsPresentation.State(report.State);
            }
        }
        catch (OperationCanceledException) { if (!IsDisposed) scannerStatus.Text = "Consulta cancelada o tiempo de espera agotado en esta aplicación. El análisis remoto puede continuar."; }
        catch (Exception error) { if (!IsDisposed) { scannerStatus.Text = "No se pudo completar la consulta."; MessageBox.Show(this, UiText.Error(error), "Qualys SSL Labs", MessageBoxButtons.OK, MessageBoxIcon.Error); } }
        finally
        {
            scannerBusy = false;
            // Disposed here, so a cancel click after completion sees null and does nothing.
            scannerCancellation?.Dispose();
            scannerCancellation = null;
            if (!IsDisposed && !Disposing) SetScannerBusy(false);
        }
    }
    /// <summary>
    /// Start is enabled only once an availability result exists; the others simply follow the busy
    /// state.
    /// </summary>
    void SetScannerBusy(bool busy) { checkServiceButton.Enabled = !busy; startScanButton.Enabled = !busy && scannerInfo is not null; cancelScanButton.Enabled = busy; scanPermission.Enabled = forceNewScan.Enabled = scannerEmail.Enabled = domain.Enabled = importScanButton.Enabled = !busy; }
    void ImportScanReport()
    {
        using var dialog = Open("Informe JSON de SSL Labs|*.json|Todos los archivos|*.*");
        if (dialog.ShowDialog(this) != DialogResult.OK) return;
        // Checks the size before reading, rejecting anything over 8 × 1024 × 1024 = 8,388,608
        // bytes.
        if (new FileInfo(dialog.FileName).Length > 8 * 1024 * 1024) throw new FormatException("El informe supera el tamaño admitido de 8 MB.");
        var report = SslLabsClient.ParseReport(File.ReadAllText(dialog.FileName));
        scannerReport.Text = SslLabsPresentation.Render(report, true);
        scannerStatus.Text = "Informe importado; no se ha enviado una solicitud de análisis.";
    }
    /// <summary>
    /// Cancels before disposing the client so a pending request stops first.
    /// </summary>
    protected override void OnFormClosed(FormClosedEventArgs e) { scannerCancellation?.Cancel(); sslLabsClient?.Dispose(); base.OnFormClosed(e); }

    /// <summary>
    /// Wraps a Setting so list controls that display items through ToString show its translated
    /// name.
    /// </summary>
    private sealed record CheckSetting(Setting Setting)
    {
        public override string ToString() => UiText.SettingName(Setting.Name);
    }
}
