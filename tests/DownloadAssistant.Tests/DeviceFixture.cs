using System;
using System.IO;
using System.Linq;
using System.Text;
using DeviceStandIn;
using DownloadAssistant.Kernel;

namespace DownloadAssistant.Tests
{
    /// <summary>
    /// A fresh device stand-in on a free 127.0.0.1 port for each test, over a temp root with one
    /// share folder, and a CgiCtrl logged in to it the way NasVM.Login leaves it.
    /// </summary>
    public abstract class DeviceTest : IDisposable
    {
        protected const string ACCOUNT = "ann";
        protected const string PASSWORD = "p&ss=1 x";

        protected readonly string Root;
        protected readonly Device Device;
        protected readonly CgiCtrl Cgi = new CgiCtrl();

        protected DeviceTest()
        {
            Root = Path.Combine(Path.GetTempPath(), "da-device-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(Root, "Public"));
            Device = new Device(0, ACCOUNT, PASSWORD, "standin", Root);
            Device.Start();
            Cgi.Login(Device.Url, ACCOUNT, PASSWORD);
            Cgi.UserName = ACCOUNT;
        }

        public void Dispose()
        {
            Device.Dispose();
            Directory.Delete(Root, true);
        }

        /// <summary>
        /// Writes a small multi-file .torrent (files f0.bin, f1.bin, ... of the given sizes) to the
        /// root and returns its path.
        /// </summary>
        protected string WriteTorrent(string fileName, string name, params int[] sizes)
        {
            string files = string.Concat(sizes.Select((s, i) => "d6:lengthi" + s + "e4:pathl" + B("f" + i + ".bin") + "ee"));
            string text = "d8:announce" + B("http://tracker.test/announce") + "4:infod5:filesl" + files + "e4:name" + B(name)
                          + "12:piece lengthi16384e6:pieces0:ee";
            string path = Path.Combine(Root, fileName);
            File.WriteAllText(path, text, Encoding.ASCII);
            return path;
        }

        protected static string Magnet(int n, string name)
        {
            return "magnet:?xt=urn:btih:" + n.ToString("x40") + "&dn=" + name;
        }

        /// <summary>
        /// Adds magnet tasks named t1, t2, ... as NasVM.AddTorrent does for a link.
        /// </summary>
        protected void AddMagnets(int count)
        {
            for (int i = 1; i <= count; i++)
            {
                var data = new UpTorrentData();
                Cgi.AddTorrentUrl(Magnet(i, "t" + i), ref data);
                Cgi.AddTorrent("/home", false, data);
            }
        }

        protected TorrentListData List()
        {
            var data = new TorrentListData();
            Cgi.GetTorrentList(ref data, "", "position", "asc");
            return data;
        }

        private static string B(string s)
        {
            return s.Length + ":" + s;
        }
    }
}
