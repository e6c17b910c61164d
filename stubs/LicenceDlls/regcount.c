/*
 * Stand-in for regcount.dll, the vendor's native counter of registered users (ProcessInit and
 * ProcessMain, wide strings) that the Regcount plug-in (063, ML.Svc.Regcount.StartUp) runs. The
 * vendor's DLL is a Windows binary that cannot be had, so this small library takes its place under
 * Mono (DllImport("regcount.dll") resolves to libregcount.so). It belongs to the licence check, so
 * it refuses too: ProcessInit accepts the plug-in's folders and registry key and keeps nothing, and
 * ProcessMain counts no user and returns at once with 0 (S_OK), so the plug-in's worker thread ends
 * by itself. It does not wait on the stop event it is handed: that is a Win32 event handle, which
 * under Mono is not a handle native code can wait on.
 */
#include <stdint.h>
#include <stddef.h>

#define S_OK 0
#define E_INVALIDARG ((int32_t)0x80070057)

int32_t ProcessInit(uint32_t *pdwPlugPtr, const uint16_t *lpwszRegINI, const uint16_t *lpwszAppDir,
	const uint16_t *lpwszPlugRegKey)
{
	(void)lpwszRegINI;
	(void)lpwszAppDir;
	(void)lpwszPlugRegKey;
	if (pdwPlugPtr == NULL)
		return E_INVALIDARG;
	*pdwPlugPtr = 0;
	return S_OK;
}

int32_t ProcessMain(void *hStopEvt, uint32_t *pdwPlugPtr)
{
	(void)hStopEvt;
	if (pdwPlugPtr == NULL)
		return E_INVALIDARG;
	return S_OK;
}
