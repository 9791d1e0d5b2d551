/*
 * Runs the built launcher as a child process against throwaway install and temp folders, then
 * checks what the launched program prints and what appears in the cache under the temp folder.
 * xUnit creates a new instance for each test, so the constructor and Dispose give every test
 * freshly copied binaries and empty folders. Run points TMPDIR at a chosen folder, which is how
 * each test steers where the cache goes.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace TordeTix
{
    // Each test lays the built launcher and the editor's stand-in in a new install folder,
    // starts it as its users do and reads what the stand-in printed.
    public class LauncherTests : IDisposable
    {
        /// <summary>
        /// Each instance gets its own uniquely named folders, so tests running in parallel never
        /// share files.
        /// </summary>
        readonly string install = Directory.CreateTempSubdirectory("install").FullName;
        readonly string temp = Directory.CreateTempSubdirectory("temp").FullName;

        public LauncherTests()
        {
            foreach (string name in new[] { "TordeTix", "TordeTix.dll", "TordeTix.runtimeconfig.json", "syvano-lite.exe" })
                File.Copy(Path.Combine(AppContext.BaseDirectory, name), Path.Combine(install, name));
        }

        public void Dispose()
        {
            // Recursive deletion removes the copied binaries along with everything the launcher
            // wrote into the cache.
            Directory.Delete(install, true);
            Directory.Delete(temp, true);
        }

        string Cache(string name)
        {
            return Path.Combine(temp, "syvano-lite", name);
        }

        // Returns the stand-in's lines: the folder it ran in, then its arguments.
        string[] Run(string tempDir, params string[] args)
        {
            var psi = new ProcessStartInfo(Path.Combine(install, "TordeTix"), args);
            // Setting TMPDIR moves the cache root, so passing a plain file here makes the cache
            // path impossible to create.
            psi.Environment["TMPDIR"] = tempDir;
            psi.RedirectStandardOutput = true;
            using (Process launcher = Process.Start(psi))
            {
                // The stand-in inherits the launcher's output, so this waits for both.
                string output = launcher.StandardOutput.ReadToEnd();
                launcher.WaitForExit();
                // Dropping empty entries discards the element after the final newline, so the
                // array holds only printed lines.
                return output.Split('\n', StringSplitOptions.RemoveEmptyEntries);
            }
        }

        [Fact]
        public void OpensTheDocumentsInTheInstallFolder()
        {
            Assert.Equal(new[] { install, "a.docx", "my report.docx" }, Run(temp, "a.docx", "my report.docx"));
        }

        [Fact]
        public void CopiesTheBundledFontFilesAndWritesTheMarker()
        {
            File.WriteAllText(Path.Combine(install, "AllFonts_master.js"), "fonts");
            File.WriteAllText(Path.Combine(install, "fonts.log"), "log");

            Run(temp);

            Assert.Equal("fonts", File.ReadAllText(Cache("fontdata/AllFonts.js")));
            Assert.Equal("log", File.ReadAllText(Cache("fontdata/fonts.log")));
            // No font_selection.bin is placed in the install folder, so none should reach the
            // cache.
            Assert.False(File.Exists(Cache("fontdata/font_selection.bin")));
            Assert.Equal("0.17.44-alpha", File.ReadAllText(Cache(".fonts_generated")));
        }

        [Theory]
        [InlineData(300000, true)]
        [InlineData(300001, false)]
        public void ReplacesACacheOnlyUpTo300000Bytes(int size, bool replaced)
        {
            File.WriteAllText(Path.Combine(install, "AllFonts_master.js"), "fonts");
            Directory.CreateDirectory(Cache("fontdata"));
            File.WriteAllText(Cache("fontdata/AllFonts.js"), new string('x', size));

            Run(temp);

            // A replaced cache holds the five bytes of "fonts", while an oversized one keeps its
            // original length, and the marker exists only when replacement happened.
            Assert.Equal(replaced ? 5 : size, new FileInfo(Cache("fontdata/AllFonts.js")).Length);
            Assert.Equal(replaced, File.Exists(Cache(".fonts_generated")));
        }

        [Fact]
        public void OpensTheBlankTemplateWhenGivenNoDocument()
        {
            string blank = Path.Combine(install, "templates", "blank.docx");
            Directory.CreateDirectory(Path.GetDirectoryName(blank));
            File.Copy(Path.Combine(AppContext.BaseDirectory, "templates", "blank.docx"), blank);
            Assert.Equal(new[] { install, blank }, Run(temp));

            File.Delete(blank);
            Assert.Equal(new[] { install }, Run(temp));
        }

        [Fact]
        public void StartsTheEditorWithoutTheDocumentsWhenTheCacheCantBeMade()
        {
            string plainFile = Path.Combine(temp, "file");
            File.WriteAllText(plainFile, "");

            // One line means only the folder was printed, so both document arguments were dropped.
            Assert.Single(Run(plainFile, "a.docx"));
        }
    }
}
