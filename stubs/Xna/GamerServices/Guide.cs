/*
 * Stand-in for the XNA Guide (Xbox LIVE system interface). There is no LIVE here: the game is
 * always an unpaid trial, no gamer signs in, the marketplace sells nothing, and a message box is
 * written to the console and answered at once with its focus button.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace Microsoft.Xna.Framework.GamerServices
{
    /// <summary>XNA message box icons.</summary>
    public enum MessageBoxIcon
    {
        None,
        Error,
        Warning,
        Alert,
    }

    public static class Guide
    {
        /// <summary>
        /// Trial state. True (unpaid) in every start; nothing in the game, its settings, its
        /// environment or its arguments changes it. Only a test may set it, by reflection.
        /// </summary>
        private static bool _isTrialMode = true;

        /// <summary>True while the game is an unpaid trial: always, outside tests.</summary>
        public static bool IsTrialMode
        {
            get { return _isTrialMode; }
        }

        /// <summary>Whether a Guide screen is showing: never, since each one completes at once.</summary>
        public static bool IsVisible
        {
            get { return false; }
        }

        /// <summary>Would open the marketplace offer for this game: buys nothing and leaves the trial on.</summary>
        public static void ShowMarketplace(PlayerIndex player)
        {
        }

        /// <summary>Would show the sign-in panes: does nothing; no gamer ever signs in.</summary>
        public static void ShowSignIn(int paneCount, bool onlineOnly)
        {
        }

        /// <summary>Would open the message composer: does nothing.</summary>
        public static void ShowComposeMessage(PlayerIndex player, string text, IEnumerable<Gamer> recipients)
        {
        }

        /// <summary>
        /// Writes the title, text and buttons to the console and completes at once with
        /// focusButton as the choice; the callback runs before this returns.
        /// </summary>
        public static IAsyncResult BeginShowMessageBox(PlayerIndex player, string title, string text,
                                                       IEnumerable<string> buttons, int focusButton,
                                                       MessageBoxIcon icon, AsyncCallback callback, object state)
        {
            Console.WriteLine(title);
            Console.WriteLine(text);
            if (buttons != null)
            {
                int index = 0;
                foreach (string button in buttons)
                {
                    Console.WriteLine((index == focusButton ? "> " : "  ") + "[" + index + "] " + button);
                    index++;
                }
            }

            MessageBoxResult result = new MessageBoxResult(focusButton, state);
            if (callback != null)
                callback(result);
            return result;
        }

        /// <summary>The button chosen in the message box that BeginShowMessageBox started.</summary>
        public static int? EndShowMessageBox(IAsyncResult result)
        {
            MessageBoxResult messageBoxResult = result as MessageBoxResult;
            if (messageBoxResult == null)
                throw new ArgumentException("Not a result of Guide.BeginShowMessageBox.", nameof(result));
            return messageBoxResult.Choice;
        }

        /// <summary>A message box that has already been answered.</summary>
        sealed class MessageBoxResult : IAsyncResult
        {
            ManualResetEvent _waitHandle;

            internal MessageBoxResult(int? choice, object state)
            {
                Choice = choice;
                AsyncState = state;
            }

            internal int? Choice { get; }

            public object AsyncState { get; }

            public WaitHandle AsyncWaitHandle
            {
                get { return LazyInitializer.EnsureInitialized(ref _waitHandle, () => new ManualResetEvent(true)); }
            }

            public bool CompletedSynchronously
            {
                get { return true; }
            }

            public bool IsCompleted
            {
                get { return true; }
            }
        }
    }
}
