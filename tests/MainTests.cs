using System.Diagnostics;
using Xunit;

namespace PortiaCurrentLocation.Tests
{
    // Each test runs the stand-in game in a fresh game folder holding a copy of the built mod.
    public class MainTests
    {
        const string TipToggle = "在左下角";
        const string FallbackToggle = "使用内部名称";
        const string ResetButton = "重置为默认值";

        /// <summary>
        /// Resolved by going up four levels from the test binaries' folder, so moving the build
        /// output breaks every test.
        /// </summary>
        static readonly string BuiltMod = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../../Mods/PortiaCurrentLocation"));

        static string NewGame()
        {
            string game = Directory.CreateTempSubdirectory().FullName;
            foreach (string file in Directory.GetFiles(BuiltMod, "*", SearchOption.AllDirectories))
            {
                // Skipping Settings.xml gives each new game default settings, even if a saved file
                // sits in the built mod folder.
                if (Path.GetFileName(file) != "Settings.xml")
                {
                    string target = ModFile(game, Path.GetRelativePath(BuiltMod, file));
                    Directory.CreateDirectory(Path.GetDirectoryName(target));
                    File.Copy(file, target);
                }
            }
            return game;
        }

        static string Play(string game, string language, params string[] commands)
        {
            ProcessStartInfo start = new ProcessStartInfo("dotnet") { WorkingDirectory = game, RedirectStandardInput = true, RedirectStandardOutput = true };
            start.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "Stubs.dll"));
            start.ArgumentList.Add(language);
            using (Process process = Process.Start(start))
            {
                // All commands go in at once and stdin is then closed, so ReadLine returns null
                // after the last command, the game's loop ends and the process exits; without
                // Close, ReadToEnd would wait forever.
                process.StandardInput.Write(string.Join("\n", commands) + "\n");
                process.StandardInput.Close();
                // The output is read to the end before WaitForExit, so the child cannot block on a
                // full output pipe while the test waits for it to exit.
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                Assert.Equal(0, process.ExitCode);
                return output;
            }
        }

        static int Count(string output, string line)
        {
            // Counts exact whole-line matches, so a longer line that merely begins with the text
            // is not counted.
            return output.Split('\n').Count(outputLine => outputLine == line);
        }

        static string ModFile(string game, string name)
        {
            return Path.Combine(game, "Mods", "PortiaCurrentLocation", name);
        }

        [Fact]
        public void LoadLogsTheLanguageAndFallsBackToEnglishWithoutItsFile()
        {
            string output = Play(NewGame(), "french", "scene Main");
            Assert.Contains("[PortiaCurrentLocation] [INFO] Detected game language: french", output);
            Assert.Contains("[PortiaCurrentLocation] [INFO] french.json not found! Falling back to English.", output);
            // The trailing newline makes the match exact, so a longer name that begins with Portia
            // would not pass.
            Assert.Contains("screen: Portia\n", output);
        }

        [Fact]
        public void LoadClampsAHandEditedDisplayTime()
        {
            string game = NewGame();
            // A hand-edited value of 50 is below the allowed range; the test expects the loaded
            // value to be raised to 1000ms.
            File.WriteAllText(ModFile(game, "Settings.xml"), "<Settings><DisplayTime>50</DisplayTime></Settings>");
            Assert.Contains(": 1000ms", Play(game, "english", "settings"));
        }

        [Fact]
        public void SceneChangeShowsTheLocationNameInTheGameLanguage()
        {
            string output = Play(NewGame(), "german", "scene Main");
            Assert.DoesNotContain("not found", output);
            Assert.Contains("screen: Stadt Portia\n", output);
        }

        [Fact]
        public void UnknownSceneShowsItsRawNameOnlyWithFallbackNames()
        {
            // A screen line prints after every command, so one "Stadt Portia" means the first
            // Nowhere hid it; both Nowhere loads warn, but only the one after the fallback toggle
            // shows the raw name.
            string output = Play(NewGame(), "german", "scene Main", "scene Nowhere", "click " + FallbackToggle, "scene Nowhere");
            Assert.Equal(2, Count(output, "[PortiaCurrentLocation] [WARN] missing location info for: Nowhere"));
            Assert.Equal(1, Count(output, "screen: Stadt Portia"));
            Assert.Equal(1, Count(output, "screen: Nowhere"));
        }

        [Fact]
        public void GameAndCustomScenesHideTheText()
        {
            // Main and PlayerHome each appear once, so the Game and custom scenes must hide the
            // text rather than leave the previous name on screen.
            string output = Play(NewGame(), "german", "scene Main", "scene Game", "scene PlayerHome", "scene custom");
            Assert.Equal(1, Count(output, "screen: Stadt Portia"));
            Assert.Equal(1, Count(output, "screen: Dein Zuhause"));
        }

        [Fact]
        public void TipToggleSendsTheNameAsATip()
        {
            // The tip toggle is still off while PlayerHome loads and is on for Main, so only the
            // second name may arrive as a tip.
            string output = Play(NewGame(), "german", "scene PlayerHome", "click " + TipToggle, "scene Main");
            Assert.DoesNotContain("tip: Dein Zuhause", output);
            Assert.Contains("tip: Stadt Portia\n", output);
        }

        [Fact]
        public void TextHidesAfterTheDisplayTime()
        {
            // "slide 1000" draws the settings window with the slider at 1000 ms, so the name shown
            // for PlayerHome must be gone once the 1600 ms wait runs the posted work.
            string output = Play(NewGame(), "german", "slide 1000", "scene PlayerHome", "wait 1600");
            Assert.Equal(1, Count(output, "screen: Dein Zuhause"));
        }

        [Fact]
        public void DisabledModShowsNothingOnSceneChange()
        {
            // While the mod is disabled, the change to Main must show nothing; after it is enabled
            // again, PlayerHome must be shown.
            string output = Play(NewGame(), "german", "disable", "scene Main", "enable", "scene PlayerHome");
            Assert.DoesNotContain("screen: Stadt Portia", output);
            Assert.Contains("screen: Dein Zuhause\n", output);
        }

        [Fact]
        public void SettingsWindowSlidesInHundredsAndResetsToDefaults()
        {
            // Each of the five drawings prints the reset button once, so piece 0 comes before the
            // first button and piece 4 follows the reset; 4567 is expected to show as 4500, the
            // value cut to whole hundreds.
            string[] windows = Play(NewGame(), "german", "settings", "slide 4567", "click " + TipToggle, "click " + ResetButton, "settings")
                .Split(ResetButton);
            Assert.Contains(": 5000ms", windows[0]);
            Assert.Contains(": 4500ms", windows[2]);
            Assert.Contains("[x] " + TipToggle, windows[2]);
            Assert.Contains(": 5000ms", windows[4]);
            Assert.Contains("[ ] " + TipToggle, windows[4]);
        }

        [Fact]
        public void SavedSettingsAreReadAtTheNextLoad()
        {
            string game = NewGame();
            // Tip on, slider at 3000, then a save; the second Play reuses the folder, so the new
            // process must read the Settings.xml that the first one wrote.
            Play(game, "german", "click " + TipToggle, "slide 3000", "save");
            Assert.True(File.Exists(ModFile(game, "Settings.xml")));
            string output = Play(game, "german", "settings");
            Assert.Contains(": 3000ms", output);
            Assert.Contains("[x] " + TipToggle, output);
        }

        [Fact]
        public void WithoutALanguageFileEverySceneIsUnknown()
        {
            string game = NewGame();
            // With english.json deleted and no french.json, no names load, so Main is shown only
            // through the fallback toggle, as its raw name.
            File.Delete(ModFile(game, "lang/english.json"));
            string output = Play(game, "french", "click " + FallbackToggle, "scene Main");
            Assert.Contains("[PortiaCurrentLocation] [WARN] missing location info for: Main", output);
            Assert.Contains("screen: Main\n", output);
        }
    }
}
