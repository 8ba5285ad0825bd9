// Stand-in for the mod manager UnityModManagerNet: settings saved as Settings.xml in the mod's
// folder, the mod's entry with its hooks, and the loading of each Mods/<folder>/ by its Info.json.
using System.Reflection;
using System.Xml.Serialization;
using Json;

namespace UnityModManagerNet
{
    public class UnityModManager
    {
        public class ModSettings
        {
            public virtual void Save(ModEntry modEntry)
            {
                Save(this, modEntry);
            }

            public static void Save<T>(T data, ModEntry modEntry) where T : ModSettings, new()
            {
                using (StreamWriter writer = new StreamWriter(Path.Combine(modEntry.Path, "Settings.xml")))
                {
                    new XmlSerializer(data.GetType()).Serialize(writer, data);
                }
            }

            /// <summary>
            /// A file that cannot be read or deserialized throws here, where UnityModManager logs
            /// the error and returns a new T.
            /// </summary>
            public static T Load<T>(ModEntry modEntry) where T : ModSettings, new()
            {
                string path = Path.Combine(modEntry.Path, "Settings.xml");
                if (!File.Exists(path))
                {
                    return new T();
                }
                using (StreamReader reader = new StreamReader(path))
                {
                    return (T)new XmlSerializer(typeof(T)).Deserialize(reader);
                }
            }
        }

        public class ModEntry
        {
            public string Path;
            public ModLogger Logger;
            public Func<ModEntry, bool, bool> OnToggle;
            public Action<ModEntry> OnGUI;
            public Action<ModEntry> OnSaveGUI;

            public class ModLogger
            {
                readonly string id;

                public ModLogger(string id)
                {
                    this.id = id;
                }

                public void Log(string str)
                {
                    Console.WriteLine("[" + id + "] " + str);
                }
            }
        }

        // Loads each mod folder's assembly named in its Info.json and calls its static EntryMethod.
        public static List<ModEntry> LoadMods(string modsPath)
        {
            List<ModEntry> modEntries = new List<ModEntry>();
            foreach (string folder in Directory.GetDirectories(modsPath))
            {
                IDictionary<string, object> info = JsonParser.FromJson(File.ReadAllText(Path.Combine(folder, "Info.json")));
                ModEntry modEntry = new ModEntry { Path = folder, Logger = new ModEntry.ModLogger(info["Id"].ToString()) };
                Assembly assembly = Assembly.LoadFrom(Path.Combine(folder, info["AssemblyName"].ToString()));
                string entryMethod = info["EntryMethod"].ToString();
                int dot = entryMethod.LastIndexOf('.');
                assembly.GetType(entryMethod.Substring(0, dot))
                    .GetMethod(entryMethod.Substring(dot + 1), BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic)
                    .Invoke(null, new object[] { modEntry });
                modEntries.Add(modEntry);
            }
            return modEntries;
        }
    }
}
