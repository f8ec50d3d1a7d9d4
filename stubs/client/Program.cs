// Stand-in for the client program that StartupForm.StartBrowser starts once the update check is done.
using System;
using System.Diagnostics;
using System.Reflection;

static class Program
{
    static void Main()
    {
        Console.WriteLine("client stand-in started, file version " +
            FileVersionInfo.GetVersionInfo(Assembly.GetEntryAssembly().Location).FileVersion);
    }
}
