/*
 * Drives CgiCtrl against the Device that DeviceTest sets up, covering log-in, the Download Center
 * checks, adding tasks from links, uploads and link lists, stopping, starting, removing and moving
 * tasks, task details, trackers and per-file choice. Most tests act through the shared Cgi and
 * then read the device's state back with List or GetTorrentInfo, so an assertion checks what the
 * device now holds and not only what the call returned. Return codes are 0 on success; failures
 * are compared with Device error constants, CGIErrorCode values or -1.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using BaseCGI;
using DeviceStandIn;
using DownloadAssistant.Kernel;
using DownloadAssistant.ViewModel;
using Xunit;

namespace DownloadAssistant.Tests
{
    /// <summary>
    /// Log-in and the task jobs, through CgiCtrl as NasVM calls it.
    /// </summary>
    public class DeviceJobsTests : DeviceTest
    {
        [Theory]
        [InlineData(PASSWORD, 0)]
        [InlineData("wrong", Device.ERR_LOGIN)]
        public void Login_TakesOnlyTheRightPassword(string password, long expected)
        {
            // A new CgiCtrl starts with no session, so IsLogin and ServerName show only what this
            // Login call did.
            var cgi = new CgiCtrl();

            Assert.Equal(expected, cgi.Login(Device.Url, ACCOUNT, password));
            Assert.Equal(expected == 0, cgi.IsLogin);
            Assert.Equal(expected == 0 ? "standin" : null, cgi.ServerName);
#pragma warning disable SYSLIB0014
            Assert.False(ServicePointManager.ServerCertificateValidationCallback(null, null, null, SslPolicyErrors.RemoteCertificateChainErrors));
#pragma warning restore SYSLIB0014
        }

        /// <summary>
        /// AppEnabled and AppAccessible move together, so only the both-true and both-false cases
        /// run.
        /// </summary>
        [Theory]
        [InlineData(true, true)]
        [InlineData(false, false)]
        public void DownloadCenter_PresentAndAccessible(bool enabled, bool accessible)
        {
            Device.AppEnabled = enabled;
            Device.AppAccessible = accessible;
            bool exist = false, canAccess = false;
            string version = "";

            Assert.Equal(0, Cgi.AskAppDCExist(ref exist, ref version));
            Assert.Equal(enabled, exist);
            // The version is read even when the app is not enabled.
            Assert.Equal("1.1.0.r1000", version);
            // The pair is chosen so that a character-by-character comparison would rank r1000
            // below r999 ('1' sorts before '9'). IsObsolete must still be false, so the revision
            // has to be compared as a number.
            Assert.False(new NasVM { CurDCVersion = version, Minimum_Version = "1.1.0.r999" }.IsObsolete);
            Assert.Equal(accessible ? 0 : Device.ERR_ACCESS, Cgi.CheckAppAccessible(ref canAccess));
            Assert.Equal(accessible, canAccess);
        }

        [Fact]
        public void TaskList_FollowsQueueOrderAndSlots()
        {
            // Four tasks with only three downloading and the fourth queued matches the default
            // MaxDLNumber of 3 read in SettingsTests.
            AddMagnets(4);

            TorrentListData data = List();

            Assert.Equal(new[] { "t1", "t2", "t3", "t4" }, data.TorrentFiles.Select(x => x.Name));
            Assert.Equal(new[] { "Downloading", "Downloading", "Downloading", "Queued" }, data.TorrentFiles.Select(x => x.Status));
            // Downloading is 4 although only three rows say Downloading: the queued task counts in
            // Downloading but not in Active.
            Assert.Equal(new[] { 4, 3, 4 }, new[] { data.All, data.Active, data.Downloading });
            Assert.All(data.TorrentFiles, x => Assert.Equal("/home", x.Download_Dir));
        }

        /// <summary>
        /// The third case names the file magnet-pack.torrent, so a file URL that contains "magnet"
        /// must still be read as a torrent file with its 2 files.
        /// </summary>
        [Theory]
        [InlineData("file", "pack", 2)]
        [InlineData("magnet", "mag", 0)]
        [InlineData("file named magnet", "pack", 2)]
        public void AddByLink_ListsFilesThenAddsTask(string kind, string name, int files)
        {
            // A magnet link brings no file list, so Content stays empty; each torrent file holds
            // two files of 10 and 20 bytes.
            string url = kind == "magnet" ? Magnet(7, "mag")
                         : new Uri(WriteTorrent(kind == "file" ? "a.torrent" : "magnet-pack.torrent", "pack", 10, 20)).AbsoluteUri;
            var data = new UpTorrentData();

            // The link is first read into data, and AddTorrent with that data must then leave
            // exactly one task, named after the torrent or magnet.
            Assert.Equal(0, Cgi.AddTorrentUrl(url, ref data));
            Assert.Equal(files, data.Content.Count);
            Assert.Equal(0, Cgi.AddTorrent("/home", false, data));
            Assert.Equal(name, List().TorrentFiles.Single().Name);
        }

        [Fact]
        public void UploadTorrent_AddsOnlyWantedFilesAtTop()
        {
            // One task already exists, so IsAddTop can be seen: the new torrent has to come first,
            // at index 0.
            AddMagnets(1);
            var data = new UpTorrentData();
            Assert.Equal(0, Cgi.UploadTorrent(WriteTorrent("b.torrent", "box", 100, 200, 300), ref data));
            var vm = new UpTorrentDataVM(data, Cgi.IsAdmin) { DefaultDir = "/home", IsAddTop = true };
            // The file is unchecked on the view model, yet AddTorrent is given data. The device
            // then reports true,false,true, so the view model's flag has to reach data's content.
            vm.ContentList[1].FileWanted = false;

            Assert.Equal(0, Cgi.AddTorrent(vm.DefaultDir, vm.IsAddTop, data));

            TorrenInfo info = List().TorrentFiles[0];
            Assert.Equal(0, Cgi.GetTorrentInfo(info.ID, ref info));
            Assert.Equal("box", info.Name);
            Assert.Equal(new[] { true, false, true }, info.TorrentContent.Select(x => x.FileWanted));
            // A torrent path that does not exist returns -1.
            Assert.Equal(-1, Cgi.UploadTorrent(Root + "/missing.torrent", ref data));
        }

        /// <summary>
        /// NasVM.AddURL: one line a link, then a content dialog (AddTorrent) for each torrent
        /// listed when the dialog flag is set.
        /// </summary>
        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void AddLinks_MakesTorrentAndHttpTasks(bool showDialog)
        {
            // Two lines: a torrent file URL, and an HTTP link to port 1 on loopback that ends up
            // listed as an HTTP task.
            string links = new Uri(WriteTorrent("c.torrent", "pack", 10, 20)).AbsoluteUri + "\n" + "http://127.0.0.1:1/a.iso\n";
            var datas = new List<UpTorrentData>();

            // With showDialog the torrent comes back in datas and the caller adds it with
            // AddTorrent. Without it, datas stays empty and DownloadAdd adds the torrent itself,
            // since BT pack is listed in both cases.
            Assert.Equal(0, Cgi.DownloadAdd(links, "/home", false, "", "", true, showDialog, ref datas));
            Assert.Equal(showDialog ? 1 : 0, datas.Count);
            foreach (UpTorrentData data in datas)
            {
                Assert.Equal(2, data.Content.Count);
                Assert.Equal(0, Cgi.AddTorrent("/home", false, data));
            }

            // The rows are sorted by text, so their order in the list is not part of the check.
            Assert.Equal(new[] { "BT pack", "HTTP a.iso" }, List().TorrentFiles.Select(x => x.Type + " " + x.Name).OrderBy(x => x));
        }

        [Fact]
        public void AddLinks_WithDialog_MagnetIsAddedWithoutFiles()
        {
            var datas = new List<UpTorrentData>();

            // Even with the dialog flag set, a magnet has no file list, so nothing comes back for
            // the dialog and the task is added at once.
            Assert.Equal(0, Cgi.DownloadAdd(Magnet(3, "mag") + "\n", "/home", false, "", "", false, true, ref datas));

            Assert.Empty(datas);
            Assert.Equal("mag", List().TorrentFiles.Single().Name);
        }

        /// <summary>
        /// NasVM sends the selected torrent ids and the other ids ("12,15,") to both calls.
        /// </summary>
        [Fact]
        public void StopAndStart_ReachTorrentAndHttpTasks()
        {
            AddMagnets(1);
            var datas = new List<UpTorrentData>();
            Cgi.DownloadAdd("http://127.0.0.1:1/a.iso\n", "/home", false, "", "", false, false, ref datas);
            TorrentListData data = List();
            // TorrentFiles[0] is the magnet task and [1] the HTTP task. Each goes to its own pair
            // of calls, the torrent to StopTorrent/StartTorrent and the HTTP task to
            // DownloadStop/DownloadStart.
            string bt = data.TorrentFiles[0].ID + ",", http = data.TorrentFiles[1].ID + ",";

            // Summing the two codes checks both calls in one assertion.
            Assert.Equal(0, Cgi.StopTorrent(bt) + Cgi.DownloadStop(http));
            Assert.All(List().TorrentFiles, x => Assert.Equal("Stopped", x.Status));
            Assert.Equal(0, Cgi.StartTorrent(bt) + Cgi.DownloadStart(http));
            Assert.All(List().TorrentFiles, x => Assert.Equal("Downloading", x.Status));
        }

        [Fact]
        public void Remove_DropsTasksFromTheSameList()
        {
            AddMagnets(1);
            var datas = new List<UpTorrentData>();
            Cgi.DownloadAdd("http://127.0.0.1:1/a.iso\n", "/home", false, "", "", false, false, ref datas);
            TorrentListData data = List();

            Assert.Equal(0, Cgi.TorrentRemove(data.TorrentFiles[0].ID + ",", 0));
            Assert.Equal(0, Cgi.DownloadRemove(data.TorrentFiles[1].ID + ",", 0));

            // The list is fetched into the same data object. Empty therefore also shows that
            // GetTorrentList replaces TorrentFiles and does not append to it.
            Assert.Equal(0, Cgi.GetTorrentList(ref data, "", "position", "asc"));
            Assert.Empty(data.TorrentFiles);
        }

        /// <summary>
        /// Moving t2 up swaps it with t1; moving it down swaps it with t3.
        /// </summary>
        [Theory]
        [InlineData("up", "t2,t1,t3")]
        [InlineData("down", "t1,t3,t2")]
        public void QueueMove_ReordersTheSameTaskObjects(string direction, string expected)
        {
            AddMagnets(3);
            TorrentListData data = List();
            TorrenInfo moved = data.TorrentFiles[1];

            Assert.Equal(0, Cgi.QueueMove(moved.ID + ",", direction));

            Cgi.GetTorrentList(ref data, "", "position", "asc");
            Assert.Equal(expected, string.Join(",", data.TorrentFiles.Select(x => x.Name)));
            // Assert.Same shows that GetTorrentList into the existing data keeps the TorrenInfo
            // object for t2 and does not build a new one.
            Assert.Same(moved, data.TorrentFiles.Single(x => x.Name == "t2"));
        }

        [Fact]
        public void TaskInfo_ListsFilesAndTrackers()
        {
            TorrenInfo info = AddPack();

            Assert.Equal(0, Cgi.GetTorrentInfo(info.ID, ref info));

            Assert.Equal(new[] { "pack/f0.bin", "pack/f1.bin" }, info.TorrentContent.Select(x => x.Name));
            Assert.Equal(new long[] { 10, 20 }, info.TorrentContent.Select(x => x.LongSize));
            Assert.Equal("/home", info.File_Folder);
            // The torrent carries one tracker, and it is the only one listed.
            Assert.Equal("http://tracker.test/announce", info.TrackerList.Single().TrackerName);
        }

        /// <summary>
        /// Dlg_Tracker_Add gives the typed URLs one a line.
        /// </summary>
        [Fact]
        public void Trackers_AddAndRemove()
        {
            TorrenInfo info = AddPack();
            Cgi.GetTorrentInfo(info.ID, ref info);
            string id = info.ID.ToString();

            // Two URLs on two lines add two trackers, giving 3 with the one the torrent carried.
            Assert.Equal(0, Cgi.TrackerAdd(id, "http://t2.test/announce\nhttp://t3.test/announce"));
            Cgi.GetTorrentInfo(info.ID, ref info);
            Assert.Equal(3, info.TrackerList.Count);

            // Removing by the first tracker's TrackerID leaves the two added ones, in the order
            // they were sent.
            Assert.Equal(0, Cgi.TrackerRemove(id, info.TrackerList[0].TrackerID.ToString()));
            Cgi.GetTorrentInfo(info.ID, ref info);
            Assert.Equal(new[] { "http://t2.test/announce", "http://t3.test/announce" }, info.TrackerList.Select(x => x.TrackerName));
        }

        [Fact]
        public void TrackerAdd_KeepsUrlWithQuery()
        {
            TorrenInfo info = AddPack();

            // The URL holds ? and &, and the tracker name read back must equal the text sent.
            Assert.Equal(0, Cgi.TrackerAdd(info.ID.ToString(), "http://t.test/announce?passkey=1&uid=2"));

            Cgi.GetTorrentInfo(info.ID, ref info);
            Assert.Equal("http://t.test/announce?passkey=1&uid=2", info.TrackerList.Last().TrackerName);
        }

        /// <summary>
        /// NasVM.EditTorrent: task info, the content dialog over its files, then TorrentSet.
        /// </summary>
        [Fact]
        public void TorrentSet_SendsWantedFiles()
        {
            TorrenInfo info = AddPack();
            Cgi.GetTorrentInfo(info.ID, ref info);
            // The view model is built over info's own TorrentContent list, with the admin flag
            // true.
            var vm = new UpTorrentDataVM(new UpTorrentData { Content = info.TorrentContent }, true);
            vm.ContentList[0].FileWanted = false;
            // The list is cleared and refilled from GetContent, so what TorrentSet sends carries
            // the view model's flags, with the first file now unwanted.
            info.TorrentContent.Clear();
            info.TorrentContent.AddRange(vm.ContentList.Select(x => x.GetContent()));

            Assert.Equal(0, Cgi.TorrentSet(info));

            // A new TorrenInfo receives the read, so no flag can come from the object that was
            // sent.
            TorrenInfo fresh = new TorrenInfo();
            Cgi.GetTorrentInfo(info.ID, ref fresh);
            Assert.Equal(new[] { false, true }, fresh.TorrentContent.Select(x => x.FileWanted));
        }

        /// <summary>
        /// BaseCGI through CGIResult: a failure reply, a session the device ended, a refused
        /// connection.
        /// </summary>
        [Fact]
        public void Requests_ReportFailureCodes()
        {
            var info = new TorrenInfo { Name = "kept" };
            // An unknown ID returns Device.ERR_ID and leaves info as it was, which the kept Name
            // shows.
            Assert.Equal(Device.ERR_ID, Cgi.GetTorrentInfo(99, ref info));
            Assert.Equal("kept", info.Name);

            // Binding to port 0 takes a free port, and stopping the listener leaves nothing on it.
            // The connection is refused, and Login returns CGIErrorCode.EXCEPTION without logging
            // in.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int closedPort = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            var cgi = new CgiCtrl();
            Assert.Equal((long)CGIErrorCode.EXCEPTION, cgi.Login("http://127.0.0.1:" + closedPort, ACCOUNT, PASSWORD));
            Assert.False(cgi.IsLogin);

            // Logout succeeds locally, and the next request on the shared Cgi gets
            // Device.ERR_SESSION instead of a list.
            Assert.Equal(0, Cgi.Logout());
            Assert.False(Cgi.IsLogin);
            var data = new TorrentListData();
            Assert.Equal(Device.ERR_SESSION, Cgi.GetTorrentList(ref data, "", "position", "asc"));
        }

        /// <summary>
        /// Uploads a two-file torrent named pack, adds it to /home and returns its task. Single()
        /// fails if any other task is already listed.
        /// </summary>
        private TorrenInfo AddPack()
        {
            var data = new UpTorrentData();
            Cgi.UploadTorrent(WriteTorrent("p.torrent", "pack", 10, 20), ref data);
            Cgi.AddTorrent("/home", false, data);
            return List().TorrentFiles.Single();
        }
    }
}
