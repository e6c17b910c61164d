/*
 * Exposes licence status for one product to remoting clients by wrapping a CheckLicense object and
 * a UserCount object. Init must run first: it reads the product ID from an ini file in the current
 * directory. The first property call then runs LazyInit. LazyInit loads the licence key from the
 * cached configuration service, or takes a caller-supplied key, and builds both helpers. Later
 * changes to the Licensing configuration section rebuild CheckLicense through an event handler and
 * trigger a user recount. The first object built with the public constructor is kept as a shared
 * instance whose remoting lease never expires.
 */
using System;
using BradaTro.Utilities;
using System.IO;
using LANDETRO.Licensing;
using BradaTro.CS;

using BradaTro.Exceptions;
using System.Security.Permissions;

using System.Runtime.Remoting;
using BradaTro.Ada.Elements;
using BradaTro.Ada.Security;

using System.Diagnostics;
using ML.Remoting;

namespace BradaTro.Licensing
{
    /// <summary>
    /// Derives from MarshalByRefObject so remote callers reach this object by reference rather than
    /// receiving a copy.
    /// </summary>
    public class RCInformation : MarshalByRefObject, IDisposable, IRemotingComponent
    {
        private const string _cat = "RC Info";

        /// <summary>
        /// Stays 0 until Init runs, or until the custom constructor sets it. LazyInit passes it as
        /// uint to both helpers.
        /// </summary>
        private int iProductID;
        CheckLicense cl = null;
        UserCount usrcnt = null;
        private string strPath;

        /// <summary>
        /// Holds the first RCInformation built with the public constructor. CreateInstance returns
        /// it, and InitializeLifetimeService keys off it.
        /// </summary>
        private static RCInformation INSTANCE;

        private CSLocalCache csl = null;

        /// <summary>
        /// Set to true when GetLicensing had to fall back to the safe licensing settings. Set back
        /// to false on the next successful read.
        /// </summary>
        public bool safeMode = false;
        /// <summary>
        /// Set only after CheckLicense and UserCount have both been built, so a failed LazyInit is
        /// retried on the next call.
        /// </summary>
        bool initialized = false;
        string strKey = "";

        public RCInformation()
        {
            // Only the first instance is recorded. Later instances built with this constructor
            // still work but get a normal remoting lease.
            if (INSTANCE == null)
                INSTANCE = this;
        }
        public static RCInformation CreateInstance()
        {
            if (INSTANCE != null)
                return INSTANCE;
            else
                return new RCInformation();
        }

        /// <summary>
        /// Builds a separate instance that uses the given key instead of the configured one. It
        /// reuses this instance's product ID, so Init should already have run here.
        /// </summary>
        public RCInformation CreateCustomInstance(string key)
        {
            Trace.WriteLine("Create from key", _cat);
            return new RCInformation(key, iProductID);
        }

        /// <summary>
        /// Unlike the public constructor, this never sets INSTANCE. It initialises at once, so a
        /// bad key fails here and not at the first property read.
        /// </summary>
        private RCInformation(string key, int productID)
        {
            try
            {
                Trace.WriteLine("Constructing custom object", _cat);
                strPath = Directory.GetCurrentDirectory();
                iProductID = productID;
                LazyInit(key);
            }
            catch
            {
                // Every failure is reported as LicException(LicError.Unknown), whatever its cause.
                throw new LicException(LicError.Unknown);
            }
        }
        

        /// <summary>
        /// Creates the configuration cache on first use and subscribes to its change event only
        /// then, so the handler is attached once per instance.
        /// </summary>
        private CSLicensing GetLicensing()
        {
            if (csl == null)
            {
                csl = new CSLocalCache("Licensing");
                Trace.WriteLine("Subscribe", _cat);
                csl.SettingsChanged += new SettingsChangedEventHandler(csl_SettingsChanged);
            }

            CSLicensing res;

            // The licensing read happens inside an AdaCallContext that is disposed when the block
            // ends, whether the read succeeds or falls back.
            using (AdaCallContext context = AdaCallContext.Enter(false))
            {
                try
                {
                    res = csl.Licensing;
                    safeMode = false;
                }
                catch(ConfigurationException e)
                {
                    Trace.WriteLine("Error: CS failed - " + e.Message, _cat);
                    Trace.WriteLine("Warning: using safe configuration", _cat);

                    // A configuration failure is not thrown to the caller. The safe settings are
                    // returned and the fallback is recorded in safeMode.
                    safeMode = true;
                    res = csl.GetSafeLicensing();
                }
            }

            return res;
        }

        private void LazyInit()
        {
            LazyInit(null);
        }

        /// <summary>
        /// A null key means the key comes from the configuration service. Any other value,
        /// including an empty string, is used as given.
        /// </summary>
        private void LazyInit(string key)
        {
            if (initialized)
                return;

            Trace.WriteLine("Lazy init", _cat);
            try
            {
                if (key == null)
                {
                    CSLicensing s = GetLicensing();
                    strKey = s.Key;
                }
                else
                    strKey = key;

                Trace.WriteLine("Key loaded", _cat);

                Trace.WriteLine("Initializing checklic", _cat);
                // Uses iProductID and strPath as they stand. On an instance where Init never ran,
                // these are 0 and null.
                cl = new CheckLicense((uint)iProductID, strKey, strPath);

                Trace.WriteLine("Initializing usercount", _cat);
                usrcnt = new UserCount((uint)iProductID, strPath);

                Trace.WriteLine("Lazy init done", _cat);

                initialized = true;
            }
            catch (Exception e)
            {
                Trace.WriteLine("Error: " + e, _cat);
                throw new LicException(LicError.Unknown);
            }
        }

        
        /// <summary>
        /// Takes the path from the current working directory, not from ConfigDir, which is unused.
        /// Returns true on success; every failure becomes LicException.
        /// </summary>
        public bool Init(string ConfigDir)
        {
            try
            {
                Trace.WriteLine("Initializing", _cat);

                strPath = Directory.GetCurrentDirectory();
                
                LANDETRORegistry gr = new LANDETRORegistry(Path.Combine(strPath, "registrykey.ini"));
                
                string strParam = System.Configuration.ConfigurationManager.AppSettings["ProductType"];
                string sect = "Param";
                // The section name is "Param" followed by the ProductType app setting. For
                // example, ProductType "2" reads key "Attendant" from section "Param2". A missing
                // setting gives plain "Param".
                sect = "Param" + strParam;
                iProductID = gr.GetIntVal("Attendant", sect);

                // This only logs that the cache was created before Init; the existing cache and
                // its subscription are kept.
                if (csl != null)
                {
                    Trace.WriteLine("Warning: CSL is already constructed", _cat);
                }

                return true;
            }
            catch(Exception e)
            {
                Trace.WriteLine("Error: " + e, _cat);
                throw new LicException(LicError.Unknown);
            }
        }

        /// <summary>
        /// Releases the same resources as Dispose; the object is not reset for another Init.
        /// </summary>
        public void UnInit()
        {
            Dispose();
        }

        /// <summary>
        /// Reacts only to changes in the Licensing section; other sections are ignored.
        /// </summary>
        void csl_SettingsChanged(object sender, SettingsEventArgs e)
        {
            try
            {
                if (e.SectionChanged == CSType.Licensing)
                {
                    // Asserts unmanaged-code permission for the rest of this handler, so the
                    // rebuild can run when callers up the stack lack that permission.
                    SecurityPermission perm = new SecurityPermission(SecurityPermissionFlag.UnmanagedCode);
                    perm.Assert();
                    
                    //Reinit
                    Trace.WriteLine("Settings changed", _cat);
                    
                    CSLicensing s = GetLicensing();
                    strKey = s.Key;

                    Trace.WriteLine("Key loaded", _cat);

                    // The old CheckLicense is disposed before being replaced. The UserCount object
                    // is kept and only asked to recount.
                    if (cl != null)
                        cl.Dispose();

                    Trace.WriteLine("Initializing checklic", _cat);

                    cl = new CheckLicense((uint)iProductID, strKey, strPath);

                    Trace.WriteLine("Recount users", _cat);
                    // Relies on LazyInit having built usrcnt already. Only ConfigurationException
                    // is caught below; other exceptions reach whatever raised the event.
                    usrcnt.CountUsers();
                }
            }
            catch (ConfigurationException ex)
            {
                Trace.WriteLine("Error: SettingsChanged - " + ex.Message, _cat);
            }
        }
        #region Dispose Implementation

        /// <summary>
        /// A failed event detach is only logged, so the two helpers are still disposed.
        /// </summary>
        public void Dispose()
        {
            try
            {
                if (csl != null)
                {
                    Trace.WriteLine("UnSubscribe", _cat);
                    csl.SettingsChanged -= new SettingsChangedEventHandler(csl_SettingsChanged);
                }
            }
            catch
            {
                Trace.WriteLine("Warning: Event detach failed", _cat);
            }
            if (cl != null)
                cl.Dispose();
            if (usrcnt != null)
                usrcnt.Dispose();
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The finalizer runs the full Dispose, including the event detach; the earlier
        /// GC.SuppressFinalize stops it running after an explicit Dispose.
        /// </summary>
        ~RCInformation()
        {
            Dispose();
        }
        [SecurityPermissionAttribute(SecurityAction.LinkDemand,
        Infrastructure = true)]
        public override Object InitializeLifetimeService()
        {
            // Returning null gives the shared instance an infinite remoting lease, so it is not
            // collected while idle. Other instances get the default lease.
            if (INSTANCE == this)
                return null;
            return base.InitializeLifetimeService();
        }
        #endregion

        #region Properties
        /// <summary>
        /// This property and the ones below share one pattern. Each runs LazyInit, reads the
        /// matching CheckLicense member, and turns any exception into
        /// LicException(LicError.Unknown).
        /// </summary>
        public bool IsLicKeyValid
        {
            get
            {
                LazyInit();
                try
                {
                    return cl.IsLicKeyValid;
                }
                catch
                {
                    throw new LicException(LicError.Unknown);
                }
            }
        }
        public bool IsEvaluation
        {
            get
            {
                LazyInit();
                try
                {
                    return cl.IsEvaluation;
                }
                catch
                {
                    throw new LicException(LicError.Unknown);
                }
            }
        }

        public int EvaluationPeriod
        {
            get
            {
                LazyInit();
                try
                {
                    return cl.EvaluationPeriod;
                }
                catch
                {
                    throw new LicException(LicError.Unknown);
                }
            }
        }

        public bool IsEvalExpired
        {
            get
            {
                LazyInit();
                try
                {
                    return cl.IsEvalExpired;
                }
                catch
                {
                    throw new LicException(LicError.Unknown);
                }
            }
        }
        public bool IsFreeVersionExpired
        {
            get
            {
                LazyInit();
                try
                {
                    return cl.IsFreeVersionExpired;
                }
                catch
                {
                    throw new LicException(LicError.Unknown);
                }
            }
        }

        public bool IsGracePeriodExpired
        {
            get
            {
                LazyInit();
                try
                {
                    return cl.IsGracePeriodExpired;
                }
                catch
                {
                    throw new LicException(LicError.Unknown);
                }
            }
        }

        public bool IsAboveUserLimit
        {
            get
            {
                LazyInit();
                try
                {
                    return cl.IsAboveUserLimit;
                }
                catch
                {
                    throw new LicException(LicError.Unknown);
                }
            }
        }

        public int LicensedUsers
        {
            get
            {
                LazyInit();
                try
                {
                    return cl.LicensedUsers;
                    
                }
                catch
                {
                    throw new LicException(LicError.Unknown);
                }
            }
        }
        public bool IsUnlimited
        {
            get
            {
                LazyInit();
                try
                {
                    return cl.IsUnlimited;
                }
                catch
                {
                    throw new LicException(LicError.Unknown);
                }
            }
        }

        public bool IsNFR
        {
            get
            {
                LazyInit();
                try
                {
                    return cl.IsNFR;
                }
                catch
                {
                    throw new LicException(LicError.Unknown);
                }
            }
        }

        /// <summary>
        /// Works on a fresh UserCount for the current directory, not on the cached usrcnt. It casts
        /// both values to uint and copies the updated second value back into dwParam2.
        /// </summary>
        public void SetParams(int dwParam1, ref int dwParam2)
        {
            LazyInit();
            try
            {
                strPath = Directory.GetCurrentDirectory();
                Trace.WriteLine("SetParams. Config path: " + strPath, _cat);


                using (UserCount usrCount = new UserCount((uint)iProductID, strPath))
                {
                    uint dwNumParam1 = (uint)dwParam1;
                    uint dwNumParam2 = (uint)dwParam2;

                    usrCount.SetParams(dwNumParam1, ref dwNumParam2);
                    dwParam2 = (int)dwNumParam2;
                }
            }
            catch (Exception)
            {
                throw new LicException(LicError.Unknown);
            }
        }

        /// <summary>
        /// Like SetParams, this opens a short-lived UserCount, disposed by the using block, so the
        /// value is read fresh from the current directory.
        /// </summary>
        public int LastCountedTime
        {
            get
            {
                LazyInit();
                try
                {
                    strPath = Directory.GetCurrentDirectory();
                    Trace.WriteLine("LastCountedTime. Config path: " + strPath, _cat);

                    using (UserCount usrCount = new UserCount((uint)iProductID, strPath))
                    {
                        return usrCount.LastCountedTime;
                    }
                }
                catch (Exception)
                {
                    throw new LicException(LicError.Unknown);
                }
            }
        }

        public int LastCountedUsers
        {
            get
            {
                LazyInit();
                try
                {
                    strPath = Directory.GetCurrentDirectory();
                    Trace.WriteLine("LastCountedUsers. Config path: " + strPath, _cat);

                    // Disposed by hand after the read. If the read throws, the catch below skips
                    // Dispose and reports LicException.
                    UserCount usrCount = new UserCount((uint)iProductID, strPath);

                    int res = usrCount.LastCountedUsers;

                    usrCount.Dispose();

                    return res;
                }
                catch (Exception)
                {
                    throw new LicException(LicError.Unknown);
                }
            }
        }

        /// <summary>
        /// Decision order is key validity, then evaluation, then user limit. Example: valid key,
        /// not evaluation, above the user limit, grace period not expired → Evaluation; once the
        /// grace period expires → Expired. Exceptions from the property reads are not wrapped here,
        /// since each property already throws LicException.
        /// </summary>
        public LicensingMode SoftwareMode
        {
            get
            {
                LazyInit();

                if (!IsLicKeyValid)
                    return LicensingMode.Expired;

                if (IsEvaluation)
                {
                    if (!IsEvalExpired)
                        return LicensingMode.Evaluation;
                    else
                        return LicensingMode.Expired;
                }

                if (IsAboveUserLimit)
                {
                    if (!IsGracePeriodExpired)
                        return LicensingMode.Evaluation;
                    else
                        return LicensingMode.Expired;
                }

                return LicensingMode.Full;
            }
        }

        public int GracePeriodDays
        {
            get
            {
                LazyInit();
                try
                {
                    return cl.GracePeriodDays;
                }
                catch
                {
                    // Unlike the other members, this throws LicException without an error code.
                    throw new LicException();
                }
            }
        }

        /// <summary>
        /// Returns the CheckLicense result and its daysLeft unchanged. If CheckLicense throws, the
        /// caller gets LicException instead.
        /// </summary>
        public bool EvalExpiredNotification(out int daysLeft)
        {
            LazyInit();
            try
            {
                return cl.EvalExpiredNotification(out daysLeft);
            }
            catch
            {
                throw new LicException(LicError.Unknown);
            }
        }

        public bool EvalGPExpiredNotification(out int daysLeft)
        {
            LazyInit();
            try
            {
                return cl.EvalGPExpiredNotification(out daysLeft);
            }
            catch
            {
                throw new LicException(LicError.Unknown);
            }
        }

        public bool AboveUserLimitGPNotification(out int daysLeft)
        {
            LazyInit();
            try
            {
                return cl.AboveUserLimitGPNotification(out daysLeft);
            }
            catch
            {
                throw new LicException(LicError.Unknown);
            }
        }
        #endregion

    }
}
