using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Reflection;
using System.Text;

/// <summary>
/// Runs the built programs the way the README starts them: through stubs/starten (mono with the
/// stand-ins), from an install folder unpacked from the Zentrale.zip that Setup embeds.
/// </summary>
static class Hilfe
{
    public static readonly string Wurzel = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", ".."));
    public static readonly string Setup = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Zentrale-Setup.exe");

    public static string NeuerOrdner()
    {
        var ordner = Path.Combine(Path.GetTempPath(), "zentrale-test-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(ordner);
        return ordner;
    }

    /// <summary>
    /// An install folder as the install script leaves it: the package, daten/ and node-pfad.txt
    /// naming the node on PATH.
    /// </summary>
    public static string Paket()
    {
        var ordner = NeuerOrdner();
        using (var zip = new ZipArchive(Assembly.LoadFrom(Setup).GetManifestResourceStream("Zentrale.zip")))
            zip.ExtractToDirectory(ordner);
        Directory.CreateDirectory(Path.Combine(ordner, "daten", "fenster"));
        foreach (var pfad in Environment.GetEnvironmentVariable("PATH").Split(':'))
            if (File.Exists(Path.Combine(pfad, "node")))
            {
                File.WriteAllText(Path.Combine(ordner, "node-pfad.txt"), Path.Combine(pfad, "node"));
                break;
            }
        return ordner;
    }

    /// <summary>
    /// Starts stubs/starten with the exe and its arguments; standard error is collected line by
    /// line into fehler while the process runs.
    /// </summary>
    public static Process Starten(string exe, string argumente, StringBuilder fehler, IDictionary<string, string> umgebung = null)
    {
        var info = new ProcessStartInfo(Path.Combine(Wurzel, "stubs", "starten"), "\"" + exe + "\" " + argumente)
        {
            UseShellExecute = false,
            RedirectStandardInput = true,
            RedirectStandardOutput = true,
            RedirectStandardError = true
        };
        if (umgebung != null)
            foreach (var paar in umgebung) info.EnvironmentVariables[paar.Key] = paar.Value;
        var prozess = Process.Start(info);
        prozess.ErrorDataReceived += (s, e) => { if (e.Data != null) lock (fehler) fehler.AppendLine(e.Data); };
        prozess.BeginErrorReadLine();
        return prozess;
    }

    /// <summary>
    /// Runs to the end with the given standard input; returns the exit code and standard output.
    /// </summary>
    public static int Ausfuehren(string exe, string argumente, out byte[] ausgabe, byte[] eingabe = null,
        IDictionary<string, string> umgebung = null, StringBuilder fehler = null)
    {
        using (var prozess = Starten(exe, argumente, fehler ?? new StringBuilder(), umgebung))
        {
            if (eingabe != null) prozess.StandardInput.BaseStream.Write(eingabe, 0, eingabe.Length);
            prozess.StandardInput.Close();
            var puffer = new MemoryStream();
            prozess.StandardOutput.BaseStream.CopyTo(puffer);
            prozess.WaitForExit();
            ausgabe = puffer.ToArray();
            return prozess.ExitCode;
        }
    }

    /// <summary>
    /// A process whose command line holds the profile folder, as the browser window's would.
    /// </summary>
    public static Process Browser(string profil)
    {
        return Process.Start(new ProcessStartInfo("sh", "-c \"sleep 120; :\" browser --user-data-dir=" + profil)
            { UseShellExecute = false });
    }
}
