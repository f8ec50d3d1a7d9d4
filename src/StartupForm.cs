/*
 * Shows a splash form that checks for updates on a thread-pool thread. It fetches a manifest of
 * tab-separated path and version lines. It stages each file that is missing or has a different
 * file version under an "update" folder, then copies the staged files over the base directory.
 * Because the work runs off the UI thread, label changes, alerts and closing all go through
 * Invoke. After the check, whether it succeeded or failed, it launches the main executable and
 * closes the form.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Net;
using System.Threading;
using System.IO;
using System.Diagnostics;

namespace AutoUpdate
{
    public partial class StartupForm : Form
    {
        /// <summary>
        /// Matches Alert's signature so that Invoke can run it on the UI thread.
        /// </summary>
        private delegate void AlertDelegate(IWin32Window win, string message);

        public StartupForm()
        {
            InitializeComponent();
        }

        private void Alert(IWin32Window win, string message)
        {
            MessageBox.Show(win, message);
        }

        private void StartupForm_Shown(object sender, EventArgs e)
        {
            // Work runs off the UI thread so the splash keeps painting while it waits on the
            // network.
            ThreadPool.QueueUserWorkItem((state) =>
                {
                    try
                    {
                        CheckUpdate();
                    }
                    catch (WebException wex)
                    {
                        this.Invoke(new AlertDelegate(Alert),
                            this,
                            wex.Message + "\n" +
                            "网络链接失败，无法更新商业大亨CEO。");
                    }
                    catch (IOException)
                    {
                        // An IOException usually comes from File.Copy when a target file is still
                        // in use.
                        this.Invoke(new AlertDelegate(Alert),
                            this,
                            "更新文件失败，请关闭所有商业大亨CEO后重试。");
                    }
                    catch (Exception ex)
                    {
                        this.Invoke(new AlertDelegate(Alert), 
                            this, 
                            "未知错误，更新程序失败。\n" + ex.Message + "\n" + ex.StackTrace);
                    }
                    // Runs after success or after any handled failure, so the program launches
                    // even without updating.
                    StartBrowser();
                });
        }

        private void CheckUpdate()
        {
            string buffer = null;


            // Makes up to three DNS lookups of the update host and stops at the first that
            // resolves. The request below is made either way.
            for (int i = 0; i < 3; ++i)
            {
                try
                {
                    System.Net.Dns.GetHostEntry("updates.example");
                }
                catch
                {
                    continue;
                }
                //链接成功
                break;
            }

            WebRequest request = WebRequest.Create("http://updates.example/update/update.inf");
            // A null proxy here means the request connects directly.
            request.Proxy = ProxyUtility.GetWebProxy("http://");

            using(StreamReader reader = new StreamReader(request.GetResponse().GetResponseStream()))
            {
                buffer = reader.ReadToEnd();
            }

            string[] lines =  buffer.Split(new char[] { '\n' });
            bool hasupdated = false;
            List<string> updateFiles = new List<string>();
            foreach (string l in lines)
            {
                string[] nodes = l.Trim().Split(new char[] { '\t' });
                // Skips blank or malformed lines and any path with a ".." segment, so files stay
                // inside the base directory.
                if (nodes.Length != 2 || Array.IndexOf(nodes[0].Split(new char[] { '\\', '/' }), "..") >= 0)
                    continue;

                if (!File.Exists(AppDomain.CurrentDomain.BaseDirectory + nodes[0]))
                {
                    hasupdated = true;
                    this.SetUpdateInfo("正在下载更新，请稍候...");
                    DownloadFile(nodes[0], nodes[1]);
                    updateFiles.Add(nodes[0]);
                }
                else
                {
                    FileVersionInfo info = FileVersionInfo.GetVersionInfo(AppDomain.CurrentDomain.BaseDirectory + nodes[0]);
                    // The versions are compared as exact strings, so any difference, including an
                    // older manifest version, triggers a download.
                    if (info.FileVersion != nodes[1])
                    {
                        hasupdated = true;
                        this.SetUpdateInfo("正在下载更新，请稍候...");
                        DownloadFile(nodes[0], nodes[1]);
                        updateFiles.Add(nodes[0]);
                    }
                }
            }

            // Copying waits until every download has finished, so a failed download throws before
            // any installed file is replaced.
            if (hasupdated == true)
            {
                UpdateClient(updateFiles);
            }
        }

        private void StartBrowser()
        {
            try
            {
                Process.Start(AppDomain.CurrentDomain.BaseDirectory + "dalrano.exe");
            }
            catch (Exception ex)
            {
                this.Invoke(new AlertDelegate(Alert), this, ex.Message);
            }
            // Closing the form ends Application.Run in Main.
            this.Invoke(new ThreadStart(this.Close));
        }

        private void UpdateClient(List<string> updateFiles)
        {
            SetUpdateInfo("正在更新程序，请稍候...");
            foreach (string file in updateFiles)
            {
                // Staged files mirror the manifest paths under "update\", and true overwrites the
                // existing copy.
                File.Copy(AppDomain.CurrentDomain.BaseDirectory + "update\\" + file,
                    AppDomain.CurrentDomain.BaseDirectory + file,
                    true);
            }
        }

        private void SetUpdateInfo(string s)
        {
            this.Invoke(new ThreadStart(() => { label1.Text = s; }));
        }

        private void DownloadFile(string file, string version)
        {
            string localFile = AppDomain.CurrentDomain.BaseDirectory + "update\\" + file;
            
            // A staged copy that already has the wanted version is reused rather than downloaded
            // again.
            if (File.Exists(localFile))
            {
                FileVersionInfo info = FileVersionInfo.GetVersionInfo(localFile);
                if (info.FileVersion == version)
                    return;

                File.Delete(localFile);
            }

            // Creates nested folders for manifest paths such as "bin/a.dll".
            if (!Directory.Exists(Path.GetDirectoryName(localFile)))
            {
                Directory.CreateDirectory(Path.GetDirectoryName(localFile));
            }

            WebRequest request = WebRequest.Create("http://updates.example/update/" + file);
            request.Proxy = ProxyUtility.GetWebProxy("http://");
            using (Stream stream = request.GetResponse().GetResponseStream())
            {
                using (FileStream fileStream = new FileStream(localFile, FileMode.Create, FileAccess.Write, FileShare.Read))
                {
                    byte[] buffer = new byte[4096];
                    int length = 0;

                    // Read returns 0 at end of stream, and only the bytes read are written.
                    while ((length = stream.Read(buffer, 0, buffer.Length)) != 0)
                    {
                        fileStream.Write(buffer, 0, length);
                    }
                    fileStream.Flush();
                }
            }
        }
    }
}
