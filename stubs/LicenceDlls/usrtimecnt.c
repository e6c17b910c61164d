/*
 * Stand-in for usrtimecnt.dll, the vendor's native user and running-time counter (USERTIME* entry
 * points) that LANDETRO.Licensing.UserCount (017) calls through UserCnt.PIWrappers. The vendor's DLL
 * is a Windows binary that cannot be had, so this small library takes its place under Mono
 * (DllImport("usrtimecnt.dll") resolves to libusrtimecnt.so). It belongs to the licence check, so
 * it refuses too: it opens a handle so the caller can ask, but it counts nothing and keeps nothing:
 * no user and no running day is ever counted (both read 0), and no setting, start or stop changes
 * that. Every entry point UserCount calls is here and returns 0 (S_OK), as the wrapper expects.
 */
#include <stdint.h>
#include <stdlib.h>

#define S_OK 0
#define E_INVALIDARG ((int32_t)0x80070057)

/* The handle handed out by USERTIMEInitEx; it holds nothing that could change an answer. */
typedef struct usrtime {
	uint32_t prod_id;
} usrtime;

int32_t USERTIMEInitEx(void **pHandle, uint32_t nProdID, const char *szBaseDir)
{
	usrtime *h;
	(void)szBaseDir;
	if (pHandle == NULL)
		return E_INVALIDARG;
	h = (usrtime *)malloc(sizeof(usrtime));
	if (h == NULL)
		return E_INVALIDARG;
	h->prod_id = nProdID;
	*pHandle = h;
	return S_OK;
}

int32_t USERTIMEUnInit(void *pHandle)
{
	free(pHandle);
	return S_OK;
}

/* Takes the parameters and changes nothing. */
int32_t USERTIMESetParams(void *pHandle, uint32_t dwParam1, uint32_t *dwParam2)
{
	(void)dwParam1;
	(void)dwParam2;
	return pHandle == NULL ? E_INVALIDARG : S_OK;
}

/* Starting and stopping are accepted; nothing is counted either way. */
int32_t USERTIMEStartTimeCounting(void *pHandle)
{
	return pHandle == NULL ? E_INVALIDARG : S_OK;
}

int32_t USERTIMEStopTimeCounting(void *pHandle)
{
	return pHandle == NULL ? E_INVALIDARG : S_OK;
}

int32_t USERTIMEStartUserCounting(void *pHandle, uint32_t dwCountMode)
{
	(void)dwCountMode;
	return pHandle == NULL ? E_INVALIDARG : S_OK;
}

int32_t USERTIMEStopUserCounting(void *pHandle)
{
	return pHandle == NULL ? E_INVALIDARG : S_OK;
}

int32_t USERTIMECountUsers(void *pHandle)
{
	return pHandle == NULL ? E_INVALIDARG : S_OK;
}

int32_t USERTIMEGetLastCountedTime(void *pHandle, int32_t *nDays)
{
	if (pHandle == NULL || nDays == NULL)
		return E_INVALIDARG;
	*nDays = 0;
	return S_OK;
}

int32_t USERTIMEGetLastCountedUsers(void *pHandle, int32_t *nUsers)
{
	if (pHandle == NULL || nUsers == NULL)
		return E_INVALIDARG;
	*nUsers = 0;
	return S_OK;
}
