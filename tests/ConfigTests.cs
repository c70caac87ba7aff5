/*
 * Checks that the config file decides which skins the plugin adds. Each case runs the built
 * example as a separate process in a temporary folder holding a config with the chosen values,
 * then reads the skin list the example prints. BaseUnityPlugin builds the config path relative to
 * the working directory, so WorkingDirectory makes the child process read the file written here.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Xunit;

namespace ThiccCommando.Tests
{
    // Another config needs another plugin start: the built example runs in a folder holding that config.
    public class ConfigTests
    {
        [Theory]
        [InlineData("2", "2", new[] { "ThiccCommandoAlt", "VicePress" })]
        [InlineData("3", "1", new[] { "VicePressNormie" })]
        public void ConfigChoosesTheSkins(string chestPiece, string thiccness, string[] added)
        {
            string folder = Directory.CreateTempSubdirectory().FullName;
            Directory.CreateDirectory(Path.Combine(folder, "BepInEx", "config"));
            // The file name is the plugin GUID plus ".cfg", and each pair is a "[section]" line
            // followed by a "key = value" line, which is the form ConfigFile parses; the section
            // and key must match what the plugin binds.
            File.WriteAllLines(Path.Combine(folder, "BepInEx", "config", "com.PrinoLor.ThiccCommando.cfg"), new[]
            {
                "[DefaultSkin ChestPiece]", "Choose what ChestPiece you would like to use for the DefaultSkin = " + chestPiece,
                "[Mastery Thiccness]", "Option for those who wants some more thiccnes = " + thiccness
            });
            ProcessStartInfo start = new ProcessStartInfo("dotnet", Path.Combine(AppContext.BaseDirectory, "Example.dll"))
            {
                WorkingDirectory = folder,
                RedirectStandardOutput = true
            };
            using (Process example = Process.Start(start))
            {
                // Output is read to the end before WaitForExit, so the child cannot block on a
                // full output pipe.
                string[] lines = example.StandardOutput.ReadToEnd().Split('\n');
                example.WaitForExit();
                // The lines after the heading that start with two spaces are the skins; "
                // skinCommandoDefault: \"...\"" gives skinCommandoDefault once trimmed and cut at
                // the colon.
                string[] skins = lines.SkipWhile(line => line != "Commando skins:").Skip(1).TakeWhile(line => line.StartsWith("  ")).ToArray();
                Assert.Equal(new[] { "skinCommandoDefault" }.Concat(added), skins.Select(line => line.Trim().Split(':')[0]));
            }
            Directory.Delete(folder, true);
        }
    }
}
