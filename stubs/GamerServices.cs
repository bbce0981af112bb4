// Stands in for Microsoft.Xna.Framework.GamerServices (the console's sign-in, store and guide
// services), which MonoGame lacks. Nobody is signed in, the game stays in trial mode, the store
// opens nothing, and the sign-in pane and a message box are drawn by nobody but answered from the
// controller stand-in (VirtualGamePad) when A or B is let go: A picks the first button, B cancels.
using System;
using System.Collections.Generic;
using System.Threading;
using Microsoft.Xna.Framework;

namespace Microsoft.Xna.Framework.GamerServices
{
    public enum MessageBoxIcon
    {
        None,
        Error,
        Warning,
        Alert
    }

    public static class Guide
    {
        private static MessageBoxResult openBox;
        private static bool waitingForRelease;
        private static bool aHeld, bHeld;

        /// <summary>
        /// True: the game has not been bought. Only a test sets it (the setter is internal).
        /// </summary>
        public static bool IsTrialMode { get; internal set; } = true;

        /// <summary>
        /// True while a message box is open.
        /// </summary>
        public static bool IsVisible
        {
            get { return openBox != null; }
        }

        /// <summary>
        /// There is no store, so nothing opens.
        /// </summary>
        public static void ShowMarketplace(PlayerIndex player)
        {
        }

        /// <summary>
        /// There is no sign-in service: the pane is open (IsVisible) until A or B, and nobody signs in.
        /// </summary>
        public static void ShowSignIn(int paneCount, bool onlineOnly)
        {
            BeginShowMessageBox(null, null, null, 0, MessageBoxIcon.None, null, null);
        }

        /// <summary>
        /// Opens a box that the controller stand-in answers; title and text are not shown.
        /// </summary>
        public static IAsyncResult BeginShowMessageBox(string title, string text, IEnumerable<string> buttons,
            int focusButton, MessageBoxIcon icon, AsyncCallback callback, object state)
        {
            if (openBox != null)
                throw new InvalidOperationException("A message box is already open.");

            openBox = new MessageBoxResult(callback, state);
            // The press that opened the box must be let go before a press can answer it.
            waitingForRelease = true;
            return openBox;
        }

        /// <summary>
        /// The index of the chosen button, or null when cancelled. Waits until the box is answered.
        /// </summary>
        public static int? EndShowMessageBox(IAsyncResult result)
        {
            MessageBoxResult box = (MessageBoxResult)result;
            box.AsyncWaitHandle.WaitOne();
            return box.Answer;
        }

        /// <summary>
        /// Called every frame while a box is open with whether A and B are down; answers when they
        /// are let go, so the answering press never reaches a screen.
        /// </summary>
        internal static void Poll(bool aDown, bool bDown)
        {
            if (waitingForRelease)
            {
                waitingForRelease = aDown || bDown;
                return;
            }

            aHeld |= aDown;
            bHeld |= bDown;
            if (aDown || bDown || !(aHeld || bHeld))
                return;

            MessageBoxResult box = openBox;
            openBox = null;
            box.Complete(aHeld ? 0 : (int?)null);
            aHeld = bHeld = false;
        }

        private sealed class MessageBoxResult : IAsyncResult
        {
            private readonly AsyncCallback callback;
            private readonly ManualResetEvent done = new ManualResetEvent(false);

            public MessageBoxResult(AsyncCallback callback, object state)
            {
                this.callback = callback;
                AsyncState = state;
            }

            public int? Answer { get; private set; }
            public object AsyncState { get; private set; }
            public WaitHandle AsyncWaitHandle { get { return done; } }
            public bool CompletedSynchronously { get { return false; } }
            public bool IsCompleted { get; private set; }

            public void Complete(int? answer)
            {
                Answer = answer;
                IsCompleted = true;
                done.Set();
                if (callback != null)
                    callback(this);
            }
        }
    }

    /// <summary>
    /// The game registers it; the controller stand-in answers an open message box.
    /// </summary>
    public class GamerServicesComponent : GameComponent
    {
        public GamerServicesComponent(Game game)
            : base(game)
        {
        }
    }

    public abstract class Gamer
    {
        private static readonly SignedInGamerCollection signedInGamers = new SignedInGamerCollection();

        public static SignedInGamerCollection SignedInGamers
        {
            get { return signedInGamers; }
        }
    }

    /// <summary>
    /// Nobody can sign in here, so every slot is empty.
    /// </summary>
    public sealed class SignedInGamerCollection
    {
        public SignedInGamer this[PlayerIndex index]
        {
            get { return null; }
        }
    }

    public sealed class SignedInGamer : Gamer
    {
        private SignedInGamer()
        {
        }

        public GamerPrivileges Privileges { get; private set; }
    }

    public sealed class GamerPrivileges
    {
        public bool AllowPurchaseContent { get; private set; }
    }
}
