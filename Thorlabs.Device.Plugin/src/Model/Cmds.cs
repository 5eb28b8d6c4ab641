/*
 * Holds command strings in lock-guarded lists, each entry carrying its creation time, a timeout in
 * milliseconds and an optional callback. Entries are appended with Enqueue. They are taken from
 * the front with Pop, or found by the text before the first comma with Find and PopFirst.
 * SentQueue adds a sweep that passes each expired entry's text, with "33000\n" appended, to its
 * callback and then drops the entry.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Thorlabs.Device.Plugin.Model
{
    public class Cmd
    {
        internal string Data { get; private set; }
        public int Timeout { get; private set; }
        public CmdCallback Callback;
        private DateTime EntryTimestamp;

        public Cmd(string rc, int timeout, CmdCallback callback)
        {
            Data = rc;
            Timeout = timeout;
            Callback = callback;
            EntryTimestamp = DateTime.Now;
        }

        public bool TimedOut
        {
            get
            {
                TimeSpan ts = DateTime.Now - EntryTimestamp;
                // Elapsed time is truncated to whole milliseconds and compared inclusively, so
                // with the default 1000 an entry expires 1000 ms after construction, and a timeout
                // of 0 expires at once; DateTime.Now is wall-clock time, so a clock change shifts
                // this.
                return (int)(ts.TotalMilliseconds) >= Timeout;
            }
        }
    }

    internal class MsgQueue
    {
        public int Count
        {
            get
            {
                lock (queue)
                {
                    return queue.Count;
                }
            }
        }

        /// <summary>
        /// The list is also the lock object, so every member here and in SentQueue serialises on
        /// it.
        /// </summary>
        protected List<Cmd> queue = new List<Cmd>();

        public MsgQueue() { }

        public Cmd Peek()
        {
            Cmd cmd;
            lock (queue)
            {
                cmd = queue[0];
            }
            return cmd;
        }

        public bool Find(Cmd cmd)
        {
            bool found = false;
            lock (queue)
            {
                // Matching is by substring on the text before the first comma: for cmd.Data
                // "ABC,1" the key is "ABC", which a queued "ABC,7" or "XABC" both satisfy; with no
                // comma the whole string is the key.
                if (queue.Find(x => x.Data.Contains(cmd.Data.Split(',')[0])) != null)
                {
                    found = true;
                }

            }
            return found;
        }

        public void Enqueue(string rc, CmdCallback cb = null, int timeout = 1000)
        {
            Cmd cmd = new Cmd(rc, timeout, cb);
            lock (queue)
            {
                queue.Add(cmd);
            }
        }

        public void Flush()
        {
            lock (queue)
            {
                queue.Clear();
            }
        }

        public Cmd Pop()
        {
            Cmd cmd;
            lock (queue)
            {
                // On an empty list the indexer throws, and that is rethrown as
                // ArgumentOutOfRangeException; PopFirst does the same when no entry matches.
                try
                {
                    cmd = queue[0];
                }
                catch
                {
                    throw new ArgumentOutOfRangeException("Cmd not found");
                }
                queue.Remove(cmd);
            }
            return cmd;
        }

        public Cmd PopFirst(string rc)
        {
            Cmd cmd;
            lock (queue)
            {
                try
                {
                    cmd = queue.First(x => x.Data.Contains(rc.Split(',')[0]));
                }
                catch
                {
                    throw new ArgumentOutOfRangeException("Cmd not found");
                }

                if (!queue.Remove(cmd))
                {
                    throw new System.Exception("Pop first can't find cmd");
                }
            }
            return cmd;
        }

        private void RemoveOnTimeout(Object obj)
        {
            lock (queue)
            {
                try
                {
                    Console.WriteLine("rm " + ((Cmd)obj).Data);
                    queue.Remove((Cmd)obj);
                }
                catch { }
            }
        }
    }

    internal class SentQueue : MsgQueue
    {
        /// <summary>
        /// Expired entries are copied to a list first, so every callback runs before removal and
        /// the list is not changed while being enumerated; callbacks run while the lock is held.
        /// </summary>
        public void RemoveTimedOutCmds()
        {
            lock (queue)
            {
                // Timeout each Cmd
                IEnumerable<Cmd> timed_out = queue.Where(x => x.TimedOut).ToList();
                foreach (Cmd cmd in timed_out)
                {
                    cmd.Callback?.Invoke(cmd.Data + "33000\n");
                }
                // Remove the timed out commands called back above
                queue.RemoveAll(cmd => timed_out.Contains(cmd));
            }
        }
    }
    internal class RecvQueue : MsgQueue
    {
        public RecvQueue() { }
    }
}
