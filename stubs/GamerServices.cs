// Stand-in for Microsoft.Xna.Framework.GamerServices (the Xbox Guide: sign-in, marketplace and the
// on-screen keyboard), which MonoGame does not have. There is no marketplace or sign-in here: the
// game stays a trial, and nothing is bought. The keyboard reads its text from standard input.
using System;
using System.Threading.Tasks;

namespace Microsoft.Xna.Framework.GamerServices
{
    public static class Guide
    {
        /// <summary>
        /// Always a trial (unpaid): nothing here can buy the game. Only the tests set it otherwise.
        /// </summary>
        public static bool IsTrialMode { get; internal set; } = true;

        /// <summary>
        /// True while the keyboard is open.
        /// </summary>
        public static bool IsVisible { get; private set; }

        public static void ShowMarketplace(PlayerIndex player)
        {
            Console.WriteLine("marketplace: not available here, nothing bought");
        }

        public static void ShowSignIn(int paneCount, bool onlineOnly)
        {
            Console.WriteLine("sign in: not available here");
        }

        /// <summary>
        /// Prints the title and the text, then reads one line from standard input on a background
        /// thread and calls back; at the end of input the default text is the answer.
        /// </summary>
        public static IAsyncResult BeginShowKeyboardInput(PlayerIndex player, string title, string description, string defaultText, AsyncCallback callback, object state)
        {
            IsVisible = true;
            Console.WriteLine(title);
            Console.WriteLine(description + " [" + defaultText + "]");
            Task<string> read = Task.Factory.StartNew(s =>
            {
                string line = Console.In.ReadLine();
                IsVisible = false;
                return line ?? defaultText;
            }, state);
            if (callback != null)
                read.ContinueWith(t => callback(t));
            return read;
        }

        public static string EndShowKeyboardInput(IAsyncResult result)
        {
            return ((Task<string>)result).Result;
        }
    }

    /// <summary>
    /// Hooks the Guide into the game loop on the Xbox; here there is nothing to run.
    /// </summary>
    public class GamerServicesComponent : GameComponent
    {
        public GamerServicesComponent(Game game)
            : base(game)
        {
        }
    }
}
