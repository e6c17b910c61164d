using System;
using System.Collections.Generic;
using nsoftware.core.j2cs;

namespace nsoftware.core {
    /// <summary>
    /// Events raised on other threads while the component is synchronizing events; they run
    /// when the owning thread calls b().
    /// </summary>
    internal class ips62c31ae {
        private ips62c31i owner;
        private Queue<Action> queue = new Queue<Action>();

        internal ips62c31ae(ips62c31i owner) {
            this.owner = owner;
        }

        /// <summary>True when nothing waits to run.</summary>
        internal bool a() {
            lock (queue) {
                return queue.Count == 0;
            }
        }

        private void Add(Action action) {
            lock (queue) {
                queue.Enqueue(action);
            }
        }

        /// <summary>Runs the waiting events on the calling (owning) thread.</summary>
        internal void b() {
            while (true) {
                Action action;
                lock (queue) {
                    if (queue.Count == 0) {
                        return;
                    }
                    action = queue.Dequeue();
                }
                action();
            }
        }

        internal void a(ips62c31b message) {
            Add(() => owner.a1(message));
        }

        internal void a(byte[] certEncoded, ips62c31b certSubject, ips62c31b certIssuer, ips62c31b status, bool[] accept) {
            Add(() => owner.a(certEncoded, certSubject, certIssuer, status, accept));
        }

        internal void a(ips62c31g error, object connection, object stream) {
            Add(() => owner.a(error, connection, stream));
        }

        internal void a(ips62c31b connectionEvent, ips62c31g error) {
            Add(() => owner.a(connectionEvent, error));
        }

        /// <summary>Connected.</summary>
        internal void a(ips62c31g error) {
            Add(() => owner.d(error));
        }

        /// <summary>Disconnected.</summary>
        internal void b(ips62c31g error) {
            Add(() => owner.b(error));
        }
    }
}
