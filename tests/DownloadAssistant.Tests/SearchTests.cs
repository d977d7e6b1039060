using System.Collections.Generic;
using System.Linq;
using DownloadAssistant.Kernel;
using Xunit;

namespace DownloadAssistant.Tests
{
    /// <summary>
    /// Torrent search over the stand-in's catalogue, through CgiCtrl as NasVM calls it.
    /// </summary>
    public class SearchTests : DeviceTest
    {
        /// <summary>
        /// NasVM.AddTorrentSearch: the request, then the index until this search is finished;
        /// then results and categories; then delete by name.
        /// </summary>
        [Fact]
        public void Search_RequestIndexResultsCategoriesDelete()
        {
            var search = new TorrentSearchData();
            Assert.Equal(0, Cgi.GetSearchTorrentResquest("Ubuntu", ref search));
            TorrentSearchData done = Index(search.SearchID);
            Assert.Equal(2, done.Total);

            var categories = new List<string>();
            Assert.Equal(0, Cgi.GetSearchTorrentCategory("Ubuntu", ref categories));
            Assert.Equal(new[] { "Software" }, categories);

            Assert.Equal(0, Cgi.TorrentSearchDelete("Ubuntu"));
            var index = new List<TorrentSearchData>();
            Cgi.GetSearchTorrentResponseIndex(ref index);
            Assert.Empty(index);
        }

        /// <summary>
        /// With no sort chosen (a new search) the results come by seeds, most first.
        /// </summary>
        [Theory]
        [InlineData(null, null, "Ubuntu Server 24.04 amd64|Ubuntu Desktop 24.04 amd64")]
        [InlineData("desc", "size", "Ubuntu Desktop 24.04 amd64|Ubuntu Server 24.04 amd64")]
        public void Results_FollowTheChosenSort(string orderBy, string sortBy, string expected)
        {
            var search = new TorrentSearchData();
            Cgi.GetSearchTorrentResquest("Ubuntu", ref search);
            Index(search.SearchID);
            var results = new List<TorrentSearchResult>();

            Assert.Equal(0, Cgi.GetSearchTorrentResponse("Ubuntu", "", "", orderBy, sortBy, ref results));

            Assert.Equal(expected, string.Join("|", results.Select(x => x.Title)));
            Assert.All(results, x => Assert.StartsWith("magnet:", x.TorrentPath));
        }

        private TorrentSearchData Index(int searchId)
        {
            var list = new List<TorrentSearchData>();
            for (int i = 0; i < 10; i++)
            {
                Assert.Equal(0, Cgi.GetSearchTorrentResponseIndex(ref list));
                TorrentSearchData data = list.Single(x => x.SearchID == searchId);
                if (data.Finished) return data;
            }
            throw new Xunit.Sdk.XunitException("search never finished");
        }
    }
}
