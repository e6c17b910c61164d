/*
 * Holds the timeout, interrupt and message-pumping state for a component, plus a stack of saved
 * threads. ay reads or sets the AbsoluteTimeout, UseMasterThread and GuiAvailable options, runs an
 * interrupt on "Interrupt", and passes any other setting to the base class. Waits go through
 * a(int), which throws any error stored in dx both before and after a short call on base.s. s()
 * stores error 301 in dx so that the next wait throws it. x() clears dx and restarts the timestamp
 * e through c2, from which c3 works out how long to wait.
 */
using System;
using System.Threading;
using System.Runtime.Remoting;
using System.Windows.Forms;
using System.Web;
using nsoftware.core.j2cs;
namespace nsoftware.core
{
    internal class ips62c31au: ips62c31ac, ips62c31be
    {
        protected internal int c;
        protected internal bool dy;
        protected internal long e;
        protected internal System.Threading.Thread dz;
        protected internal ips62c31g dx = null;
        protected internal ips62c31y b = null;
        private nsoftware.core.j2cs.ips62c31j savedThreads = new nsoftware.core.j2cs.ips62c31j();
        private bool useMasterThread = true;
        private bool guiAvailable;
        
        /// <summary>
        /// Calls a0(true) so that guiAvailable starts true only when there is no current
        /// HttpContext. Any ips62c31g thrown here is swallowed.
        /// </summary>
        internal ips62c31au(Object owner): base(owner)
        {
            try
            {
                a0(true);
            }
            catch (ips62c31g)
            {
            }
        }
        
        internal void l(bool value)
        {
            useMasterThread = value;
        }
        
        internal bool c5()
        {
            bool ret = useMasterThread;
            return ret;
        }
        
        /// <summary>
        /// While useMasterThread is true, the current dz is pushed onto savedThreads before it is
        /// replaced, so that ap can later restore it.
        /// </summary>
        internal void a(System.Threading.Thread thread)
        {
            if (useMasterThread)
            {
                savedThreads.a((object) dz);
                dz = thread;
            }
        }
        
        /// <summary>
        /// Pops the most recently saved thread back into dz. When nothing is saved, dz becomes
        /// null.
        /// </summary>
        internal void ap()
        {
            if (savedThreads.a() > 0)
            {
                dz = (System.Threading.Thread) savedThreads.b(savedThreads.a() - 1);
                savedThreads.a(savedThreads.a() - 1);
            }
            else
            {
                dz = null;
            }
        }
        
        protected internal override ips62c31b ay(ips62c31p setting)
        {
            if (setting.a(ips62c31b.a("AbsoluteTimeout")))
            {
                if (setting.a())
                {
                    // A read returns the current value as ips62c31ac.d joined with the bool. A
                    // write falls through and returns ips62c31ac.d.
                    return ips62c31b.a(string.Concat(ips62c31b.a(ips62c31ac.d), c4()));
                }
                k(setting.d());
            }
            else if (setting.a(ips62c31b.a("UseMasterThread")))
            {
                if (setting.a())
                {
                    return ips62c31b.a(string.Concat(ips62c31b.a(ips62c31ac.d), c5()));
                }
                l(setting.d());
            }
            else if (setting.a(ips62c31b.a("Interrupt")))
            {
                // "Interrupt" carries no value. Reading or writing it both call s().
                s();
            }
            else if (setting.a(ips62c31b.a("GuiAvailable")))
            {
                if (setting.a())
                {
                    return ips62c31b.a(string.Concat(ips62c31b.a(ips62c31ac.d), c1()));
                }
                a0(setting.d());
            }
            else
            {
                return base.ay(setting);
            }

            return ips62c31ac.d;
        }
        
        public virtual void k(bool value)
        {
            dy = value;
        }
        
        public virtual bool c4()
        {
            bool ret = dy;
            return ret;
        }
        
        public virtual void a5(int value)
        {
            lock (base.s)
            {
                c = value;
                nsoftware.core.j2cs.ips62c31o.a(base.s);
            }
        }
        
        public virtual int a6()
        {
            int ret = c;
            return ret;
        }
        
        internal void x()
        {
            lock (base.s)
            {
                c2();
                dx = null;
            }
        }
        
        internal virtual void c2()
        {
            // A c of 0 leaves e at 0, and c3 and w treat that as having no running timestamp.
            e = (c == 0)?0:ips62c31l.a();
        }
        
        internal virtual void s()
        {
            lock (base.s)
            {
                f(new ips62c31g(301));
                nsoftware.core.j2cs.ips62c31o.a(base.s);
            }
        }
        
        private Object GetHttpContext()
        {
            Object ret = System.Web.HttpContext.Current;
            return ret;
        }
        
        private Object TryGetHttpContext()
        {
            try
            {
                return GetHttpContext();
            }
            catch
            {
                return null;
            }
        }
        
        internal override void az(bool value)
        {
            s();
        }
        
        /// <summary>
        /// Only the first error is kept, because a non-null error replaces dx only while dx is
        /// null. Passing null always clears dx.
        /// </summary>
        internal void f(ips62c31g error)
        {
            if ((object) error == null || (object) dx == null)
            {
                dx = error;
            }
        }
        
        public override void a0(bool value)
        {
            lock (base.s)
            {
                guiAvailable = value;
                if (value)
                {
                    // Asking for true gives true only when TryGetHttpContext returns null, that
                    // is, when HttpContext.Current is null or reading it throws.
                    guiAvailable = (TryGetHttpContext() == null);
                }
            }
        }
        
        public bool c1()
        {
            bool ret = guiAvailable;
            return ret;
        }
        
        public void w(int value)
        {
            // If dy is false and a timestamp is running, c2 restarts it.
            if (!dy && e != 0)
            {
                c2();
            }
        }
        
        public void c0()
        {
            lock (base.s)
            {
                a(50);
            }
        }
        
        internal void c3()
        {
            // With e at 0 the wait is 100. Otherwise, for c = 30 the wait is e + 30000 minus
            // ips62c31l.a(). A negative result makes a throw error 201.
            int diff = (e == 0)?100:(int) (e + c * 1000 - ips62c31l.a());
            a(diff);
        }
        
        internal virtual void a(int timeout)
        {
            if (timeout < 0)
            {
                throw new ips62c31g(201);
            }
            
            if ((object) dx != null)
            {
                throw dx;
            }

            if (guiAvailable && Application.MessageLoop)
            {
                Application.DoEvents();
            }
            
            if (timeout > 0)
            {
                try
                {
                    // The value passed is capped at 20, so a timeout of 50 passes 20. Any
                    // exception from this call is ignored.
                    nsoftware.core.j2cs.ips62c31o.a(base.s, (timeout > 20)?20:timeout);
                }
                catch (System.Exception)
                {
                }
            }
            
            // dx is checked again, so an error stored by s() during the wait is thrown as soon as
            // the call returns.
            if ((object) dx != null)
            {
                throw dx;
            }
        }
    }
}
