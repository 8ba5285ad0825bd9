// Stand-in for the game's own classes (Pathea): only the members the mod calls.
namespace Pathea
{
    public class Singleton<T> where T : new()
    {
        public static T Self { get; } = new T();
    }
}

namespace Pathea.OptionNs
{
    // Lower case, as the mod's language files are named after them.
    public enum Language { english, chinese, german, french }

    public class OptionsMgr
    {
        public Language GameLanguage;
    }
}

namespace Pathea.TipsNs
{
    public class TipsMgr
    {
        // The game shows the tip in the lower left; here it is printed.
        public void SendSimpleTip(string text)
        {
            Console.WriteLine("tip: " + text);
        }
    }
}
