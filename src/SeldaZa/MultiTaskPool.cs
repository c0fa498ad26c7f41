/*
 * Fetches each queued URL as UTF-8 text on up to four background threads and passes every page
 * through the parse callback. It collects the parsed text in a table keyed by URL. Workers take
 * URLs from a private copy of the queue under a lock and post progress lines to a synchronized
 * queue. The calling thread polls that queue every 10 ms, hands each line to the message callback,
 * and returns the table when no worker is alive and no message is left.
 */
using System;
using System.Collections;
using System.Threading;

namespace CyraFen.SeldaZa
{
    /// <summary>
    /// Downloads queued pages on a few worker threads and parses each one; progress
    /// messages are handed to the calling thread, which keeps the UI pumping.
    /// </summary>
    public class MultiTaskPool
    {
        public delegate void DoCallBack(string message);
        public delegate string ParseCallBack(string page);

        const int WorkerCount = 4;

        public static Hashtable Execute(Queue urls, ParseCallBack parse, DoCallBack call)
        {
            Queue work = new Queue(urls);
            Queue messages = Queue.Synchronized(new Queue());
            Hashtable result = Hashtable.Synchronized(new Hashtable());
            int total = work.Count;

            // There are never more threads than URLs; an empty queue starts none, so the loop
            // below ends at once and returns an empty table.
            Thread[] workers = new Thread[Math.Min(WorkerCount, total)];
            for (int i = 0; i < workers.Length; i++)
            {
                workers[i] = new Thread(delegate()
                {
                    while (true)
                    {
                        string url;
                        lock (work)
                        {
                            if (work.Count == 0) return;
                            url = (string)work.Dequeue();
                        }
                        string parsed = null;
                        try
                        {
                            parsed = parse(WebRequestGetAsync.ExecuteEx(url, "utf-8"));
                            messages.Enqueue("[" + (result.Count + 1) + "/" + total + "] " + url);
                        }
                        catch (Exception ex)
                        {
                            messages.Enqueue("Error: " + url + " - " + ex.Message);
                        }
                        // A failed download or parse still stores the URL, with null, so every URL
                        // taken from the queue ends up as a key.
                        result[url] = parsed;
                    }
                });
                workers[i].IsBackground = true;
                workers[i].Start();
            }

            bool running = true;
            while (running || messages.Count > 0)
            {
                // Liveness is checked before draining, so lines posted just before the last worker
                // exits are delivered on the next pass.
                running = Array.Exists(workers, delegate(Thread t) { return t.IsAlive; });
                while (messages.Count > 0)
                {
                    call((string)messages.Dequeue());
                }
                Thread.Sleep(10);
            }
            return result;
        }
    }
}
