/*
 * Stand-in for fmcmn_rc.dll, the vendor's native key decoder (gfikey_process2, cdecl) that
 * LANDETRO.Licensing.Decoder (025) calls. The vendor's DLL is a Windows binary that cannot be had,
 * so this small library takes its place under Mono (DllImport("fmcmn_rc.dll") resolves to
 * libfmcmn_rc.so). It refuses every key: whatever key, product, function or parameter it is given,
 * it answers invalidkey (-3, ErrorCodes.invalidkey in 025), so Decoder.IsValid is false and every
 * other Decoder question (users, evaluation flag and period, unlimited, NFR, user check) fails as it
 * does for a key that does not decode. It writes nothing into the returned-string buffer and makes
 * no key.
 */
#include <stdint.h>

#define GFIKEY_INVALIDKEY (-3)

int gfikey_process2(const char *p_strkey, int iproductid, int ifunction, int iparam1, int iparam2,
	const char *p_strparam, char *lpreturnedstring, int ireturnedstringsize)
{
	(void)p_strkey;
	(void)iproductid;
	(void)ifunction;
	(void)iparam1;
	(void)iparam2;
	(void)p_strparam;
	(void)lpreturnedstring;
	(void)ireturnedstringsize;
	return GFIKEY_INVALIDKEY;
}
