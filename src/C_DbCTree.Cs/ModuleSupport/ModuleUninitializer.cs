/*
 * Keeps a process-wide stack of EventHandler callbacks and invokes them when the application
 * domain unloads or the process exits. The static constructor creates the lock and the single
 * instance, and the private constructor subscribes SingletonDomainUnload to both events.
 * AddHandler pushes under the lock, and the unload handler enumerates under the same lock. Because
 * a Stack enumerates from the top, the handler added last runs first.
 */
using System;
using System.Security;
using System.Runtime.CompilerServices;
using System.Runtime.ConstrainedExecution;
using System.Threading;
using System.Collections;

namespace ModuleSupport
{
    internal class ModuleUninitializer : Stack
    {
        /// <summary>
        /// Shared by AddHandler and SingletonDomainUnload so that registration and invocation never
        /// overlap.
        /// </summary>
        private static object @lock;

        internal static ModuleUninitializer _ModuleUninitializer;

        [SecuritySafeCritical]
        internal void AddHandler(EventHandler handler)
        {
            bool lockTaken = false;
            // Marks the following try so its finally, which releases the lock, is prepared ahead
            // of time and runs even under asynchronous failures.
            RuntimeHelpers.PrepareConstrainedRegions();
            try
            {
                RuntimeHelpers.PrepareConstrainedRegions();
                // lockTaken becomes true only once the lock is held, so the finally exits only a
                // lock that was actually acquired.
                Monitor.Enter(@lock, ref lockTaken);
                // Prepares the handler in advance so it can be invoked inside the constrained
                // region during unload.
                RuntimeHelpers.PrepareDelegate(handler);
                Push(handler);
            }
            finally
            {
                if (lockTaken)
                {
                    Monitor.Exit(@lock);
                }
            }
        }

        [SecurityCritical]
        static ModuleUninitializer()
        {
            // The lock is created before the instance so it already exists when the instance's
            // handlers run.
            @lock = new object();
            _ModuleUninitializer = new ModuleUninitializer();
        }

        [SecuritySafeCritical]
        private ModuleUninitializer()
        {
            AppDomain.CurrentDomain.DomainUnload += new EventHandler(SingletonDomainUnload);
            AppDomain.CurrentDomain.ProcessExit += new EventHandler(SingletonDomainUnload);
        }

        [SecurityCritical]
        [PrePrepareMethod]
        private void SingletonDomainUnload(object source, EventArgs arguments)
        {
            bool lockTaken = false;
            RuntimeHelpers.PrepareConstrainedRegions();
            try
            {
                RuntimeHelpers.PrepareConstrainedRegions();
                Monitor.Enter(@lock, ref lockTaken);
                IEnumerator enumerator = GetEnumerator();
                try
                {
                    // If a handler throws, the remaining handlers are skipped and the exception
                    // propagates after the enumerator is disposed and the lock released.
                    while (enumerator.MoveNext())
                    {
                        ((EventHandler)enumerator.Current).Invoke(source, arguments);
                    }
                }
                finally
                {
                    IDisposable val = enumerator as IDisposable;
                    if (val != null)
                    {
                        val.Dispose();
                    }
                }
            }
            finally
            {
                if (lockTaken)
                {
                    Monitor.Exit(@lock);
                }
            }
        }
    }
}
