/*
 * Tests for ProxyUtility and StartupForm. The proxy test sets http_proxy and checks that
 * GetWebProxy picks the entry that fits the URL's scheme, or gives null. The StartupForm tests
 * serve an update folder through update_server.py on a free loopback port, or point at a port
 * where nothing listens. They then run StartupForm in a separate AppDomain, with http_proxy aimed
 * at that port and standard output sent to a temporary file. A timer records and closes each
 * message box, and the tests check the replaced files and the client's start line in the captured
 * output.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using AutoUpdate;
using Xunit;

public class ProxyUtilityTests
{
    [Fact]
    public void GetWebProxyTakesTheEntryOfTheMachineSettingThatFitsTheUrl()
    {
        Environment.SetEnvironmentVariable("http_proxy", "proxy.local:8080");
        Assert.Equal(new Uri("http://proxy.local:8080/"), ProxyUtility.GetWebProxy("http://").Address);

        // With space-separated scheme=host entries, only the http one is taken.
        Environment.SetEnvironmentVariable("http_proxy", "ftp=ftp.local:21 http=web.local:3128");
        Assert.Equal(new Uri("http://web.local:3128/"), ProxyUtility.GetWebProxy("http://").Address);

        // No http entry, and below no variable at all, each give null.
        Environment.SetEnvironmentVariable("http_proxy", "ftp=ftp.local:21");
        Assert.Null(ProxyUtility.GetWebProxy("http://"));

        Environment.SetEnvironmentVariable("http_proxy", null);
        Assert.Null(ProxyUtility.GetWebProxy("http://"));
    }
}

public class StartupFormTests : IDisposable
{
    /// <summary>
    /// Home ends with a separator, so names can be appended straight to it.
    /// </summary>
    static readonly string Home = Path.GetDirectoryName(typeof(StartupFormTests).Assembly.Location) + Path.DirectorySeparatorChar;
    /// <summary>
    /// served is handed to the server, and the files it serves sit in its update subfolder.
    /// </summary>
    readonly string served = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
    readonly string output = Path.GetTempFileName();
    Process server;

    [Fact]
    public void UpdatesMissingAndOtherVersionFilesThenStartsTheClient()
    {
        Directory.CreateDirectory(Path.Combine(served, "update"));
        if (Directory.Exists(Home + "update"))
            Directory.Delete(Home + "update", true);
        File.Delete(Home + "new.dll");
        File.Delete(Home + "../outside.dll");
        File.Copy(Home + "xunit.assert.dll", Home + "lib.dll", true);
        Serve("new.dll", "new file");
        Serve("lib.dll", "lib at 9.9.9.9");
        // outside.dll is written beside the update folder, not in it; the listing names it as
        // ..\outside.dll, and the test expects no file above Home.
        File.WriteAllText(Path.Combine(served, "outside.dll"), "outside the program's folder");
        // Each listing line is a name, a tab and a version, ended by \n or \r\n. AutoUpdate.exe is
        // listed at its own current version, and the last line has no tab.
        Serve("update.inf", "new.dll\t1.0.0.0\nlib.dll\t9.9.9.9\r\n..\\outside.dll\t1.0.0.0\n" +
            "AutoUpdate.exe\t" + FileVersionInfo.GetVersionInfo(Home + "AutoUpdate.exe").FileVersion + "\n" +
            "a malformed line\n");

        // Empty means no message box was opened.
        Assert.Empty(Run(StartServer()));
        Assert.Equal("new file", File.ReadAllText(Home + "new.dll"));
        Assert.Equal("lib at 9.9.9.9", File.ReadAllText(Home + "lib.dll"));
        Assert.False(File.Exists(Home + "../outside.dll"));
        AssertClientStarted();
    }

    [Fact]
    public void UnreachableServerGivesTheNetworkFailureMessageThenStartsTheClient()
    {
        // With nothing listening on the port, exactly one message box is expected.
        string message = Assert.Single(Run(FreePort()));
        Assert.Contains("网络链接失败，无法更新", message);
        AssertClientStarted();
    }

    void Serve(string file, string content)
    {
        File.WriteAllText(Path.Combine(served, "update", file), content);
    }

    int StartServer()
    {
        int port = FreePort();
        server = Process.Start(new ProcessStartInfo("python3", "update_server.py " + port + " \"" + served + "\"")
        {
            UseShellExecute = false,
            WorkingDirectory = Home
        });
        // Tries up to 100 times, 100 ms apart, until the server accepts a connection.
        for (int i = 0; i < 100; ++i)
        {
            try
            {
                new TcpClient("127.0.0.1", port).Close();
                break;
            }
            catch (SocketException)
            {
                Thread.Sleep(100);
            }
        }
        return port;
    }

    static int FreePort()
    {
        // Port 0 lets the system pick a free port, which is released again on Stop.
        TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    // Runs the window as Program.Main does, through the proxy at the port, in a domain whose folder ends with
    // a separator as the program's does, with standard output (which the client inherits) in a file;
    // returns the message boxes that it opens.
    string[] Run(int port)
    {
        Environment.SetEnvironmentVariable("http_proxy", "127.0.0.1:" + port);
        AppDomain program = AppDomain.CreateDomain("AutoUpdate", null, new AppDomainSetup { ApplicationBase = Home });
        using (FileStream file = new FileStream(output, FileMode.Create))
        {
            // Saves descriptor 1 so standard output can be put back after the run.
            int stdout = dup(1);
            dup2((int)file.SafeFileHandle.DangerousGetHandle(), 1);
            program.DoCallBack(RunStartupForm);
            dup2(stdout, 1);
            close(stdout);
        }
        // The list is built inside the other domain, so it comes back through domain data, read
        // before Unload.
        string[] messages = (string[])program.GetData("messages");
        AppDomain.Unload(program);
        return messages;
    }

    // Closes each message box, and every window once the time is up.
    static void RunStartupForm()
    {
        List<string> messages = new List<string>();
        // Reads the text field of the non-public form type nested in MessageBox.
        FieldInfo text = typeof(MessageBox).GetNestedType("MessageBoxForm", BindingFlags.NonPublic)
            .GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
        // After 30 s, other windows are closed too, so Application.Run returns.
        DateTime deadline = DateTime.Now.AddSeconds(30);
        System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 100 };
        timer.Tick += (sender, e) =>
        {
            // Copies the list first, because closing a form changes OpenForms.
            foreach (Form form in Application.OpenForms.Cast<Form>().ToList())
            {
                if (form.GetType() == text.DeclaringType)
                {
                    messages.Add((string)text.GetValue(form));
                    form.Close();
                }
                else if (DateTime.Now > deadline)
                    form.Close();
            }
        };
        timer.Start();
        Application.Run(new StartupForm());
        timer.Dispose();
        AppDomain.CurrentDomain.SetData("messages", messages.ToArray());
    }

    void AssertClientStarted()
    {
        // Waits up to about 10 s, since the client runs as a separate process and may write after
        // the window closes.
        for (int i = 0; i < 100 && new FileInfo(output).Length == 0; ++i)
            Thread.Sleep(100);
        Assert.Contains("client stand-in started", File.ReadAllText(output));
    }

    public void Dispose()
    {
        if (server != null)
            server.Kill();
        if (Directory.Exists(served))
            Directory.Delete(served, true);
        File.Delete(output);
    }

    [DllImport("libc")]
    static extern int dup(int fd);

    [DllImport("libc")]
    static extern int dup2(int fd, int fd2);

    [DllImport("libc")]
    static extern int close(int fd);
}
