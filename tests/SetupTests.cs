using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Xunit;

public class SetupTests
{
    /// <summary>
    /// A node on PATH that notes its arguments, so the test sees the installed Zentrale.exe start
    /// the runtime with the path that the script wrote into node-pfad.txt.
    /// </summary>
    static Dictionary<string, string> Umgebung(string heim)
    {
        var bin = Directory.CreateDirectory(Path.Combine(heim, "bin")).FullName;
        File.WriteAllText(Path.Combine(bin, "node"), "#!/bin/sh\necho \"$@\" > \"$HOME/gestartet\"\n");
        Process.Start("chmod", "+x " + Path.Combine(bin, "node")).WaitForExit();
        return new Dictionary<string, string> { { "HOME", heim },
            { "PATH", bin + ":" + Environment.GetEnvironmentVariable("PATH") } };
    }

    [Fact]
    public void StummInstalliertInDenInstallOrdnerUndStartetDropBot()
    {
        var heim = Hilfe.NeuerOrdner();
        var ziel = Path.Combine(heim, ".local", "share", "Zentrale");
        Directory.CreateDirectory(Path.Combine(ziel, "daten"));
        File.WriteAllText(Path.Combine(ziel, "daten", "chrome-bruecke.json"), "{}");
        byte[] aus;
        Assert.Equal(0, Hilfe.Ausfuehren(Hilfe.Setup, "/stumm", out aus, null, Umgebung(heim)));
        foreach (var datei in new[] { "Zentrale.exe", "programm/pc/start.mjs", "programm/installer/installieren.ps1",
            "programm/erweiterung/manifest.json", "programm/chrome/ChromeHost.exe", "daten/chrome-bruecke.json" })
            Assert.True(File.Exists(Path.Combine(ziel, datei)), datei);
        Assert.Equal(Path.Combine(heim, "bin", "node"), File.ReadAllText(Path.Combine(ziel, "node-pfad.txt")).Trim());
        var gestartet = Path.Combine(heim, "gestartet");
        for (int i = 0; i < 100 && !File.Exists(gestartet); i++) Thread.Sleep(100);
        Assert.Equal(Path.Combine(ziel, "programm", "pc", "start.mjs"), File.ReadAllText(gestartet).Trim());
    }

    [Fact]
    public void FehlerGebenDenCodeDesSkriptsOderZwei()
    {
        // The install folder is a file, so the script cannot copy into it.
        var heim = Hilfe.NeuerOrdner();
        Directory.CreateDirectory(Path.Combine(heim, ".local", "share"));
        File.WriteAllText(Path.Combine(heim, ".local", "share", "Zentrale"), "");
        byte[] aus;
        Assert.Equal(1, Hilfe.Ausfuehren(Hilfe.Setup, "/stumm", out aus, null, Umgebung(heim)));

        // The temp folder lies under a file, so unpacking fails.
        var umgebung = Umgebung(Hilfe.NeuerOrdner());
        umgebung["TMPDIR"] = Path.Combine(heim, ".local", "share", "Zentrale");
        Assert.Equal(2, Hilfe.Ausfuehren(Hilfe.Setup, "/stumm", out aus, null, umgebung));
    }
}
