# Installs Drop Bot from the unpacked package into LocalApplicationData\Zentrale and starts it.
# Zentrale-Setup.exe shows each "[n/m] Text" line as a step and each line indented by eight
# spaces as the small hint. Ends with 0 only on success; an existing daten\ stays as it is.
$ErrorActionPreference = 'Stop'
[Console]::OutputEncoding = [System.Text.Encoding]::UTF8
$paket = Split-Path (Split-Path $PSScriptRoot)
$ziel = Join-Path ([Environment]::GetFolderPath('LocalApplicationData')) 'Zentrale'
$exe = Join-Path $ziel 'Zentrale.exe'
$windows = $env:OS -eq 'Windows_NT'

Write-Output '[1/4] Dateien kopieren'
Write-Output "        $ziel"
New-Item -ItemType Directory -Force -Path (Join-Path $ziel 'daten') | Out-Null
Copy-Item -Path (Join-Path $paket '*') -Destination $ziel -Recurse -Force

Write-Output '[2/4] Laufzeit suchen'
if (-not (Test-Path (Join-Path $ziel 'node/node.exe')))
{
    $node = Get-Command node -CommandType Application -ErrorAction SilentlyContinue | Select-Object -First 1
    if (-not $node)
    {
        Write-Output 'Node.js wurde nicht gefunden. Bitte Node.js installieren und Zentrale-Setup.exe noch einmal starten.'
        exit 3
    }
    Set-Content -Path (Join-Path $ziel 'node-pfad.txt') -Value $node.Source
    Write-Output "        $($node.Source)"
}

Write-Output '[3/4] Symbol auf den Desktop legen'
if ($windows)
{
    $link = (New-Object -ComObject WScript.Shell).CreateShortcut((Join-Path ([Environment]::GetFolderPath('Desktop')) 'Drop Bot.lnk'))
    $link.TargetPath = $exe
    $link.WorkingDirectory = $ziel
    $link.Save()
}
else
{
    $desktop = New-Item -ItemType Directory -Force -Path (Join-Path $HOME 'Desktop')
    Set-Content -Path (Join-Path $desktop 'Drop Bot.desktop') -Value "[Desktop Entry]`nType=Application`nName=Drop Bot`nExec=mono `"$exe`""
}

Write-Output '[4/4] Drop Bot starten'
if ($windows) { Start-Process $exe } else { Start-Process mono -ArgumentList "`"$exe`"" }
exit 0
