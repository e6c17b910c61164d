namespace nsoftware.core
{
    using System;
    using System.IO;
    using System.Runtime.InteropServices;
    using System.Security.Cryptography;
    using nsoftware.core.j2cs;

    internal partial class SecurityInterop
    {
        internal delegate bool NativeCallback(IntPtr ptr1, UInt32 ptr2, IntPtr ptr3, IntPtr ptr4, IntPtr ptr5);

        private const int CertEncodingTypes = 0x10001;
        private const int CertStoreProvSystem = 10;
        private const int CertSystemStoreCurrentUser = 0x10000;
        private const int CertSystemStoreLocalMachine = 0x20000;
        private const int CertStoreOpenExisting = 0x4000;
        private const int CertStoreReadOnly = 0x8000;

        private IntPtr currentStore;

        // True when not running on Windows NT.
        private static bool isNotWindowsNT = Environment.OSVersion.Platform != PlatformID.Win32NT;

        private static long startTicks = DateTime.Now.Ticks;
        private static Object syncRoot = new Object();

        public SecurityInterop()
        {
        }

        #region Method Imports
        [DllImport("schannel.dll", EntryPoint = "DeleteSecurityContext")]
        internal static extern int SchannelDeleteSecurityContext(ips62c31at A_0);

        [DllImport("security.dll", EntryPoint = "DeleteSecurityContext")]
        internal static extern int SecurityDeleteSecurityContext(ips62c31at A_0);

        [DllImport("schannel.dll", EntryPoint = "FreeContextBuffer")]
        internal unsafe static extern int SchannelFreeContextBuffer(void* A_0);

        [DllImport("security.dll", EntryPoint = "FreeContextBuffer")]
        internal unsafe static extern int SecurityFreeContextBuffer(void* A_0);

        [DllImport("schannel.dll", EntryPoint = "QueryContextAttributes")]
        internal unsafe static extern int SchannelQueryContextAttributes(ips62c31at A_0, uint A_1, void* A_2);

        [DllImport("security.dll", EntryPoint = "QueryContextAttributes")]
        internal unsafe static extern int SecurityQueryContextAttributes(ips62c31at A_0, uint A_1, void* A_2);

        [DllImport("schannel.dll", EntryPoint = "UnsealMessage")]
        internal unsafe static extern int SchannelUnsealMessage(ips62c31at A_0, void* A_1, uint A_2, int* A_3);

        [DllImport("schannel.dll", EntryPoint = "SealMessage")]
        internal unsafe static extern int SchannelSealMessage(ips62c31at A_0, uint A_1, void* A_2, uint A_3);

        [DllImport("security.dll", EntryPoint = "DecryptMessage")]
        internal unsafe static extern int SecurityDecryptMessage(ips62c31at A_0, void* A_1, uint A_2, int* A_3);

        [DllImport("security.dll", EntryPoint = "EncryptMessage")]
        internal unsafe static extern int SecurityEncryptMessage(ips62c31at A_0, uint A_1, void* A_2, uint A_3);

        [DllImport("schannel.dll", EntryPoint = "ApplyControlToken")]
        internal static extern int SchannelApplyControlToken(ips62c31at A_0, ref ips62c31a6 A_1);

        [DllImport("security.dll", EntryPoint = "ApplyControlToken")]
        internal static extern int SecurityApplyControlToken(ips62c31at A_0, ref ips62c31a6 A_1);

        [DllImport("crypt32.dll")]
        internal static extern IntPtr CertDuplicateCertificateContext(IntPtr A_0);

        [DllImport("crypt32.dll")]
        internal static extern int CertFreeCertificateContext(IntPtr A_0);

        [DllImport("crypt32.dll")]
        internal static extern bool CertCloseStore(IntPtr A_0, int A_1);

        [DllImport("crypt32.dll", CharSet = CharSet.Unicode)]
        internal unsafe static extern int CertNameToStr(int A_0, ref ips62c31bk A_1,
                uint A_2, char* A_3, int A_4);

        [DllImport("crypt32.dll")]
        internal static extern IntPtr CertFindCertificateInStore(IntPtr A_0, int A_1, int A_2, int A_3, IntPtr A_4, IntPtr A_5);

        [DllImport("crypt32.dll", CharSet = CharSet.Unicode)]
        internal static extern bool CertStrToName(int A_0, string A_1, int A_2, IntPtr A_3, IntPtr A_4, ref int A_5, IntPtr A_6);

        [DllImport("crypt32.dll", CharSet = CharSet.Unicode)]
        internal unsafe static extern IntPtr CertOpenStore(int A_0, int A_1, IntPtr A_2, int A_3, void* A_4);

        [DllImport("crypt32.dll", CharSet = CharSet.Auto)]
        internal unsafe static extern IntPtr PFXImportCertStore(void* A_0, string A_1, UInt32 A_2);

        [DllImport("crypt32.dll", CharSet = CharSet.Auto)]
        internal unsafe static extern bool PFXExportCertStore(IntPtr A_0, void* A_1, string A_2, UInt32 A_3);

        [DllImport("crypt32.dll")]
        internal unsafe static extern bool CertVerifyCertificateChainPolicy(void* A_0,
            void* A_1, void* A_2, void* A_3);

        [DllImport("crypt32.dll")]
        internal static extern bool CertDeleteCertificateFromStore(IntPtr A_0);

        [DllImport("crypt32.dll")]
        internal unsafe static extern int CertGetCertificateChain(
            IntPtr A_0,
            ips62c31bm* A_1,
            IntPtr A_2,
            void* A_3,
            void* A_4,
            int A_5,
            IntPtr A_6,
            ref ips62c31bf* A_7);

        [DllImport("crypt32.dll")]
        internal static extern void CertFreeCertificateChain(IntPtr A_0);

        [DllImport("crypt32.dll")]
        internal unsafe static extern IntPtr CertCreateCertificateContext(int A_0,
                void* A_1, int A_2);

        [DllImport("crypt32.dll", EntryPoint = "CertGetCertificateContextProperty")]
        internal unsafe static extern bool CertGetCertificateContextProperty(IntPtr A_0,
                                            int A_1,
                                            ips62c31bc* A_2,
                                            ref int A_3);

        // CryptoAPI
        [DllImport("advapi32.dll")]
        internal static extern bool CryptAcquireContextA(ref IntPtr A_0, string A_1,
             string A_2, UInt32 A_3, UInt32 A_4);

        [DllImport("advapi32.dll", CharSet = CharSet.Auto)]
        internal static extern bool CryptAcquireContextW(ref IntPtr A_0, string A_1,
            string A_2, UInt32 A_3, UInt32 A_4);

        [DllImport("advapi32.dll")]
        internal static extern bool CryptReleaseContext(IntPtr A_0, UInt32 A_1);

        [DllImport("advapi32.dll")]
        internal static extern bool CryptDestroyKey(IntPtr A_0);

        [DllImport("advapi32.dll")]
        internal static extern bool CryptImportKey(IntPtr A_0, byte[] A_1, Int32 A_2,
            IntPtr A_3, UInt32 A_4, ref IntPtr A_5);

        [DllImport("crypt32.dll")]
        internal static extern unsafe bool CertAddCertificateContextToStore(IntPtr A_0,
            ips62c31bm* A_1, int A_2, ips62c31bm** A_3);

        [DllImport("crypt32.dll")]
        internal static extern unsafe bool CertSetCertificateContextProperty(
            ips62c31bm* A_0, int A_1, int A_2, void* A_3);

        [DllImport("schannel.dll", EntryPoint = "FreeCredentialsHandle")]
        internal static extern int SchannelFreeCredentialsHandle(ips62c31at A_0);

        [DllImport("security.dll", EntryPoint = "FreeCredentialsHandle")]
        internal static extern int SecurityFreeCredentialsHandle(ips62c31at A_0);

        [DllImport("schannel.dll")]
        internal unsafe static extern int AcceptSecurityContext(ips62c31at A_0, ips62c31at A_1,
            ips62c31a6* A_2, UInt32 A_3, UInt32 A_4, ips62c31at A_5, ips62c31a6* A_6, ref UInt32 A_7, ref ulong A_8);

        [DllImport("security.dll", CharSet = CharSet.Auto)]
        internal unsafe static extern int AcquireCredentialsHandleW(string A_0, string A_1, int A_2, void* A_3,
            void* A_4, UInt32 A_5, UInt32 A_6, ips62c31at A_7, void* A_8);

        [DllImport("schannel.dll", CharSet = CharSet.Ansi)]
        internal unsafe static extern int AcquireCredentialsHandleA(string A_0, string A_1, int A_2, void* A_3,
            void* A_4, UInt32 A_5, UInt32 A_6, ips62c31at A_7, void* A_8);

        [DllImport("security.dll", CharSet = CharSet.Auto)]
        internal unsafe static extern int InitializeSecurityContextW(ips62c31at A_0, ips62c31at A_1, string A_2, UInt32 A_3,
            UInt32 A_4, UInt32 A_5, ips62c31a6* A_6, UInt32 A_7, ips62c31at A_8, ips62c31a6* A_9, ref UInt32 A_10, ref ulong A_11);

        [DllImport("schannel.dll", CharSet = CharSet.Ansi)]
        internal unsafe static extern int InitializeSecurityContextA(ips62c31at A_0, ips62c31at A_1, string A_2, UInt32 A_3,
            UInt32 A_4, UInt32 A_5, ips62c31a6* A_6, UInt32 A_7, ips62c31at A_8, ips62c31a6* A_9, ref UInt32 A_10, ref ulong A_11);


        // Wrappers selecting the schannel.dll or security.dll import as appropriate.

        // ** AcquireCredentialsHandle
        // Unicode version - SEC_WCHAR* pszPrincipal, SEC_WCHAR* pszPackage
        // Ascii version - SEC_CHAR* pszPrincipal, SEC_CHAR* pszPackage
        internal unsafe static int AcquireCredentialsHandle(
            string A_0,          // pszPrincipal - [in] name of principal
            string A_1,          // pszPackage - [in] Package name
            int A_2,             // fCredentialUse - [in] Flags indicating use
            void* A_3,        // pvLogonID - [in] Pointer to logon ID
            ips62c31bz* A_4, // pAuthData - [in] package specific data
            UInt32 A_5,          // pGetKeyFn - [in] get key function, not used.
            UInt32 A_6,          // pvGetKeyArgument - [in] value to pass to GetKey
            ips62c31at A_7,      // phCredential - [out] cred Handle
            void* A_8         // ptsExpiry - [out] lifetime (optional)
        )
        {
            int fRes = isNotWindowsNT ? AcquireCredentialsHandleA(A_0, A_1, A_2, A_3, A_4, A_5, A_6, A_7, A_8) : AcquireCredentialsHandleW(A_0, A_1, A_2, A_3, A_4, A_5, A_6, A_7, A_8);
            return fRes;
        }

        // ** FreeCredentialsHandle
        // SEC_FN SecFreeCredentialsHandle(PCredHandle phCredential);
        internal static int FreeCredentialsHandle(ips62c31at A_0   // phCredential - [in, out] Cred to free
        )
        {
            int fRes = isNotWindowsNT ? SchannelFreeCredentialsHandle(A_0) : SecurityFreeCredentialsHandle(A_0);
            return fRes;
        }

        // ** InitializeSecurityContext
        // Unicode version - SEC_WCHAR* pszTargetName
        // Ascii version - SEC_CHAR* pszTargetName
        internal unsafe static int InitializeSecurityContext(
            ips62c31at A_0,               // phCredential - [in] Cred to base context
            ips62c31at A_1,               // phContext - [in, out] Existing context (OPT)
            string A_2,          // pszTargetName - [in] Name of target
            UInt32 A_3,          // fContextReq - [in] Context Requirements
            UInt32 A_4,          // Reserved1 - [in] Reserved, MBZ
            UInt32 A_5,          // TargetDataRep - [in] Data rep of target
            ips62c31a6* A_6,  // pInput - [in] Input Buffers
            UInt32 A_7,          // Reserved2 - [in] Reserved, MBZ
            ips62c31at A_8,       // phNewContext - [out] New Context (OPT)
            ips62c31a6* A_9,  // pOutput - [in, out] Output Buffers
            ref UInt32 A_10,     // pfContextAttr - [out] Context attrs
            ref ulong A_11       // ptsExpiry - [out] Life span (OPT)
        )
        {
            int fRes = !isNotWindowsNT ? InitializeSecurityContextW(A_0, A_1, A_2, A_3, A_4, A_5, A_6, A_7, A_8, A_9, ref A_10, ref A_11)
                : InitializeSecurityContextA(A_0, A_1, A_2, A_3, A_4, A_5, A_6, A_7, A_8, A_9, ref A_10, ref A_11);
            return fRes;
        }

        // ** FreeContextBuffer
        // SEC_FN SecFreeContextBuffer (PVOID pvContextBuffer)
        internal unsafe static int FreeContextBuffer(void* A_0  // pvContextBuffer - [in] buffer to free
        )
        {
            int fRes = isNotWindowsNT ? SchannelFreeContextBuffer(A_0) : SecurityFreeContextBuffer(A_0);
            return fRes;
        }

        // ** DeleteSecurityContext
        // SEC_FN SecDeleteSecurityContext(PCtxtHandle phContext);
        internal static int DeleteSecurityContext(ips62c31at A_0       // phContext - [in] Context to delete
        )
        {
            int fRes = isNotWindowsNT ? SchannelDeleteSecurityContext(A_0) : SecurityDeleteSecurityContext(A_0);
            return fRes;
        }

        // ** QueryContextAttributes
        // SEC_FN SecQueryContextAttributes(PCtxtHandle phContext,ulAttribute,void *pBuffer);
        internal unsafe static int QueryContextAttributes(
            ips62c31at A_0,               // phContext - [in] Context to query
            UInt32 A_1,          // ulAttribute - [in] Attribute to query
            void* A_2             // pBuffer - [in, out] Buffer for attributes
        )
        {
            int fRes = isNotWindowsNT ? SchannelQueryContextAttributes(A_0, A_1, A_2) : SecurityQueryContextAttributes(A_0, A_1, A_2);
            return fRes;
        }

        // ** DecryptMessage
        // security.dll - DecryptMessage(PCtxtHandle phContext, PSecBufferDesc pMessage, ULONG MessageSeqNo, PULONG pfQOP);
        // schannel.dll - UnsealMessage(PCtxtHandle phContext, PSecBufferDesc pMessage, ULONG MessageSeqNo, PULONG pfQOP);
        internal unsafe static int DecryptMessage(ips62c31at A_0, void* A_1, uint A_2,
            int* A_3) {
            int fRes = !isNotWindowsNT ? SecurityDecryptMessage(A_0, A_1, A_2, A_3) : SchannelUnsealMessage(A_0, A_1, A_2, A_3);
            return fRes;
        }


        // ** EncryptMessage
        // security.dll - EncryptMessage(PCtxtHandle phContext, ULONG fQOP, PSecBufferDesc pMessage, ULONG MessageSeqNo);
        // schannel.dll - SealMessage(PCtxtHandle phContext, ULONG fQOP, PSecBufferDesc pMessage, ULONG MessageSeqNo);
        internal unsafe static int EncryptMessage(ips62c31at A_0, uint A_1,
                                           void* A_2, uint A_3) {
            int fRes = !isNotWindowsNT ? SecurityEncryptMessage(A_0, A_1, A_2, A_3) : SchannelSealMessage(A_0, A_1, A_2, A_3);
            return fRes;
        }

        // ** ApplyControlToken
        // SEC_FN SecApplyControlToken(PCtxtHandle phContext, PSecBufferDesc pInput);
        internal static int ApplyControlToken(ips62c31at A_0,       // phContext - [in] Context to modify
                              ref ips62c31a6 A_1 // pMessage - [in] Input token.
                             ) {
            int fRes = isNotWindowsNT ? SchannelApplyControlToken(A_0, ref A_1) : SecurityApplyControlToken(A_0, ref A_1);
            return fRes;
        }

        internal static bool CryptAcquireContext(ref IntPtr A_0, string A_1, string A_2, UInt32 A_3, UInt32 A_4) {
            bool fRes = isNotWindowsNT ? CryptAcquireContextA(ref A_0, A_1, A_2, A_3, A_4) : CryptAcquireContextW(ref A_0, A_1, A_2, A_3, A_4);
            return fRes;
        }
        #endregion

        #region Methods

        ~SecurityInterop()
        {
            SetStore(IntPtr.Zero, true);
        }

        internal unsafe void LoadCertificate(ref ips62c31bm* A_0, byte[] A_1)
        {
            if ((void*)A_0 != null)
            {
                CertFreeCertificateContext((IntPtr)A_0);
                A_0 = null;
            }

            if (A_1 == null)
                return;

            byte[] encoded = ips62c31a.b(A_1, ips62c31b.a("CERTIFICATE"));
            fixed (byte* encodedPtr = &encoded[0])
                A_0 = (ips62c31bm*)(IntPtr)CertCreateCertificateContext(
                    CertEncodingTypes, encodedPtr, encoded.Length);

            if ((void*)A_0 == null)
            {
                String pkmsg = String.Format("The certificate could not be decoded: {0}", nsoftware.Sys.Internal.Private.CSystem.FormatLastError());

                throw new ips62c31br(10280, ips62c31b.a(pkmsg));
            }
        }

        internal static ips62c31a9 ReadRsaPrivateKey(byte[] A_0, String A_1)
        {
            int pos = ips62c31m.b(A_0, ips62c31a.b(ips62c31b.a("-----")));
            // Input with no "-----" marker is taken as a file path; a non-empty array that
            // contains the marker is treated as inline PEM text.
            if ((A_0.Length > 0) && (pos == -1))
            {
                if (!File.Exists(ips62c31b.a(ips62c31a.b(A_0))))
                    throw new Exception("Cannot read RSA private key.");

                FileInfo file = new FileInfo(ips62c31b.a(ips62c31a.b(A_0)));
                // Sized from the file length at open time; the loop fills until Read returns 0 or
                // the array is full, so a file that grows afterwards is read only up to this size.
                byte[] bytes = new byte[(uint)file.Length];

                Stream stream = file.OpenRead();
                int read = 0, total = 0;
                while ((read = stream.Read(bytes, total, bytes.Length - total)) > 0)
                    total += read;
                // Replaces the input with the file contents; the PEM parse below then runs on
                // those bytes, so a path and an inline key take the same route from here on.
                A_0 = bytes;
            }

            try
            {
                ips62c31k asn = new ips62c31k(DecodePem(A_0, ips62c31b.a(A_1), "RSA PRIVATE KEY"));
                // Field order follows the PKCS#1 RSAPrivateKey sequence: version at 0, then
                // modulus, public exponent, private exponent, two primes, two CRT exponents and
                // the coefficient at 1 to 8.
                asn.e();
                asn.b(0);
                return new ips62c31a9
                {
                    b = asn.b(1),
                    a = (UInt32)asn.a(2),
                    h = asn.b(3),
                    c = asn.b(4),
                    d = asn.b(5),
                    e = asn.b(6),
                    f = asn.b(7),
                    g = asn.b(8)
                };
            }
            catch (ips62c31g ex)
            {
                String pkmsg = String.Format("Error parsing PEM ASN.1 structure: {0}",
                    ex.bf());
                throw new ips62c31br(10280, ips62c31b.a(pkmsg));
            }
        }

        private static byte[] ReverseBytes(byte[] A_0)
        {
            Array.Reverse(A_0, 0, A_0.Length);
            return A_0;
        }

        internal static byte[] DecodePem(byte[] A_0, ips62c31b A_1, string A_2)
        {
            // Null or empty input returns the empty value without searching for headers, so an
            // empty key gives an empty body rather than an error.
            return (A_0 == null || A_0.Length == 0 ? ips62c31ac.b : DecryptPemBody(ExtractPemBody(A_0, A_2, false), A_1));
        }

        internal static byte[] ExtractPemBody(byte[] A_0, string A_1, bool A_2)
        {
            byte[] head = ips62c31a.a(ips62c31b.a("-----BEGIN " + A_1.ToUpper() + "-----"));
            byte[] tail = ips62c31a.a(ips62c31b.a("-----END " + A_1.ToUpper() + "-----"));

            ips62c31m decoder = new ips62c31m().a(A_0);
            // The header is located with d and the trailer with b; the trailer must come at or
            // after the body start, otherwise it is treated as absent.
            int s = decoder.d(head);
            int e = -1;

            // With A_2 false, a missing header means the whole input is the body; with A_2 true it
            // gives an empty result instead.
            if (s == -1)
                if (A_2)
                    return ips62c31ac.b;
                else
                    s = 0;
            else
                s += head.Length;

            e = decoder.b(tail);
            // A trailer before the body start also counts as missing; in lenient mode the body
            // runs to the end of the input.
            if (e < s)
            {
                if (A_2)
                    return ips62c31ac.b;
                e = A_0.Length;
            }

            return decoder.b(s, e);
        }

        internal static byte[] DecryptPemBody(byte[] A_0, ips62c31b A_1)
        {
            int err = 10280;

            int s = 0;
            byte[] hProcType = ips62c31a.a(ips62c31b.a("Proc-Type:"));
            byte[] cProcType = ips62c31a.a(ips62c31b.a("4,ENCRYPTED"));
            byte[] DEKInfo = ips62c31a.a(ips62c31b.a("DEK-Info:"));
            byte[] CRLF2 = ips62c31a.a(ips62c31b.a("\r\n\r\n"));
            byte[] LF2 = ips62c31a.a(ips62c31b.a("\n\n"));

            int pt = ips62c31m.b(A_0, hProcType);
            // When no Proc-Type header is found, pt is negative and s stays 0, so the whole input
            // is treated as unencrypted body.
            if (pt >= s)
            {
                pt += hProcType.Length;
                int q = -1;
                // Headers end at the first blank line; the CRLF form is tried before the bare LF
                // form, and s becomes the first byte of the base64 data.
                if ((q = ips62c31m.a(A_0, CRLF2, pt)) >= pt)
                {
                    s = q + CRLF2.Length;
                }
                else if ((q = ips62c31m.a(A_0, LF2, pt)) >= pt)
                {
                    s = q + LF2.Length;
                }
                else
                {
                    throw new ips62c31br(err, ips62c31b.a("Invalid PEM structure."));
                }
            }

            ICryptoTransform xform = null;
            if (pt >= 0)
            {
                // Leading whitespace after "Proc-Type:" is skipped; the value must contain
                // "4,ENCRYPTED", and the DEK-Info header is searched only after it.
                while (Char.IsWhiteSpace((char)A_0[pt]))
                    pt++;

                if ((pt = ips62c31m.a(A_0, cProcType, pt)) < 0)
                    throw new ips62c31br(err, ips62c31b.a("Invalid Proc-Type header in PEM structure."));

                if ((pt = ips62c31m.a(A_0, DEKInfo, pt + cProcType.Length)) < 0)
                    throw new ips62c31br(err, ips62c31b.a("Missing DEK-Info header in PEM structure."));

                pt += DEKInfo.Length;

                while (Char.IsWhiteSpace((char)A_0[pt]))
                    pt++;

                string algo = "";
                // The algorithm name is taken from upper-case letters, digits and hyphens, so
                // "DES-EDE3-CBC,0123..." stops at the comma, which must follow directly.
                while (true)
                {
                    char ch = (char)A_0[pt];
                    if (Char.IsUpper((char)A_0[pt]) || Char.IsDigit((char)A_0[pt])
                        || A_0[pt] == '-')
                    {
                        algo += ch;
                        pt++;
                    }
                    else break;
                }

                if (A_0[pt] != ',')
                    throw new ips62c31br(err, ips62c31b.a("Invalid DEK-Info header in PEM structure."));

                pt++;

                int iv_s = pt;
                // The IV runs from after the comma to the end of the line; it is decoded as hex
                // text into bytes (CBC 3DES uses an 8-byte IV).
                while (A_0[pt] != '\r' && A_0[pt] != '\n')
                    pt++;

                byte[] IV = ips62c31a.b(8, A_0, iv_s, pt - iv_s);

                switch (algo)
                {
                    case "DES-EDE3-CBC":
                    {
                        // 3DES takes a 24-byte key. It is derived from the password using the
                        // first 8 bytes of the IV as salt, with no extra hash rounds.
                        byte[] key = new byte[24];

                        SymmetricAlgorithm crypt = new TripleDESCryptoServiceProvider();
                        crypt.Mode = CipherMode.CBC;

                        DeriveKey(ips62c31b.a(A_1), IV, 0, key, null);

                        // No padding mode is set here, so the decrypted output keeps its trailing
                        // PKCS#5 padding bytes; the ASN.1 parse that follows reads only as far as
                        // the encoded structure's own length.
                        crypt.Padding = PaddingMode.None;
                        xform = crypt.CreateDecryptor(key, IV);
                        break;
                    }
                    default:
                        throw new ips62c31br(err, ips62c31b.a("Uknown algorithm identifer in PEM structure."));
                }
            }

            // Drops the header block so that only the encoded body is left; when no headers were
            // found, s is 0 and the data is copied unchanged.
            byte[] buffer = new byte[A_0.Length - s];
            Array.Copy(A_0, s, buffer, 0, A_0.Length - s);
            A_0 = buffer;

            // If the body is not already in binary form, it is decoded from text first; decryption
            // runs on the decoded bytes.
            if (!ips62c31a.c(A_0))
                A_0 = ips62c31a.f(A_0);

            if (xform != null)
                xform.TransformBlock(A_0, 0, A_0.Length, A_0, 0);

            return A_0;
        }

        /// <summary>
        /// OpenSSL EVP_BytesToKey-style derivation with MD5: D_i = MD5(D_(i-1) || password ||
        /// salt), then rehashed A_2 more times. The bytes fill A_3 first and then A_4. Example: a
        /// 24-byte key takes 2 rounds, 16 + 8 bytes.
        /// </summary>
        internal static void DeriveKey(String A_0, byte[] A_1, int A_2, byte[] A_3, byte[] A_4)
        {
            int n = A_3 == null ? 0 : A_3.Length;
            int n2 = A_4 == null ? 0 : A_4.Length;
            int count = 0;

            var md5 = new System.Security.Cryptography.MD5CryptoServiceProvider();
            byte[] hash = null;
            byte[] pwd = A_0 != null ? ips62c31a.b(ips62c31b.a(A_0)) : new byte[0];
            int i = 0;
            while (n > 0 || n2 > 0)
            {
                md5.Initialize();
                // The first round has no previous digest; every later round chains in the digest
                // from the round before.
                if (i > 0)
                    md5.TransformBlock(hash, 0, hash.Length, hash, 0);
                md5.TransformBlock(pwd, 0, pwd.Length, pwd, 0);
                if (A_1 != null)
                    md5.TransformBlock(A_1, 0, A_1.Length, A_1, 0);
                md5.TransformFinalBlock(new byte[] { }, 0, 0);
                hash = md5.Hash;
                count = 0;
                while (count < A_2)
                {
                    md5.Initialize();
                    md5.TransformFinalBlock(hash, 0, hash.Length);
                    hash = md5.Hash;
                    count += 1;
                }

                int o;
                // A_3.Length - n is the next unfilled index, so each output array fills left to
                // right across rounds. Leftover digest bytes go to A_4.
                for (o = 0; n > 0 && o < hash.Length; ++o, --n)
                    A_3[A_3.Length - n] = hash[o];
                for (; n2 > 0 && o < hash.Length; ++o, --n2)
                    A_4[A_4.Length - n2] = hash[o];
                i += 1;
            }
        }

        internal IntPtr OpenStoreFromFile(String A_0, String A_1, bool A_2)
        {
            FileStream file = null;
            byte[] data;
            try
            {
                file = new FileStream(A_0, FileMode.Open, FileAccess.Read, FileShare.Read);
                data = new byte[(uint)file.Length];
                // A single Read call with no loop; the buffer is sized from the file length before
                // the read.
                file.Read(data, 0, data.Length);
            }
            catch (IOException ex)
            {
                // Only IOException is mapped to error 305; other failures, such as access denied,
                // propagate unchanged.
                throw new ips62c31ao(305, ips62c31b.a(ex.Message));
            }
            finally
            {
                if (file != null)
                    try
                    {
                        file.Close();
                    }
                    catch
                    {
                    }
            }
            return this.OpenStoreFromBlob(data, A_1, A_2);
        }

        private unsafe IntPtr OpenStoreFromBlob(byte[] A_0, String A_1, bool A_2)
        {
            // Data that is not in binary form is decoded first; the blob must be non-empty because
            // the element at index 0 is pinned.
            if (!ips62c31a.c(A_0))
                A_0 = ips62c31a.b(1, A_0);

            IntPtr R;

            // The pointer in dataStruct is valid only inside this fixed block, so the store must
            // be opened within it.
            fixed (byte* dataPtr = &A_0[0])
            {
                ips62c31bk dataStruct;
                dataStruct.a = A_0.Length;
                dataStruct.b = (IntPtr)dataPtr;
                R = this.a(dataStruct, A_1, A_2);
            }

            return R;
        }

        private unsafe IntPtr OpenUserStore(String A_0, bool A_1)
        {
            char[] storeName = ips62c31a.a(A_0);
            // Pinning element 0 fails on an empty name. The conversion is assumed to yield a
            // null-terminated string, as the system store provider expects one.
            fixed (char* storeNamePtr = &storeName[0])
                return CertOpenStore(CertStoreProvSystem, 0, IntPtr.Zero,
                      (CertSystemStoreCurrentUser | CertStoreOpenExisting) |
                      ((A_1 == true) ? CertStoreReadOnly : 0), storeNamePtr);
        }

        private unsafe IntPtr OpenMachineStore(String A_0, bool A_1)
        {
            char[] storeName = ips62c31a.a(A_0);
            fixed (char* storeNamePtr = &storeName[0])
                return CertOpenStore(CertStoreProvSystem, 0, IntPtr.Zero,
                      (CertSystemStoreLocalMachine | CertStoreOpenExisting) |
                      ((A_1 == true) ? CertStoreReadOnly : 0), storeNamePtr);
        }

        /// <summary>
        /// A_1 selects the store type: 0 is the current user system store, 1 the local machine
        /// store, 2 a file path, 3 an in-memory blob, and any other value is passed to c. Null
        /// input gives IntPtr.Zero.
        /// </summary>
        internal IntPtr OpenStore(byte[] A_0, int A_1, String A_2, bool A_3)
        {
            if (A_0 == null)
                return IntPtr.Zero;

            switch (A_1)
            {
                case 0:
                    return this.OpenUserStore(ips62c31b.a(ips62c31a.b(A_0)), A_3);
                case 1:
                    return this.OpenMachineStore(ips62c31b.a(ips62c31a.b(A_0)), A_3);
                case 2:
                    return this.OpenStoreFromFile(ips62c31b.a(ips62c31a.b(A_0)), A_2, A_3);
                case 3:
                    return this.OpenStoreFromBlob(A_0, A_2, A_3);
                default:
                    return this.c(A_0, A_2, A_3);
            }
        }

        internal void CloseStore(IntPtr A_0)
        {
            // The store held as current is never closed here; it is released only through
            // SetStore, which avoids closing the same handle twice.
            if (A_0 != this.currentStore)
                CertCloseStore(A_0, 0);
        }

        internal void SetStore(IntPtr A_0, bool A_1)
        {
            // The previous store is released only when A_1 is true; the finalizer passes true so
            // that the store it held is freed.
            if (A_1 && currentStore != IntPtr.Zero)
                this.a(this.currentStore);
            this.currentStore = A_0;
        }

        internal void ImportCertificate(ips62c31bg A_0, ips62c31b A_1,
                        ref String A_2, bool A_3)
        {
            this.ImportCertificate(A_0, A_1.d(), ref A_2, A_3);
        }

        internal void ImportCertificate(ips62c31bg A_0, byte[] A_1,
                        ref String A_2, bool A_3)
        {
            // Nothing is imported when the store data or the reference string is null or empty;
            // this is not treated as an error.
            if (A_1 == null || A_1.Length == 0 || A_2 == null || A_2.Length == 0)
                return;

            var hStore = this.OpenStore(A_1, A_0.ad(), ips62c31b.a(A_0.ae()), A_3);
            // A zero handle means the store could not be opened, and that raises error 10271.
            if (hStore == IntPtr.Zero)
                throw new ips62c31b5(10271);
            this.a(A_0, hStore, ref A_2);
        }
        #endregion
    }

    internal class CryptoContext
    {
        private const UInt32 CryptDeleteKeySet = 0x10;
        private const UInt32 CryptNewKeySet = 0x8;
        private const int NteBadKeySet = unchecked((int)0x80090016);

        private IntPtr providerHandle;
        private IntPtr keyHandle;

        #region Constructors and Destructors
        internal CryptoContext()
        {
            providerHandle = IntPtr.Zero;
            keyHandle = IntPtr.Zero;
        }

        ~CryptoContext()
        {
            Release();
        }
        #endregion

        #region Methods
        internal void Release()
        {
            // The key is destroyed before the provider is released.
            if (keyHandle != IntPtr.Zero)
            {
                SecurityInterop.CryptDestroyKey(keyHandle);
                keyHandle = IntPtr.Zero;
            }
            if (providerHandle != IntPtr.Zero)
            {
                SecurityInterop.CryptReleaseContext(providerHandle, 0);
                providerHandle = IntPtr.Zero;
            }
        }

        internal void Acquire(String A_0, String A_1, UInt32 A_2)
        {
            Acquire(A_0, A_1, 1, A_2);
        }

        internal void Acquire(String A_0, String A_1,
                        UInt32 A_2, UInt32 A_3)
        {
            Release();
            // An empty container name becomes null, which makes CryptAcquireContext use the
            // default key container.
            if (A_0 != null && A_0.Length == 0)
                A_0 = null;
            if (!SecurityInterop.CryptAcquireContext(ref providerHandle, A_1, A_0, A_2, A_3))
            {
                // A failed delete-keyset request is ignored and no exception is raised.
                if ((A_3 & CryptDeleteKeySet) == CryptDeleteKeySet)
                    return;

                // NTE_BAD_KEYSET means the container does not exist yet, so a second attempt
                // creates it with CRYPT_NEWKEYSET.
                if (NteBadKeySet == nsoftware.Sys.Internal.Private.CSystem.GetLastError())
                {
                    if (!SecurityInterop.CryptAcquireContext(ref providerHandle, A_1, A_0, A_2, CryptNewKeySet | A_3))
                    {
                        String pkmsg = String.Format("Could not create new keyset: {0}", nsoftware.Sys.Internal.Private.CSystem.FormatLastError());

                        throw new ips62c31b5(10221, ips62c31b.a(pkmsg));
                    }
                }
                else
                {
                    String pkmsg = String.Format("Could not acquire CSP: {0}", nsoftware.Sys.Internal.Private.CSystem.FormatLastError());
                    throw new ips62c31b5(10221, ips62c31b.a(pkmsg));
                }
            }
        }

        internal void ImportKey(byte[] A_0, UInt32 A_1)
        {
            if (!SecurityInterop.CryptImportKey(providerHandle, A_0, A_0.Length, IntPtr.Zero, A_1, ref keyHandle))
            {
                throw new ips62c31q(nsoftware.Sys.Internal.Private.CSystem.GetLastError(),
                   "Could not import key.");
            }
        }
        #endregion
    }

    internal class NativeBlob
    {
        private ips62c31bk blob;
        private Byte[] buffer = new Byte[0];
        private GCHandle bufferHandle;

        internal NativeBlob()
        {
            blob = new ips62c31bk();

            blob.b = IntPtr.Zero;
            blob.a = 0;
        }

        ~NativeBlob()
        {
            if (bufferHandle.IsAllocated)
                bufferHandle.Free();
        }

        internal unsafe void Allocate(int A_0)
        {
            if (bufferHandle.IsAllocated)
                bufferHandle.Free();
            buffer = new Byte[(uint)A_0];
            bufferHandle = GCHandle.Alloc(buffer, GCHandleType.Pinned);

            // The pinned handle keeps the buffer in place after the fixed block exits, so blob.b
            // stays valid until the next Allocate. A_0 must be positive, because element 0 is pinned.
            fixed (byte* bufferPtr = &buffer[0])
            {
                blob.b = (IntPtr)bufferPtr;
                blob.a = A_0;
            }
        }

        internal ips62c31bk GetBlob()
        {
            ips62c31bk result = blob;

            return result;
        }
    }
}
