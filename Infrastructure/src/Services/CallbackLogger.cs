/*
 * Forwards log messages to a settable callback and queues them in savedLogs while no callback is
 * assigned; a callback set later gets the queued messages first.
 */
using System;
using System.Collections.Generic;

namespace Infrastructure.Services
{
    public class CallbackLogger
    {
        private Action<string> callback;
        public Action<string> Callback
        {
            get { return callback; }
            set
            {
                callback = value;
                while (callback != null && savedLogs.Count > 0)
                    callback(savedLogs.Dequeue());
            }
        }
        public void Log(string message)
        {
            if (Callback != null)
            {
                Callback(message);
                return;
            }
            savedLogs.Enqueue(message);
        }

        Queue<string> savedLogs = new Queue<string>();
    }
}
