// Stands in for XNA's Microsoft.Xna.Framework.GamerServices (profiles and the Guide). The profile
// service is not rebuilt: no profile is signed in unless the environment variable
// SIGNED_IN_GAMERTAG names one, which is then signed in on PlayerIndex.One and may go online.
// The Guide never shows: a message box is written to the console and completes at once with no
// button chosen, and sign-in only says how to sign in.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;

namespace Microsoft.Xna.Framework.GamerServices
{
    public class GamerServicesComponent : GameComponent
    {
        public GamerServicesComponent(Game game)
            : base(game)
        {
        }
    }

    public abstract class Gamer
    {
        private static SignedInGamerCollection signedInGamers = new SignedInGamerCollection(new List<SignedInGamer>());

        internal Gamer(string gamertag)
        {
            Gamertag = gamertag;
        }

        public string Gamertag { get; private set; }

        // Read again on each call, so a change of the variable signs a profile in or out.
        public static SignedInGamerCollection SignedInGamers
        {
            get
            {
                string gamertag = System.Environment.GetEnvironmentVariable("SIGNED_IN_GAMERTAG");
                if (string.IsNullOrEmpty(gamertag))
                {
                    gamertag = null;
                }
                SignedInGamerCollection current = signedInGamers;
                string currentGamertag = current.Count > 0 ? current[0].Gamertag : null;
                if (gamertag != currentGamertag)
                {
                    List<SignedInGamer> list = new List<SignedInGamer>();
                    if (gamertag != null)
                    {
                        list.Add(new SignedInGamer(gamertag, PlayerIndex.One));
                    }
                    current = new SignedInGamerCollection(list);
                    signedInGamers = current;
                }
                return current;
            }
        }
    }

    public class GamerPrivileges
    {
        internal GamerPrivileges(bool allowOnlineSessions)
        {
            AllowOnlineSessions = allowOnlineSessions;
        }

        public bool AllowOnlineSessions { get; private set; }
    }

    public class SignedInGamer : Gamer
    {
        internal SignedInGamer(string gamertag, PlayerIndex playerIndex)
            : base(gamertag)
        {
            PlayerIndex = playerIndex;
            Privileges = new GamerPrivileges(true);
        }

        public PlayerIndex PlayerIndex { get; private set; }
        public GamerPrivileges Privileges { get; private set; }
    }

    public class SignedInGamerCollection : ReadOnlyCollection<SignedInGamer>
    {
        internal SignedInGamerCollection(IList<SignedInGamer> gamers)
            : base(gamers)
        {
        }

        // null when no profile is signed in on that controller.
        public SignedInGamer this[PlayerIndex index]
        {
            get
            {
                foreach (SignedInGamer gamer in this)
                {
                    if (gamer.PlayerIndex == index)
                    {
                        return gamer;
                    }
                }
                return null;
            }
        }
    }

    public enum MessageBoxIcon
    {
        Warning
    }

    public static class Guide
    {
        public static bool IsVisible
        {
            get { return false; }
        }

        public static void ShowSignIn(int paneCount, bool onlineOnly)
        {
            Console.WriteLine("Guide: no profile service; set SIGNED_IN_GAMERTAG to sign a profile in");
        }

        public static IAsyncResult BeginShowMessageBox(PlayerIndex player, string title, string text, IEnumerable<string> buttons, int focusButton, MessageBoxIcon icon, AsyncCallback callback, object state)
        {
            return BeginShowMessageBox(title, text, buttons, focusButton, icon, callback, state);
        }

        public static IAsyncResult BeginShowMessageBox(string title, string text, IEnumerable<string> buttons, int focusButton, MessageBoxIcon icon, AsyncCallback callback, object state)
        {
            Console.WriteLine("[" + icon + "] " + title);
            Console.WriteLine(text);
            int i = 0;
            foreach (string button in buttons)
            {
                Console.WriteLine("  " + i + (i == focusButton ? "* " : "  ") + button);
                i++;
            }

            TaskCompletionSource<int?> box = new TaskCompletionSource<int?>(state);
            box.SetResult(null);
            if (callback != null)
            {
                callback(box.Task);
            }
            return box.Task;
        }

        // The button chosen, or null when the box was closed without one (always, here).
        public static int? EndShowMessageBox(IAsyncResult result)
        {
            return ((Task<int?>)result).Result;
        }
    }
}
