/*
 * Declares the WinINet constants, the INTERNET_PROXY_INFO layout and the native functions that
 * ProxyUtility uses to read the system proxy setting.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace AutoUpdate
{
    internal static class WinINet
    {
        internal const int ERROR_INSUFFICIENT_BUFFER = 122;

        internal const int INTERNET_OPTION_PROXY = 38;

        /// <summary>
        /// The field order must match the native structure, because PtrToStructure maps the fields
        /// in sequence. The proxy field points to an ANSI string.
        /// </summary>
        public struct Struct_INTERNET_PROXY_INFO
        {
            public Int32 dwAccessType;
            public IntPtr proxy;
            public IntPtr proxyBypass;
        }

        /// <summary>
        /// SetLastError is needed so that Marshal.GetLastWin32Error can see the insufficient-buffer
        /// error from the size query.
        /// </summary>
        [DllImport("wininet.dll", SetLastError = true)]
        internal static extern bool InternetQueryOption(IntPtr hInternet,
                                                       int dwOption,
                                                       IntPtr lpBuffer,
                                                       ref int lpdwBufferLength);

        [DllImport("wininet.dll", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern bool InternetGetCookie(string lpszUrlName, string lbszCookieName, StringBuilder lpszCookieData, ref int lpdwSize);
    }
}
