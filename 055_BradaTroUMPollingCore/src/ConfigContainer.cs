using System;
using BradaTro.CS;

namespace BradaTro.UMPolling.Core
{
    public class ConfigContainer
    {
        const string _cat = "UMPoll";
        CSUMPolling confUM = null;
        CSDataSources confDS = null;
        CSLocalCache csl = null;
        bool safemode = false;

        public ConfigContainer()
        {
            CSUMPolling tmpumPoll;
            CSDataSources tmpDataS;
            GetNewConfig(out tmpumPoll, out tmpDataS);
            confUM = tmpumPoll;
            confDS = tmpDataS;
        }

        public bool GetNewConfig(out CSUMPolling csumpolling, out CSDataSources csdatasources)
        {
            try
            {
                using (BradaTro.Ada.Security.AdaCallContext.Enter(false))
                {
                    if (csl == null)
                        csl = new CSLocalCache();
                    safemode = false;
                    csumpolling = csl.UMPolling;
                    csdatasources = csl.DataSources;
                    if (csumpolling == null)
                        csumpolling = new CSUMPolling();
                }
                return true;
            }
            catch (Exception ex)
            {
                error("CS  " + ex.Message);
                safemode = true;
                if (csl == null)
                    csl = new CSLocalCache();
                csumpolling = csl.GetSafeUMPolling();
                csdatasources = csl.GetSafeDataSources();
                if (csumpolling == null)
                    csumpolling = new CSUMPolling();
                return false;
            }
        }

        public bool SafeMode
        {
            get
            {
                return safemode;
            }
        }

        public CSUMPolling ConfigUM
        {
            get
            {
                if (safemode)// live change of settings will be overwriten if in recover mode!!
                    confUM = null;
                if (confUM == null)
                {
                    CSUMPolling tmpumPoll;
                    CSDataSources tmpDataS;
                    GetNewConfig(out tmpumPoll, out tmpDataS);
                    confUM = tmpumPoll;
                    return confUM;
                }
                else
                    return confUM;

            }
            set
            {
                confUM = value;
            }
        }

        public CSDataSources ConfigDS
        {
            get
            {
                if (safemode)// live change of settings will be overwriten if in recover mode!!
                    confDS = null;
                if (confDS == null)
                {
                    CSUMPolling tmpumPoll;
                    CSDataSources tmpDataS;
                    GetNewConfig(out tmpumPoll, out tmpDataS);
                    confDS = tmpDataS;
                    return confDS;
                }
                else
                    return confDS;
            }
            set
            {
                confDS = value;
            }
        }

        static void debug(string s)
        {
            System.Diagnostics.Trace.WriteLine(s, _cat);
        }
        static void warning(string s)
        {
            System.Diagnostics.Trace.WriteLine(String.Format("warning:{0}", s), _cat);
        }
        static void error(string s)
        {
            System.Diagnostics.Trace.WriteLine(String.Format("error:{0}", s), _cat);
        }
    }
}
