/*
 * Shows a small window, or none with /stumm, while Installieren unpacks the embedded Zentrale.zip
 * into a fresh temp folder and runs its PowerShell install script. The worker thread turns the
 * script's output lines into the two label texts and reports them through the melden callback,
 * which marshals them onto the UI thread. Installieren's exit code becomes the process exit code,
 * through ergebnis when the window is used.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.IO.Compression;
using System.Reflection;
using System.Text;
using System.Windows.Forms;

// Drop Bot einrichten.
// Diese kleine Datei packt den Zip mit.
// Der Mensch muss nichts auspacken, nichts installieren, nichts wissen. Doppelklick - fertig.
// Die Zeilen, die das PowerShell-Skript druckt ("[3/9] ..."), macht die Datei zu Schritt-Überschriften im Fenster.
static class Setup
{
    /// <summary>
    /// Created on the UI thread; the worker thread changes them only through BeginInvoke.
    /// </summary>
    static Form fenster;
    static Label zeile1, zeile2;
    static ProgressBar balken;

    [STAThread]
    static int Main(string[] args)
    {
        // Leiser Aufruf: das Skript macht alles selbst, meldet nichts.
        if (Array.IndexOf(args, "/stumm") >= 0) return Installieren(null);

        Application.EnableVisualStyles();
        fenster = new Form();
        fenster.Text = "Drop Bot einrichten";
        fenster.ClientSize = new Size(500, 150);
        fenster.StartPosition = FormStartPosition.CenterScreen;
        fenster.FormBorderStyle = FormBorderStyle.FixedDialog;
        fenster.MaximizeBox = false;
        fenster.Font = new Font("Segoe UI", 10f);
        // If icon extraction fails, the form keeps its default icon.
        try { fenster.Icon = Icon.ExtractAssociatedIcon(Application.ExecutablePath); } catch (Exception) { }

        zeile1 = new Label();
        zeile1.Text = "Drop Bot wird eingerichtet …";
        zeile1.Font = new Font("Segoe UI Semibold", 11f);
        zeile1.SetBounds(20, 18, 460, 26);

        zeile2 = new Label();
        zeile2.Text = "Das dauert ein bis drei Minuten. Du musst nichts tun.";
        zeile2.ForeColor = Color.FromArgb(90, 90, 90);
        zeile2.SetBounds(20, 48, 460, 40);

        balken = new ProgressBar();
        // Marquee mode because the script gives no percentage; it is switched to Continuous when
        // the worker finishes.
        balken.Style = ProgressBarStyle.Marquee;
        balken.MarqueeAnimationSpeed = 30;
        balken.SetBounds(20, 100, 460, 18);

        fenster.Controls.Add(zeile1);
        fenster.Controls.Add(zeile2);
        fenster.Controls.Add(balken);

        // Starting in Shown means the form's handle already exists, so the worker's BeginInvoke
        // calls have a target.
        fenster.Shown += (s, e) =>
        {
            // Background thread, so a closed window never waits on a still-running install.
            new System.Threading.Thread(() =>
            {
                var code = Installieren(delegate(string schritt, string hinweis)
                {
                    try
                    {
                        // The catch drops an update if the window is already gone and BeginInvoke
                        // throws.
                        fenster.BeginInvoke((MethodInvoker)delegate
                        {
                            if (schritt != null) zeile1.Text = schritt;
                            if (hinweis != null) zeile2.Text = hinweis;
                        });
                    }
                    catch (Exception) { }
                });
                // Set before the closing BeginInvoke, so Main reads the final code once
                // Application.Run returns.
                ergebnis = code;
                fenster.BeginInvoke((MethodInvoker)delegate
                {
                    balken.Style = ProgressBarStyle.Continuous;
                    // With the default 0–100 range, success fills the bar and failure empties it.
                    balken.Value = code == 0 ? 100 : 0;
                    if (code == 0)
                    {
                        zeile1.Text = "Fertig.";
                        zeile2.Text = "Drop Bot öffnet sich gleich. Das Symbol liegt auf dem Desktop.";
                        // A Windows Forms timer ticks on the UI thread and closes the window after
                        // 2.5 seconds; a failure closes it at once, after Installieren has shown
                        // its message box.
                        var t = new Timer();
                        t.Interval = 2500;
                        t.Tick += delegate { fenster.Close(); };
                        t.Start();
                    }
                    else fenster.Close();
                });
            }) { IsBackground = true }.Start();
        };

        Application.Run(fenster);
        return ergebnis;
    }

    /// <summary>
    /// Stays 1 if the window closes before the worker finishes.
    /// </summary>
    static int ergebnis = 1;

    // melden(schritt-Überschrift, kleiner Hinweis) → null = Leise (keine Oberfläche).
    static int Installieren(Action<string, string> melden)
    {
        // A new GUID per run keeps repeated or parallel runs from sharing a folder.
        string ordner = Path.Combine(Path.GetTempPath(), "Zentrale-Setup-" + Guid.NewGuid().ToString("N"));
        // Collects non-empty stdout lines and stderr lines for the failure message.
        var letzte = new List<string>();
        try
        {
            Directory.CreateDirectory(ordner);
            var zip = Path.Combine(ordner, "Zentrale.zip");
            // If the resource is missing, the stream is null, CopyTo throws and the catch returns
            // 2.
            using (var quelle = Assembly.GetExecutingAssembly().GetManifestResourceStream("Zentrale.zip"))
            using (var ziel = File.Create(zip))
                quelle.CopyTo(ziel);
            var inhalt = Path.Combine(ordner, "inhalt");
            ZipFile.ExtractToDirectory(zip, inhalt);

            var skript = Path.Combine(inhalt, "programm", "installer", "installieren.ps1");
            using (var ps = Process.Start(new ProcessStartInfo("powershell.exe",
                "-NoProfile -ExecutionPolicy Bypass -WindowStyle Hidden -File \"" + skript + "\"")
            { UseShellExecute = false, CreateNoWindow = true, RedirectStandardOutput = true, RedirectStandardError = true,
              StandardOutputEncoding = Encoding.UTF8, StandardErrorEncoding = Encoding.UTF8 }))
            {
                ps.ErrorDataReceived += (s, e) => { if (e.Data != null) lock (letzte) letzte.Add(e.Data); };
                // stderr is read asynchronously while stdout is read line by line, so neither pipe
                // can fill up and stall the script.
                ps.BeginErrorReadLine();
                string zeile;
                while ((zeile = ps.StandardOutput.ReadLine()) != null)
                {
                    var st = zeile.Trim();
                    if (st.Length == 0) continue;
                    lock (letzte) letzte.Add(st);
                    if (melden == null) continue;
                    // "[3/9] Dateien kopieren" becomes "Schritt 3 von 9: Dateien kopieren", and
                    // the empty hint clears the second label.
                    if (st.StartsWith("[") && st.IndexOf("]") > 0)
                        melden("Schritt " + st.Substring(1, st.IndexOf("]") - 1).Replace("/", " von ") + ": " + st.Substring(st.IndexOf("]") + 1).Trim(), "");
                    else if (zeile.StartsWith("        "))
                        melden(null, st);   // die kleine Zeile: was gerade passiert
                }
                ps.WaitForExit();
                if (ps.ExitCode != 0)
                {
                    // The last eight lines at most: with 20 lines anfang is 12, with 5 it is 0.
                    var anfang = Math.Max(0, letzte.Count - 8);
                    var hinweis = string.Join("\n", letzte.GetRange(anfang, letzte.Count - anfang).ToArray());
                    if (melden != null)
                        MessageBox.Show("Die Einrichtung ist nicht fertig geworden.\n\n" + hinweis + "\n\nDu kannst Zentrale-Setup.exe einfach noch einmal starten. Schon Erledigtes wird nicht doppelt gemacht.",
                            "Drop Bot einrichten", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    // Returns the script's own exit code.
                    return ps.ExitCode;
                }
            }
            return 0;
        }
        catch (Exception e)
        {
            if (melden != null)
                MessageBox.Show("Die Einrichtung ist nicht fertig geworden:\n" + e.Message, "Drop Bot einrichten", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            // Failures while unpacking or starting the script give code 2.
            return 2;
        }
        finally
        {
            // Runs on every path; if the folder can't be deleted, it is left behind without an
            // error.
            try { Directory.Delete(ordner, true); } catch (Exception) { }
        }
    }
}
