// Stand-in for the game program: run in the game folder with the game's language as its argument, it
// loads the mods, then takes one command a line and prints what is on screen after each.
using System.Globalization;
using Pathea;
using Pathea.OptionNs;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityModManagerNet;

namespace StandInGame
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            SynchronizationContext.SetSynchronizationContext(new MainThread());
            Singleton<OptionsMgr>.Self.GameLanguage = Enum.Parse<Language>(args.Length > 0 ? args[0] : "english", true);
            List<UnityModManager.ModEntry> modEntries = UnityModManager.LoadMods(Path.Combine(Directory.GetCurrentDirectory(), "Mods"));

            string line;
            while ((line = Console.ReadLine()) != null)
            {
                string[] words = line.Trim().Split(' ', 2);
                string argument = words.Length > 1 ? words[1] : string.Empty;
                switch (words[0])
                {
                    case "scene":
                        SceneManager.LoadScene(argument);
                        break;
                    case "wait":
                        MainThread.Run(int.Parse(argument));
                        break;
                    case "enable":
                    case "disable":
                        modEntries.ForEach(modEntry => modEntry.OnToggle?.Invoke(modEntry, words[0] == "enable"));
                        break;
                    case "settings":
                    case "click":
                    case "slide":
                        GUILayout.Click = words[0] == "click" ? argument : null;
                        GUILayout.Slide = words[0] == "slide" ? float.Parse(argument, CultureInfo.InvariantCulture) : null;
                        modEntries.ForEach(modEntry => modEntry.OnGUI?.Invoke(modEntry));
                        break;
                    case "save":
                        modEntries.ForEach(modEntry => modEntry.OnSaveGUI?.Invoke(modEntry));
                        break;
                }
                PrintScreen();
            }
        }

        // Prints each text that is not empty and sits on an enabled canvas.
        static void PrintScreen()
        {
            foreach (Text text in Text.All)
            {
                for (Transform transform = text.transform; transform != null; transform = transform.parent)
                {
                    Canvas canvas = transform.GetComponent<Canvas>();
                    if (canvas != null)
                    {
                        if (canvas.enabled && !string.IsNullOrEmpty(text.text))
                        {
                            Console.WriteLine("screen: " + text.text);
                        }
                        break;
                    }
                }
            }
        }
    }
}
