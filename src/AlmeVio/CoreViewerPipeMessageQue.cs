/*
 * A single shared queue of string messages paired with a counting semaphore, reached through
 * GetInstance, which creates the instance lazily under a lock with a second null check.
 * EnqueMessage adds a string and releases the semaphore once, so a consumer can wait on
 * CoreviewerMsgSemaphore and then call DequeMessage to take the oldest message.
 */
using System;
using System.Collections.Concurrent;
using System.Threading;

namespace AlmeVio
{
    public class CoreViewerPipeMessageQue
    {
        public static CoreViewerPipeMessageQue GetInstance
        {
            get
            {
                if (instance == null)
                {
                    lock (_lockMsgObject)
                    {
                        if (instance == null)
                        {
                            instance = new CoreViewerPipeMessageQue();
                        }
                    }
                }
                return instance;
            }
        }

        ConcurrentQueue<String> CoreviewerMsgs = new ConcurrentQueue<String>();
        /// <summary>
        /// The semaphore starts at 0 and holds at most 20000 pending releases; a release past that
        /// throws, which EnqueMessage logs after the message is already queued.
        /// </summary>
        public Semaphore CoreviewerMsgSemaphore = new Semaphore(0, 20000);
        public CoreViewerPipeMessageQue()
        { }
        private static object _lockMsgObject = new Object();
        
        private static CoreViewerPipeMessageQue instance = null;

        public void EnqueMessage(string message)
        {
            CoreviewerMsgs.Enqueue(message);
            try
            {
                CoreviewerMsgSemaphore.Release(1);
            }
            catch(Exception ex)
            {
                Log.WriteErrorLog("E @ EnqueMessage : " + ex.ToString());
                Thread.Sleep(1000);
            }
            
        }

        public string DequeMessage()
        {
            String message = String.Empty;
            try
            {
                if (CoreviewerMsgs.TryDequeue(out message))
                    return message;
            }
            catch(Exception ex)
            {
                Log.WriteErrorLog("E @ DequeMessage : " + ex.ToString());
            }
            // On an empty queue TryDequeue resets message to null, so the caller gets null rather
            // than String.Empty.
            return message;
        }
    }
}
