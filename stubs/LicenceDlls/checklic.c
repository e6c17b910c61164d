/*
 * Stand-in for checklic.dll, the vendor's native licence checker (LICCHECK* entry points) that
 * LANDETRO.Licensing.CheckLicense (023) calls through CheckLic.PIWrappers. The vendor's DLL is a
 * Windows binary that cannot be had, so this small library takes its place under Mono
 * (DllImport("checklic.dll") resolves to libchecklic.so). It refuses every key: it opens a handle
 * so the caller can ask its questions, and every answer says there is no licence: the evaluation
 * has expired (none is running), the free version has expired, the grace period has expired, the
 * installation is above its user limit (no user count is licensed), no grace days are left, and
 * every notification reports expiry with 0 days left. It never looks at the key, the settings,
 * the date or the base folder, so nothing passed to it changes an answer, and it makes no key.
 * Only the entry points CheckLicense calls are here (LICCHECKIsLicKeyValid and
 * LICCHECKGetNumLicUsers are declared in PIWrappers but never called). Every entry point returns
 * 0 (S_OK) with its answer in the out argument, as the wrapper expects.
 */
#include <stdint.h>
#include <stdlib.h>

#define S_OK 0
#define E_INVALIDARG ((int32_t)0x80070057)

/* The handle handed out by LICCHECKInit2; it holds nothing that could change an answer. */
typedef struct licchk {
	uint32_t prod_id;
} licchk;

int32_t LICCHECKInit2(void **pHandle, uint32_t nProdID, const char *szSerKey, const char *szBaseDir)
{
	licchk *h;
	(void)szSerKey;
	(void)szBaseDir;
	if (pHandle == NULL)
		return E_INVALIDARG;
	h = (licchk *)malloc(sizeof(licchk));
	if (h == NULL)
		return E_INVALIDARG;
	h->prod_id = nProdID;
	*pHandle = h;
	return S_OK;
}

int32_t LICCHECKUnInit(void *pHandle)
{
	free(pHandle);
	return S_OK;
}

/* Answers a yes/no question with the given flag. */
static int32_t answer(void *pHandle, int32_t *pFlag, int32_t flag)
{
	if (pHandle == NULL || pFlag == NULL)
		return E_INVALIDARG;
	*pFlag = flag;
	return S_OK;
}

/* Answers a notification question: the flag and no days left. */
static int32_t notify(void *pHandle, int32_t *pFlag, uint32_t *pDaysLeft)
{
	if (pHandle == NULL || pFlag == NULL || pDaysLeft == NULL)
		return E_INVALIDARG;
	*pFlag = 1;
	*pDaysLeft = 0;
	return S_OK;
}

int32_t LICCHECKIsEvalExpired(void *pHandle, int32_t *bExpired)
{
	return answer(pHandle, bExpired, 1);
}

int32_t LICCHECKIsFreeVersionExpired(void *pHandle, int32_t *bExpired)
{
	return answer(pHandle, bExpired, 1);
}

int32_t LICCHECKIsGracePeriodExpired(void *pHandle, int32_t *bExpired)
{
	return answer(pHandle, bExpired, 1);
}

int32_t LICCHECKIsAboveUserLimit(void *pHandle, int32_t *bLimitReached)
{
	return answer(pHandle, bLimitReached, 1);
}

/* Takes the parameters and changes nothing: no setting passes the check. */
int32_t LICCHECKSetParams(void *pHandle, uint32_t dwParam1, uint32_t *dwParam2)
{
	(void)dwParam1;
	(void)dwParam2;
	if (pHandle == NULL)
		return E_INVALIDARG;
	return S_OK;
}

/* Publishes nothing; the caller's values are left as they are. */
int32_t LICCHECKPublish(void *pHandle, uint32_t dwProductType, uint32_t dwProductID, uint32_t *pDummy, void *pDummy2)
{
	(void)dwProductType;
	(void)dwProductID;
	(void)pDummy;
	(void)pDummy2;
	if (pHandle == NULL)
		return E_INVALIDARG;
	return S_OK;
}

/* No evaluation is running, so there is no "evaluation ends soon" notice to send. */
int32_t LICCHECKSendEvalNotification(void *pHandle, int32_t *bSend)
{
	return answer(pHandle, bSend, 0);
}

int32_t LICCHECKSendEvalExpiredNotification(void *pHandle, int32_t *bSend)
{
	return answer(pHandle, bSend, 1);
}

int32_t LICCHECKGetGracePeriodDays(void *pHandle, int32_t *lGpd)
{
	return answer(pHandle, lGpd, 0);
}

int32_t LICCHECKEvalExpiredNotification(void *pHandle, int32_t *bEval, uint32_t *dwDaysLeft)
{
	return notify(pHandle, bEval, dwDaysLeft);
}

int32_t LICCHECKEvalGPExpiredNotification(void *pHandle, int32_t *bEval, uint32_t *dwDaysLeft)
{
	return notify(pHandle, bEval, dwDaysLeft);
}

int32_t LICCHECKAboveUserLimitGPNotification(void *pHandle, int32_t *bAboveUL, uint32_t *dwDaysLeft)
{
	return notify(pHandle, bAboveUL, dwDaysLeft);
}
