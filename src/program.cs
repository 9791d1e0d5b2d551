using System;
using System.IO;
using System.Diagnostics;

namespace TordeTix
{
    static class Program
    {
        [STAThread]
        static void Main(string[] args)
        {
            try
            {
                // Determina la cartella dove si trova questo .exe (es. C:\TordeTix\)
                string baseDir = AppDomain.CurrentDomain.BaseDirectory;

                // Cartelle di configurazione
                string tempRoot = Path.GetTempPath();
                string tempDir = Path.Combine(tempRoot, "syvano-lite");
                // Creating fontdata also creates the syvano-lite folder, which the marker write
                // depends on.
                string fontDataDir = Path.Combine(tempDir, "fontdata");
                string fontsFile = Path.Combine(fontDataDir, "AllFonts.js");
                string genMarker = Path.Combine(tempDir, ".fonts_generated");
                string selectionFile = Path.Combine(fontDataDir, "font_selection.bin");
                string logFile = Path.Combine(fontDataDir, "fonts.log");

                // Crea cartelle
                if (!Directory.Exists(fontDataDir))
                    Directory.CreateDirectory(fontDataDir);

                // Logica inizializzazione font:
                // 1. Se AllFonts.js manca o è più piccola di 300KB -> copia master
                bool needsCopy = true;
                if (File.Exists(fontsFile))
                {
                    var fi = new FileInfo(fontsFile);
                    // The cache counts as usable only above 300000 bytes, so a file of exactly
                    // 300000 bytes or less is replaced. A larger file is left alone even if the
                    // other cache files are absent.
                    if (fi.Length > 300000)
                        needsCopy = false;
                }

                // Each copy overwrites its target, and a missing bundled file is skipped silently.
                // The marker is written even when nothing was copied.
                if (needsCopy)
                {
                    string masterJs = Path.Combine(baseDir, "AllFonts_master.js");
                    if (File.Exists(masterJs))
                        File.Copy(masterJs, fontsFile, true);

                    string masterBin = Path.Combine(baseDir, "font_selection.bin");
                    if (File.Exists(masterBin))
                        File.Copy(masterBin, selectionFile, true);

                    string masterLog = Path.Combine(baseDir, "fonts.log");
                    if (File.Exists(masterLog))
                        File.Copy(masterLog, logFile, true);

                    File.WriteAllText(genMarker, "0.17.44-alpha");
                }
                // 2. Se esiste già AllFonts.js funzionante, NON toccare niente

                // Avvia il Lite engine
                string exe = Path.Combine(baseDir, "syvano-lite.exe");
                // If the executable is missing, the launcher exits without starting anything or
                // reporting it.
                if (File.Exists(exe))
                {
                    ProcessStartInfo psi = new ProcessStartInfo();
                    psi.FileName = exe;
                    psi.WorkingDirectory = baseDir;
                    // Passa tutti gli argomenti ricevuti (es. apertura file .docx da explorer)
                    if (args != null && args.Length > 0)
                        psi.Arguments = string.Join(" ", Array.ConvertAll(args, 
                            a => a.Contains(" ") ? "\"" + a + "\"" : a));
                    else
                    {
                        // Nessun file passato: apri un documento vuoto
                        string blankDocx = Path.Combine(baseDir, "templates", "blank.docx");
                        // If the template is absent, the editor starts with no arguments.
                        if (File.Exists(blankDocx))
                            psi.Arguments = "\"" + blankDocx + "\"";
                    }
                    // Without the shell, FileName must point to the executable itself.
                    psi.UseShellExecute = false;
                    Process.Start(psi);
                }
            }
            catch
            {
                // Fallback: prova ad avviare il Lite direttamente senza font
                try
                {
                    // The try block's variables are out of scope here, so the path is rebuilt. Any
                    // failure during cache preparation still ends in a launch, but without the
                    // received arguments. Errors from this launch are swallowed too.
                    string baseDir = AppDomain.CurrentDomain.BaseDirectory;
                    string exe = Path.Combine(baseDir, "syvano-lite.exe");
                    Process.Start(exe);
                }
                catch { }
            }
        }
    }
}
