using System;
using System.Collections.Generic;
using System.Threading;
using CYVEFEN.Common.Rendering.Framework.Model;

namespace CYVEFEN.Common.Utils
{
    /// <summary>
    /// Work for the game thread, from any thread: queued actions run once, at the start of the next Update, on the
    /// thread that runs the game loop.
    /// </summary>
    public static class GameThread
    {
        private static readonly object Lock = new object();
        private static List<Action<UpdateState>> Queued = new List<Action<UpdateState>>();
        private static Thread Game;

        /// <summary>Runs the action at the start of the next Update, with that update's state.</summary>
        public static void NextUpdate(Action<UpdateState> action)
        {
            lock (Lock) Queued.Add(action);
        }

        /// <summary>Runs the callback on the game thread: now when called there, else at the start of the next Update.</summary>
        public static void InUpdate(Callback callback)
        {
            if (Thread.CurrentThread == Game) callback();
            else NextUpdate(state => callback());
        }

        /// <summary>
        /// Called by the game loop once per Update: marks its thread as the game thread and runs what was queued
        /// before this call, in the order queued. Actions queued while these run wait for the next Update.
        /// </summary>
        public static void RunQueued(UpdateState state)
        {
            Game = Thread.CurrentThread;
            List<Action<UpdateState>> run;
            lock (Lock)
            {
                if (Queued.Count == 0) return;
                run = Queued;
                Queued = new List<Action<UpdateState>>();
            }
            foreach (var action in run) action(state);
        }
    }
}
