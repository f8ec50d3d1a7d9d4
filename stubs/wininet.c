/* Stand-in for Windows' WinINet (wininet.dll), built as libwininet.so where there is none.
   Only InternetQueryOption with INTERNET_OPTION_PROXY: the machine's proxy setting is the
   environment variable http_proxy, in WinINet's own form ("host:port" or "ftp=host:port http=host:port");
   unset means a direct connection. */
#include <errno.h>
#include <stdlib.h>
#include <string.h>

#define INTERNET_OPEN_TYPE_DIRECT 1
#define INTERNET_OPEN_TYPE_PROXY 3
#define ERROR_INSUFFICIENT_BUFFER 122

typedef struct {
    int dwAccessType;
    const char *lpszProxy;
    const char *lpszProxyBypass;
} INTERNET_PROXY_INFO;

int InternetQueryOption(void *hInternet, int dwOption, void *lpBuffer, int *lpdwBufferLength)
{
    const char *proxy = getenv("http_proxy");
    int needed = sizeof(INTERNET_PROXY_INFO) + (proxy ? strlen(proxy) + 1 : 0);
    INTERNET_PROXY_INFO *info = lpBuffer;

    if (lpBuffer == NULL || *lpdwBufferLength < needed) {
        *lpdwBufferLength = needed;
        errno = ERROR_INSUFFICIENT_BUFFER;
        return 0;
    }
    info->dwAccessType = proxy ? INTERNET_OPEN_TYPE_PROXY : INTERNET_OPEN_TYPE_DIRECT;
    info->lpszProxy = proxy ? strcpy((char *)(info + 1), proxy) : NULL;
    info->lpszProxyBypass = NULL;
    *lpdwBufferLength = needed;
    return 1;
}
