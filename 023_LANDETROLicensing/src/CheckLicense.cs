/*
 * Wraps a native license-check handle and a managed Decoder in one disposable object. The
 * parametrized constructor first calls Init, which opens the native handle for a product ID,
 * serial key and base directory, and then builds a Decoder from the same key and product ID.
 * Validity, evaluation, user count, unlimited and NFR are read from the decoder. Expiry,
 * user-limit, grace-period and notification checks go through the handle. Each handle-backed
 * member follows one pattern: reject a zero handle, call the native entry, turn a nonzero status
 * into ApplicationException, and map the Int32 flag to bool.
 */
using System;
using System.Diagnostics;
using LANDETRO.Licensing.CheckLic;


namespace LANDETRO.Licensing
{
    public class CheckLicense:IDisposable
    {
        /// <summary>
        /// Category passed to every Trace.WriteLine so that licensing messages share one trace
        /// category.
        /// </summary>
        private const string strCat = "Checklic";
        /// <summary>
        /// Stays null unless the parametrized constructor runs, so the decoder-backed properties
        /// depend on that constructor.
        /// </summary>
        private Decoder decoder =null;
        /// <summary>
        /// Native handle from LICCHECKInit2. IntPtr.Zero means no Init call has set it or Dispose
        /// has cleared it, and each handle-backed member checks it first.
        /// </summary>
        private IntPtr pHandle = IntPtr.Zero;
        private string key;

        // Default constructor for evaluation
        public CheckLicense()
        {
            // Opens no native handle and creates no decoder, so handle-backed members throw
            // ArgumentNullException until Init is called.
            key = "evaluation";
        }

        // Parametrized constructor
        public CheckLicense(uint nProdID, string szSerKey, string szBaseDir)
        {
            // Init runs before the try block, so a native initialization failure propagates as
            // ApplicationException without the decoder trace message, and no decoder is built.
            Init(nProdID, szSerKey, szBaseDir);
            try
            {
                key = szSerKey;
                Trace.WriteLine("Initialize decoder", strCat);
                // The (int)nProdID cast wraps values above int.MaxValue in an unchecked context;
                // for example, 4294967295 becomes -1.
                decoder = new Decoder(szSerKey, (int)nProdID);
            }
            catch (Exception e)
            {
                Trace.WriteLine("Error: Decoder Initialize failed:" + e.Message, strCat);
                // Logs the decoder failure, then rethrows the same exception object to the caller.
                throw e;
            }
        }

        /// <summary>
        /// Can be called again on a live instance, because an existing handle is released first and
        /// the new one replaces it. Only the status from LICCHECKInit2 decides success: any nonzero
        /// code is logged and thrown as ApplicationException carrying that number.
        /// </summary>
        public void Init(uint nProdID, string szSerKey, string szBaseDir)
        {
            Trace.WriteLine("Init. product:" + nProdID, strCat);
            if (pHandle != IntPtr.Zero)
                PIWrappers.LICCHECKUnInit(pHandle);

            // pHandle is passed as out, so the native call overwrites the field directly.
            int retVal = PIWrappers.LICCHECKInit2(out pHandle, nProdID, szSerKey, szBaseDir);
            if (retVal != 0)
            {
                Trace.WriteLine("Error: Initialize failed:" + retVal, strCat);
                throw new ApplicationException("Licensing failed: " + retVal);
            }
        }

        public bool IsLicKeyValid
        {
            get
            {
                Trace.WriteLine("IsLicKeyValid", strCat);
                try {
                    // Answered by the decoder rather than the native handle, so it still works
                    // after Dispose as long as the parametrized constructor ran.
                    return decoder.IsValid;
                }
                catch (Exception e)
                {
                    Trace.WriteLine("Error:" + e.Message, strCat);
                    throw e;
                }             
            }
        }

        public bool IsEvaluation
        {
             get {
                Trace.WriteLine("IsEvaluation", strCat);
                try
                {
                    return decoder.IsEvaluation;
                }
                catch (Exception e)
                {
                    Trace.WriteLine("Error:" + e.Message, strCat);
                    throw e;
                }
             }
        }

        public int EvaluationPeriod
        {
            get
            {
                Trace.WriteLine("Evaluation period", strCat);
                try
                {
                    return decoder.EvalPeriod;
                }
                catch (Exception e)
                {
                    Trace.WriteLine("Error:" + e.Message, strCat);
                    throw e;
                }
            }
        }

        public bool IsEvalExpired
        {
            get
            {
                Trace.WriteLine("IsEvalExpired", strCat);
                // A zero handle means no Init call has set one or Dispose has cleared it. It is
                // reported as ArgumentNullException instead of being passed to the native call.
                if(pHandle == IntPtr.Zero)
                    throw new System.ArgumentNullException();

                int bExpired;
                int retVal = PIWrappers.LICCHECKIsEvalExpired(pHandle, out bExpired);
                if (retVal != 0)
                {
                    Trace.WriteLine("Error:" + retVal, strCat);
                    throw new ApplicationException("Licensing failed: " + retVal);
                }
                // The native flag is C-style: any nonzero value, not just 1, reads as true.
                return bExpired!=0;            
            }
        }

        public bool IsFreeVersionExpired
        {
            get
            {
                Trace.WriteLine("IsFreeExpired", strCat);
                if (pHandle == IntPtr.Zero)
                    throw new System.ArgumentNullException();

                int bExpired;
                int retVal = PIWrappers.LICCHECKIsFreeVersionExpired(pHandle, out bExpired);
                if (retVal != 0)
                {
                    Trace.WriteLine("Error:" + retVal, strCat);
                    throw new ApplicationException("Licensing failed: " + retVal);
                }
                return bExpired != 0;
            }
        }

        public bool IsGracePeriodExpired
        {
            get
            {
                Trace.WriteLine("IsGraceExpired", strCat);
                if (pHandle == IntPtr.Zero)
                    throw new System.ArgumentNullException();

                int bExpired;
                int retVal = PIWrappers.LICCHECKIsGracePeriodExpired(pHandle, out bExpired);
                if (retVal != 0)
                {
                    Trace.WriteLine("Error:" + retVal, strCat);
                    throw new ApplicationException("Licensing failed: " + retVal);
                }
                return bExpired != 0;
            }
        }

        public bool IsAboveUserLimit
        {
            get
            {
                Trace.WriteLine("IsAboveLimit", strCat);
                if (pHandle == IntPtr.Zero)
                    throw new System.ArgumentNullException();

                int bLimitReached;
                int retVal = PIWrappers.LICCHECKIsAboveUserLimit(pHandle, out bLimitReached);
                if (retVal != 0)
                {
                    Trace.WriteLine("Error:" + retVal, strCat);
                    throw new ApplicationException("Licensing failed: " + retVal);
                }
                return bLimitReached != 0;
            }
        }

        public int LicensedUsers
        {
            get
            {
                Trace.WriteLine("Licensed users", strCat);
                try
                {
                    // The licensed user count comes from the key decoder, whereas IsAboveUserLimit
                    // asks the native handle; this class never compares the two.
                    return decoder.Users;
                }
                catch (Exception e)
                {
                    Trace.WriteLine("Error:" + e.Message, strCat);
                    throw e;
                }
            }
        }

        public bool IsUnlimited
        {
            get
            {
                Trace.WriteLine("IsUnlimited", strCat);
                try
                {
                    return decoder.IsUnlimited;
                }
                catch (Exception e)
                {
                    Trace.WriteLine("Error:" + e.Message, strCat);
                    throw e;
                }
            }
        }

        /// <summary>
        /// Calling this more than once does no harm, because the handle is zeroed after release and
        /// a second call skips LICCHECKUnInit. The decoder is left in place.
        /// </summary>
        public void Dispose()
        {
            if (pHandle != IntPtr.Zero)
            {
                PIWrappers.LICCHECKUnInit(pHandle);
                pHandle = IntPtr.Zero;
            }
        }




        /// <summary>
        /// dwParam2 is passed by reference to the native call, so any value the library writes back
        /// lands in the caller's variable.
        /// </summary>
        public void SetParams(uint dwParam1, ref uint dwParam2)
        {
            Trace.WriteLine("SetParams", strCat);
            if (pHandle == IntPtr.Zero)
                throw new System.ArgumentNullException();

            int retVal = PIWrappers.LICCHECKSetParams(pHandle, dwParam1, ref dwParam2);
            if (retVal != 0)
            {
                Trace.WriteLine("Error:" + retVal, strCat);
                throw new ApplicationException("Licensing failed: " + retVal);
            }
        }

        /// <summary>
        /// pDummy is passed by reference and pDummy2 as a raw pointer straight to LICCHECKPublish;
        /// this method inspects neither.
        /// </summary>
        public void Publish(uint dwProductType, uint dwProductID, ref uint pDummy, IntPtr pDummy2)
        {
            Trace.WriteLine("Publish", strCat);
            if (pHandle == IntPtr.Zero)
                throw new System.ArgumentNullException();

            int retVal = PIWrappers.LICCHECKPublish(pHandle, dwProductType, dwProductID, ref pDummy, pDummy2);
            if (retVal != 0)
            {
                Trace.WriteLine("Error:" + retVal, strCat);
                throw new ApplicationException("Licensing failed: " + retVal);
            }
        }

        /// <summary>
        /// Each read makes a fresh native call, and this class caches nothing.
        /// </summary>
        public bool SendEvalNotification
        {
            get
            {
                Trace.WriteLine("SendEvalNotification", strCat);
                if (pHandle == IntPtr.Zero)
                    throw new System.ArgumentNullException();

                int bSend;
                int retVal = PIWrappers.LICCHECKSendEvalNotification(pHandle, out bSend);
                if (retVal != 0)
                {
                    Trace.WriteLine("Error:" + retVal, strCat);
                    throw new ApplicationException("Licensing failed: " + retVal);
                }
                return bSend != 0;
            }
        }

        public bool SendEvalExpiredNotification
        {
            get
            {
                Trace.WriteLine("SendEvalExpiredNotification", strCat);
                if (pHandle == IntPtr.Zero)
                    throw new System.ArgumentNullException();

                int bSend;
                int retVal =  PIWrappers.LICCHECKSendEvalExpiredNotification(pHandle, out bSend);
                if (retVal != 0)
                {
                    Trace.WriteLine("Error:" + retVal, strCat);
                    throw new ApplicationException("Licensing failed: " + retVal);
                }
                return bSend != 0 ;
            }
        }

        /// <summary>
        /// Returns the native grace-period day count unchanged, with no range check.
        /// </summary>
        public int GracePeriodDays
        {
            get {
                Trace.WriteLine("GracePeriodDays", strCat);
                if (pHandle == IntPtr.Zero)
                    throw new System.ArgumentNullException();

                int lGpd;
                int retVal = PIWrappers.LICCHECKGetGracePeriodDays(pHandle, out lGpd);
                if (retVal != 0)
                {
                    Trace.WriteLine("Error:" + retVal, strCat);
                    throw new ApplicationException("Licensing failed: " + retVal);
                }
                return lGpd;
            }
        }

        /// <summary>
        /// Returns the native flag and reports the native day count through daysLeft. daysLeft is
        /// assigned only on success, because a nonzero status throws first.
        /// </summary>
        public bool EvalExpiredNotification(out int daysLeft)
        {
            Trace.WriteLine("EvalExpiredNotification", strCat);
            if (pHandle == IntPtr.Zero)
                throw new System.ArgumentNullException();

            int bEval;
            uint dwDaysLeft;
            int retVal = PIWrappers.LICCHECKEvalExpiredNotification(pHandle, out bEval, out dwDaysLeft);
            if (retVal != 0)
            {
                Trace.WriteLine("Error:" + retVal, strCat);
                throw new ApplicationException("Licensing failed: " + retVal);
            }
            // Counts up to int.MaxValue pass through this cast unchanged, while larger ones wrap
            // negative in an unchecked context; for example, 2147483648 becomes -2147483648.
            daysLeft = (int)dwDaysLeft;
            return bEval != 0;
        }

        /// <summary>
        /// Same shape as EvalExpiredNotification, but it calls the grace-period entry.
        /// </summary>
        public bool EvalGPExpiredNotification(out int daysLeft)
        {
            Trace.WriteLine("EvalGPExpiredNotification", strCat);
            if (pHandle == IntPtr.Zero)
                throw new System.ArgumentNullException();

            int bEval;
            uint dwDaysLeft;
            int retVal = PIWrappers.LICCHECKEvalGPExpiredNotification(pHandle, out bEval, out dwDaysLeft);
            if (retVal != 0)
            {
                Trace.WriteLine("Error:" + retVal, strCat);
                throw new ApplicationException("Licensing failed: " + retVal);
            }
            daysLeft = (int)dwDaysLeft;
            return bEval != 0;
        }
        /// <summary>
        /// Same shape again, for the above-user-limit grace-period entry, and daysLeft goes through
        /// the same uint-to-int cast.
        /// </summary>
        public bool AboveUserLimitGPNotification(out int daysLeft)
        {
            Trace.WriteLine("AboveUserLimitGPNotification", strCat);
            if (pHandle == IntPtr.Zero)
                throw new System.ArgumentNullException();

            int bAboveUL;
            uint dwDaysLeft;
            int retVal = PIWrappers.LICCHECKAboveUserLimitGPNotification(pHandle, out bAboveUL, out dwDaysLeft);
            if (retVal != 0)
            {
                Trace.WriteLine("Error:" + retVal, strCat);
                throw new ApplicationException("Licensing failed: " + retVal);
            }
            daysLeft = (int)dwDaysLeft;
            return bAboveUL != 0;
        }

        public bool IsNFR
        {
            get
            {
                Trace.WriteLine("IsNFR", strCat);
                try
                {
                    // Like the other decoder-backed properties, this needs a decoder from the
                    // parametrized constructor.
                    return decoder.IsNFR;
                }
                catch (Exception e)
                {
                    Trace.WriteLine("Error:" + e.Message, strCat);
                    throw e;
                }
            }
        }
    }
}
