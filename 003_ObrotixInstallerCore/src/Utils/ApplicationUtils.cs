/*
 * Detects whether another instance holds a named system mutex, polling every 100 ms until
 * waitMilliSeconds has elapsed; with the default 0 it tries once.
 */
using System;
using System.Threading;

namespace Obrotix.InstallerCore.Utils
{
    public static class ApplicationUtils
    {
        /// <summary>
        /// Keeps an acquired mutex referenced for the life of the process; after a failed attempt
        /// the handle is closed, so only an acquired mutex stays held.
        /// </summary>
        private static Mutex _mutex;

        public static bool CheckInstanceRunning(string appName, int waitMilliSeconds = 0)
        {
            var now = DateTime.Now;
            while (true)
            {
                if (NewInstanceCreatedSuccessfully())
                    return false;

                if ((DateTime.Now - now).TotalMilliseconds >= waitMilliSeconds)
                    return true;

                Thread.Sleep(100);
            }

            bool NewInstanceCreatedSuccessfully()
            {
                _mutex = new Mutex(true, appName, out var isNewInstance);

                if (isNewInstance)
                    return true;

                _mutex.Close();
                return false;
            }
        }
    }
}
