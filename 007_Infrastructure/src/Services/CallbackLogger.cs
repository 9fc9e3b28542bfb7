/*
 * Forwards log messages to a settable callback and queues them in savedLogs while no callback is
 * assigned.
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
            }
        }
        public void Log(string message)
        {
            if (Callback != null)
            {
                Callback(message);
                return;
            }
            // Setting Callback later does not replay messages already queued here.
            savedLogs.Enqueue(message);
        }

        Queue<string> savedLogs = new Queue<string>();
    }
}
