/*
 * Checks settings round trips through Cgi. Each test changes a value with a Set call, then reads
 * it back with the matching Get into a new object and compares, so a value left in the object that
 * was sent cannot make a test pass. The folder tests create directories under Root. They expect
 * the device to list them as paths from /, with home/ACCOUNT shown as /home.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DeviceStandIn;
using DownloadAssistant.Kernel;
using DownloadAssistant.ViewModel;
using Xunit;

namespace DownloadAssistant.Tests
{
    /// <summary>
    /// Preferences, first use, schedule, search sites and the folder tree, through CgiCtrl as
    /// PreferenceVM and the dialogs call it.
    /// </summary>
    public class SettingsTests : DeviceTest
    {
        [Fact]
        public void Preferences_ReadAndWrite()
        {
            var pref = new PreferenceData();
            Assert.Equal(0, Cgi.GetPreference(ref pref));
            // The defaults are MaxDLNumber 3, seven schedule rows and three search sites.
            Assert.Equal(3, pref.MaxDLNumber);
            Assert.Equal(7, pref.Scheduler.ArrynSche.Count);
            Assert.Equal(3, pref.SearchSiteList.Count);

            pref.DefaultDLDir = "/home";
            pref.MaxDLNumber = 1;
            pref.EnableDHT = false;
            // The object that was read is sent back, so the fields left alone keep the values the
            // device gave.
            Assert.Equal(0, Cgi.SetPreference(pref));

            var read = new PreferenceData();
            Cgi.GetPreference(ref read);
            Assert.Equal(new object[] { "/home", 1, false }, new object[] { read.DefaultDLDir, read.MaxDLNumber, read.EnableDHT });
        }

        /// <summary>
        /// Dlg_User_Initial sends the chosen folder and stays open when that fails; the folder is
        /// then what GetDefaultDir reads (through GetPreference).
        /// </summary>
        [Theory]
        [InlineData("/home", 0, "/home")]
        [InlineData("/Public", 0, "/Public")]
        [InlineData("/Missing", Device.ERR_PATH, "")]
        public void FirstUse_SetsDefaultFolder(string folder, long code, string expected)
        {
            // /Missing returns Device.ERR_PATH, and DefaultDLDir then reads "", so a failed first
            // use sets no folder.
            Assert.Equal(code, Cgi.SetUserInitPref(folder));

            var pref = new PreferenceData();
            Cgi.GetPreference(ref pref);
            Assert.Equal(expected, pref.DefaultDLDir);
        }

        [Fact]
        public void Schedule_ReadAndWrite()
        {
            var data = new SchedulerData();
            Assert.Equal(0, Cgi.GetScheduler(ref data));
            var vm = new SchedulerDataVM(data) { EnableScheduler = true };
            // Sets day 1, hour 5 to 2 through the view model; GetData turns the view model back
            // into SchedulerData.
            vm.ArrynSche[1].HourData[5].Value = 2;

            Assert.Equal(0, Cgi.SetScheduler(vm.GetData()));

            var read = new SchedulerData();
            Cgi.GetScheduler(ref read);
            Assert.True(read.EnableScheduler);
            Assert.Equal(2, read.ArrynSche[1][5]);
            // The total over every day and hour equals that single 2, so no other cell gained a
            // value.
            Assert.Equal(2, read.ArrynSche.Sum(x => x.Sum()));
        }

        /// <summary>
        /// The Scheduler tab's speed-limit switches: what OK sends is what the tab opens with next.
        /// </summary>
        [Fact]
        public void Schedule_SpeedLimitSwitchesRoundTrip()
        {
            var data = new SchedulerData();
            Cgi.GetScheduler(ref data);
            // Only the two switches change; the rest of data goes back as read.
            var vm = new SchedulerDataVM(data) { EnableMaxDownloadSpeed = true, EnableMaxUploadSpeed = true };
            Assert.Equal(0, Cgi.SetScheduler(vm.GetData()));

            var read = new SchedulerData();
            Cgi.GetScheduler(ref read);
            Assert.True(read.EnableMaxDownloadSpeed);
            Assert.True(read.EnableMaxUploadSpeed);
        }

        [Fact]
        public void SearchSites_ListAndEnable()
        {
            List<SearchSiteData> sites = Sites();
            Assert.Equal(new[] { "OpenShelf", "FreeReels", "MemberVault" }, sites.Select(x => x.Name));
            Assert.All(sites, x => Assert.True(x.Enable));

            sites[1].Enable = false;
            // The whole list goes back with only the second site disabled.
            Assert.Equal(0, Cgi.EnableSearchSite(sites));

            Assert.Equal(new[] { true, false, true }, Sites().Select(x => x.Enable));
            // An empty list returns -1.
            Assert.Equal(-1, Cgi.EnableSearchSite(new List<SearchSiteData>()));
        }

        /// <summary>
        /// PreferenceVM: upload a .dlm, test then set the account and read it back, delete.
        /// </summary>
        [Fact]
        public void SearchSites_AddAccountDelete()
        {
            // The site name read back, mysite, comes from the .dlm file's name; its contents are
            // only the text site.
            string dlm = Path.Combine(Root, "mysite.dlm");
            File.WriteAllText(dlm, "site");
            Assert.Equal(-1, Cgi.AddSearchSite(dlm + ".missing"));
            Assert.Equal(0, Cgi.AddSearchSite(dlm));
            // An uploaded site is marked Custom, unlike the three listed at first.
            Assert.True(Sites().Single(x => x.Name == "mysite").Custom);

            // The account holds &, and GetSearchSiteAccount must return it unchanged.
            Assert.Equal(0, Cgi.TestSearchSiteAccount("mysite", "bob&co", "pw"));
            Assert.Equal(0, Cgi.SetSearchSiteAccount("mysite", "bob&co", "pw"));
            var data = new SearchSiteData { Name = "mysite" };
            Assert.Equal(0, Cgi.GetSearchSiteAccount(ref data));
            Assert.Equal("bob&co", data.Account);

            Assert.Equal(0, Cgi.DeleteSearchSite("mysite"));
            Assert.DoesNotContain("mysite", Sites().Select(x => x.Name));
        }

        /// <summary>
        /// Dlg_Select_Folder: "" gives the top folders with home; a node's folders come back as
        /// "name,path" with the user's home shown as /home.
        /// </summary>
        [Theory]
        [InlineData("", "Public,/Public|homevideos,/homevideos|home,/home")]
        [InlineData("/Public", "Docs,/Public/Docs")]
        [InlineData("/home", "Movies,/home/Movies")]
        [InlineData("/homevideos", "Clips,/homevideos/Clips")]
        public void FolderTree_ListsFolders(string node, string expected)
        {
            // homevideos begins with home, so it checks that only /home maps to home/ACCOUNT, not
            // every folder whose name starts with home.
            Directory.CreateDirectory(Path.Combine(Root, "Public", "Docs"));
            Directory.CreateDirectory(Path.Combine(Root, "home", ACCOUNT, "Movies"));
            Directory.CreateDirectory(Path.Combine(Root, "homevideos", "Clips"));
            var list = new List<string>();

            Assert.Equal(0, Cgi.GetTreeList(node, ref list));
            Assert.Equal(expected, string.Join("|", list));
        }

        [Theory]
        [InlineData("/Public", "Public")]
        [InlineData("/home", "home/" + ACCOUNT)]
        public void CreateFolder_MakesFolderUnderNode(string node, string dir)
        {
            // For /home the folder is made under home/ACCOUNT on disk, and listing /home then
            // shows it as /home/New.
            Assert.Equal(0, Cgi.CreateFolder(node, "New"));

            Assert.True(Directory.Exists(Path.Combine(Root, dir, "New")));
            var list = new List<string>();
            Cgi.GetTreeList(node, ref list);
            Assert.Equal("New," + node + "/New", list.Single());
        }

        private List<SearchSiteData> Sites()
        {
            var sites = new List<SearchSiteData>();
            Cgi.GetSearchSiteList(ref sites);
            return sites;
        }
    }
}
