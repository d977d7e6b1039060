/*
 * Tests RSS feeds, their items and filters through Cgi. A feed is written as a file under Root and
 * added by its path. Each check reads the state back with GetRssFeedsList or RSSFilterList through
 * the Feeds and Filters helpers, each time into a new list, so it sees what the device now holds.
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
    /// RSS feeds, their items and filters, through CgiCtrl as NasVM and Dlg_Rss_Filter call it;
    /// the feed is a small RSS 2.0 file given by its path.
    /// </summary>
    public class RssTests : DeviceTest
    {
        /// <summary>
        /// The first item has a 2048-byte torrent enclosure and the second only a link. The items
        /// test expects the enclosure URL over the link for the first item, and 2048 bytes shown as
        /// 2 KB.
        /// </summary>
        private const string FEED = "<rss version=\"2.0\"><channel><title>Chan</title>"
            + "<item><title>Ep 1</title><link>http://feed.test/1</link>"
            + "<enclosure url=\"http://feed.test/1.torrent\" length=\"2048\" type=\"application/x-bittorrent\"/></item>"
            + "<item><title>Ep 2</title><link>http://feed.test/2</link></item></channel></rss>";

        [Fact]
        public void Feeds_AddListEditRemove()
        {
            string url = WriteFeed();
            // The name holds & and spaces, which must come back unchanged.
            Assert.Equal(0, Cgi.RssFeedAdd("News & Music", url, 30));

            RSSFeedData feed = Feeds().Single();
            Assert.Equal(new object[] { "News & Music", url, 30 }, new object[] { feed.Name, feed.Url, feed.UpdateInterval });

            // The edit sends a new RSSFeedData that carries only the feed's ID; the ID picks which
            // feed changes.
            Assert.Equal(0, Cgi.RssFeedEdit(new RSSFeedData { ID = feed.ID, Name = "Renamed", Url = url, UpdateInterval = 60 }));
            Assert.Equal("Renamed 60", Feeds().Select(x => x.Name + " " + x.UpdateInterval).Single());

            Assert.Equal(0, Cgi.RssFeedDelete(feed.ID));
            Assert.Empty(Feeds());
        }

        /// <summary>
        /// A failed reading keeps the items shown before.
        /// </summary>
        [Fact]
        public void Items_ListedAndKeptOnFailure()
        {
            string url = WriteFeed();
            Cgi.RssFeedAdd("", url, 30);
            // Only the ID is set, and RSSItemList fills ItemList for that feed.
            var data = new RSSFeedData { ID = Feeds().Single().ID };

            Assert.Equal(0, Cgi.RSSItemList(ref data));
            // The item with no enclosure falls back to its link and has an empty Size, hence the
            // trailing space.
            Assert.Equal(new[] { "Ep 1 http://feed.test/1.torrent 2 KB", "Ep 2 http://feed.test/2 " },
                         data.ItemList.Select(x => x.Title + " " + x.Url + " " + x.Size));

            // With the feed file gone, the next reading fails with Device.ERR_READ, while data
            // still holds the two items from before.
            File.Delete(url);
            Assert.Equal(Device.ERR_READ, Cgi.RSSItemList(ref data));
            Assert.Equal(2, data.ItemList.Count);
        }

        /// <summary>
        /// Dlg_Rss_Filter: a new filter has only a name and the default folder (no feed yet); OK
        /// sends each filter's view-model data with RSSFilterEdit.
        /// </summary>
        [Fact]
        public void Filters_AddEditRemoveList()
        {
            Cgi.RssFeedAdd("", WriteFeed(), 30);
            int feedId = Feeds().Single().ID;
            Assert.Equal(0, Cgi.RSSFilterAdd(new RSSFilterData { Name = "f1", Dir = "/home" }));
            RSSFilterData filter = Filters().Single();
            Assert.Equal("f1 /home", filter.Name + " " + filter.Dir);

            // The feed is given only here, through the view model, together with Include, no
            // TimePeriod and a one-day limit.
            var vm = new RSSFilterDataVM(filter) { FeedID = feedId, Include = "ep,hd", TimePeriod = null, TimeLimit = TimeLimitOptions.T_PAST_DAY_ONE };
            // Moving Q_720P from DisEnableTVQuality to EnableTVQuality leaves it as the only
            // enabled quality read back.
            vm.EnableTVQuality.Add(TVQuality.Q_720P);
            vm.DisEnableTVQuality.Remove(TVQuality.Q_720P);
            Assert.Equal(0, Cgi.RSSFilterEdit(vm.GetData()));

            filter = Filters().Single();
            // T_PAST_DAY_ONE reaches the device as TimeLimit 86400, one day in seconds (24 ×
            // 3600), and Dir keeps /home from the add.
            Assert.Equal(new object[] { feedId, "ep,hd", 86400, "/home" }, new object[] { filter.FeedID, filter.Include, filter.TimeLimit, filter.Dir });
            Assert.Equal(new[] { TVQuality.Q_720P }, filter.EnableTVQuality);

            Assert.Equal(0, Cgi.RSSFilterDelete(filter.ID));
            Assert.Empty(Filters());
        }

        /// <summary>
        /// Each call overwrites the same feed.xml under Root and returns its path, which serves as
        /// the feed URL.
        /// </summary>
        private string WriteFeed()
        {
            string path = Path.Combine(Root, "feed.xml");
            File.WriteAllText(path, FEED);
            return path;
        }

        private List<RSSFeedData> Feeds()
        {
            var list = new List<RSSFeedData>();
            Cgi.GetRssFeedsList(ref list, "", "");
            return list;
        }

        private List<RSSFilterData> Filters()
        {
            var list = new List<RSSFilterData>();
            Cgi.RSSFilterList(ref list);
            return list;
        }
    }
}
