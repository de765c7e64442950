// Part of the phone stand-in: the app's main thread, a queue of work that the host pumps.
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Threading;

namespace GarveVia.Host
{
    public class MainLoop : SynchronizationContext
    {
        readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();
        int mainThreadId = Environment.CurrentManagedThreadId;

        public bool IsMainThread => Environment.CurrentManagedThreadId == mainThreadId;

        /// <summary>
        /// Makes the calling thread the main thread: the one that pumps and whose awaits return here.
        /// </summary>
        public void Enter()
        {
            mainThreadId = Environment.CurrentManagedThreadId;
            SetSynchronizationContext(this);
        }

        public override void Post(SendOrPostCallback d, object state) => queue.Add(() => d(state));

        public override void Send(SendOrPostCallback d, object state)
        {
            if (IsMainThread) { d(state); return; }
            using (ManualResetEventSlim done = new ManualResetEventSlim())
            {
                queue.Add(() => { try { d(state); } finally { done.Set(); } });
                done.Wait();
            }
        }

        public void Post(Action action) => queue.Add(action);

        /// <summary>
        /// Runs queued work until nothing has arrived for quietMs, or until the limit passes.
        /// </summary>
        public void Pump(int quietMs = 400, int limitMs = 15000)
        {
            Enter();
            Stopwatch total = Stopwatch.StartNew();
            while (total.ElapsedMilliseconds < limitMs && queue.TryTake(out Action action, quietMs))
            {
                RunOne(action);
            }
        }

        /// <summary>
        /// Runs queued work until the condition holds; false when the limit passes first.
        /// </summary>
        public bool PumpUntil(Func<bool> condition, int limitMs = 15000)
        {
            Enter();
            Stopwatch total = Stopwatch.StartNew();
            while (!condition())
            {
                if (total.ElapsedMilliseconds > limitMs) return false;
                if (queue.TryTake(out Action action, 50)) RunOne(action);
            }
            return true;
        }

        static void RunOne(Action action)
        {
            try { action(); }
            catch (Exception ex) { Console.WriteLine("[main loop] unhandled: " + ex.Message); }
        }
    }
}
