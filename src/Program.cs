using System;
using System.Windows.Forms;
using System.Net;
using System.Runtime.InteropServices;

namespace AutoUpdate
{
    static class Program
    {
        /// <summary>
        /// Windows Forms needs the UI thread in a single-threaded apartment.
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            // Blocks until the startup form closes, which then ends the process.
            Application.Run(new StartupForm());
        }
    }

    public static class ProxyUtility
    {
        public static WebProxy GetWebProxy(string url)
        {
            string proxy = GetWebProxyString();
            if (proxy == null)
                return null;

            // Entries are space-separated; an entry is either "scheme=address" or a bare address.
            string[] proxys = proxy.Split(new char[] { ' ' });
            foreach (string p in proxys)
            {
                if (IsUseToProxy(url, p))
                    return new WebProxy(GetProxyUrl(p));
            }
            return null;
        }

        /// <summary>
        /// Uses a two-call pattern. The first call passes no buffer so that WinINet reports the
        /// size it needs in nLength. The second call fills a buffer of that size. Returns null if
        /// either call fails or allocation returns zero.
        /// </summary>
        public static string GetWebProxyString()
        {
            WinINet.Struct_INTERNET_PROXY_INFO struct_IPI;
            IntPtr intPtr = IntPtr.Zero;
            Int32 nLength = 0;

            try
            {
                bool sucess = WinINet.InternetQueryOption(IntPtr.Zero,
                                                              WinINet.INTERNET_OPTION_PROXY,
                                                              IntPtr.Zero,
                                                              ref nLength);
                // Asking for the size with no buffer normally fails with
                // ERROR_INSUFFICIENT_BUFFER, so that error counts as success here.
                if (Marshal.GetLastWin32Error() == WinINet.ERROR_INSUFFICIENT_BUFFER || sucess)
                {
                    intPtr = Marshal.AllocCoTaskMem(nLength);
                    if (intPtr != IntPtr.Zero)
                    {
                        sucess = WinINet.InternetQueryOption(IntPtr.Zero,
                                                                  WinINet.INTERNET_OPTION_PROXY,
                                                                  intPtr,
                                                                  ref nLength);
                        if (sucess)
                        {
                            struct_IPI = (WinINet.Struct_INTERNET_PROXY_INFO)Marshal.PtrToStructure(intPtr,
                                                        typeof(WinINet.Struct_INTERNET_PROXY_INFO));

                            // The string is copied into a managed string before the finally block
                            // frees the buffer it points into.
                            return Marshal.PtrToStringAnsi(struct_IPI.proxy);
                        }
                    }
                }
            }
            finally
            {
                if (intPtr != IntPtr.Zero)
                    Marshal.FreeCoTaskMem(intPtr);
            }
            return null;
        }

        private static string GetProxyUrl(string proxy)
        {
            // For "http=p:8080", Split gives ["http", "p:8080"] and the address is element 1.
            if (proxy.IndexOf('=') >= 0)
            {
                string[] nodes = proxy.Split(new char[] { '=' });
                return nodes[1];
            }
            return proxy;
        }

        private static bool IsUseToProxy(string url, string proxy)
        {
            if (proxy.IndexOf('=') >= 0)
            {
                string[] nodes = proxy.Split(new char[] { '=' });
                return url.StartsWith(nodes[0]);
            }
            return true;
        }
    }
}
