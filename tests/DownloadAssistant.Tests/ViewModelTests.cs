/*
 * Tests the view-model rules in memory, and uses the device only in the refresh test.
 * TorrentListVM's status filters and refresh, the TRItemCollection ordering, and the list updates
 * of the RSS filter, RSS item and search result view models are covered, along with TreeViewVM
 * check states. Each update test gives a new list, then checks the resulting order and, with
 * Assert.Same, that a row kept by its ID or link is the same view-model object, so state held on
 * it survives.
 */
using System.Collections.Generic;
using System.Linq;
using DownloadAssistant.Kernel;
using DownloadAssistant.ViewModel;
using Xunit;

namespace DownloadAssistant.Tests
{
    /// <summary>
    /// The view-model rules that the refresh and the lists rest on.
    /// </summary>
    public class ViewModelTests : DeviceTest
    {

        [Theory]
        [InlineData(TorrentStatusVM.Status.ALL, "1,2,3,4,5")]
        [InlineData(TorrentStatusVM.Status.Download, "1,2")]
        [InlineData(TorrentStatusVM.Status.Complete, "3,4")]
        [InlineData(TorrentStatusVM.Status.Active, "1,3")]
        [InlineData(TorrentStatusVM.Status.Inactive, "2,4,5")]
        public void TorrentList_StatusFilters(TorrentStatusVM.Status status, string expected)
        {
            // IDs 1 to 5 get these states in order. Download shows Downloading and Queued,
            // Complete shows Seeding and Finished, Active shows Downloading and Seeding, and
            // Inactive shows the rest.
            string[] states = { "Downloading", "Queued", "Seeding", "Finished", "Stopped" };
            // The counts come from data, not from the rows. StatusCollection shows 5,2,2,2,3,
            // where Inactive's 3 matches All 5 minus Active 2.
            var data = new TorrentListData { All = 5, Active = 2, Completed = 2, Downloading = 2 };
            data.TorrentFiles.AddRange(states.Select((s, i) => new TorrenInfo { ID = i + 1, Type = "BT", Status = s }));
            // CurSelTorrentInfoList is given an empty list before the first UpdateList.
            var vm = new TorrentListVM { CurSelTorrentInfoList = new List<object>() };
            vm.UpdateList(data);

            // StatusCollection is indexed by the enum's value, so its order has to match
            // TorrentStatusVM.Status.
            vm.CurSelStatus = vm.StatusCollection[(int)status];

            Assert.Equal(expected, string.Join(",", vm.TorrentInfoCollection.Select(x => x.ID)));
            Assert.Equal(new[] { 5, 2, 2, 2, 3 }, vm.StatusCollection.Select(x => x.Count));
        }

        /// <summary>
        /// NasVM's refresh: the list fetched into a copy of the view-model's data, then UpdateList;
        /// rows follow the queue, keep their view-model and selection, and leave when removed.
        /// </summary>
        [Fact]
        public void TorrentList_FollowsRefreshAndKeepsSelection()
        {
            AddMagnets(3);
            var vm = new TorrentListVM { CurSelTorrentInfoList = new List<object>() };
            // UpdateList returns true here when rows were added, false after a reorder alone, and
            // true again after a removal.
            Assert.True(Refresh(vm));
            TorrenInfoVM row = vm.TorrentInfoCollection[2];
            vm.CurSelTorrentInfo = row;
            vm.CurSelTorrentInfoList.Add(row);

            Cgi.QueueMove(row.ID + ",", "up");
            Assert.False(Refresh(vm));

            Assert.Equal("t1,t3,t2", string.Join(",", vm.TorrentInfoCollection.Select(x => x.Name)));
            // After the move the row is the same object at index 1, still current and still
            // IsSelected.
            Assert.Same(row, vm.TorrentInfoCollection[1]);
            Assert.Same(row, vm.CurSelTorrentInfo);
            Assert.True(row.IsSelected);

            Cgi.TorrentRemove(row.ID + ",", 0);
            Assert.True(Refresh(vm));
            Assert.Equal("t1,t2", string.Join(",", vm.TorrentInfoCollection.Select(x => x.Name)));
        }

        [Fact]
        public void TRItems_KeepSearchesAheadOfFeeds()
        {
            var items = new TRItemCollection();
            // Searches stay ahead of feeds, with the newest search first. Adding 11 after 10 gives
            // S11,S10, while feeds keep the order they were given.
            items.UpdateRssFeeds(Feeds(1, 2));
            items.UpdateSearchList(Searches(10));
            items.UpdateSearchList(Searches(10, 11));
            Assert.Equal("S11,S10,R1,R2", Ids(items));

            items.UpdateSearchList(Searches(11));
            // Dropping search 10 and reordering feeds to 2,1,3 updates the collection in place.
            items.UpdateRssFeeds(Feeds(2, 1, 3));
            Assert.Equal("S11,R2,R1,R3", Ids(items));

            // Feeds missing from the new list are removed, and the search is left alone.
            items.UpdateRssFeeds(Feeds(1));
            Assert.Equal("S11,R1", Ids(items));
        }

        [Fact]
        public void TRItems_FeedAddedWhileAnotherRemoved()
        {
            var items = new TRItemCollection();
            items.UpdateRssFeeds(Feeds(1, 2));

            // One feed removed and one added in the same update gives R2,R3.
            items.UpdateRssFeeds(Feeds(2, 3));

            Assert.Equal("R2,R3", Ids(items));
        }

        [Fact]
        public void RssFilters_FilterAddedWhileAnotherRemoved()
        {
            var vm = new RSSFilterListVM(Filters(1, 2));

            // As with feeds, a removal and an addition in one update give 2,3.
            vm.UpdateList(Filters(2, 3));

            Assert.Equal("2,3", string.Join(",", vm.FilterCollection.Select(x => x.ID)));
        }

        /// <summary>
        /// The cases are a removal with a reorder, an item added at the end and one added at the
        /// front.
        /// </summary>
        [Theory]
        [InlineData("1,2,3", "3,1")]
        [InlineData("1,2", "1,2,3")]
        [InlineData("1,2", "3,1,2")]
        public void RssItems_FollowTheFeed(string before, string after)
        {
            var vm = new RSSFeedDataVM(new RSSFeedData());
            vm.UpdateItemList(Items(before));
            RSSItemVM first = vm.ItemList[0];

            vm.UpdateItemList(Items(after));

            Assert.Equal(after, string.Join(",", vm.ItemList.Select(x => x.ID)));
            // Item 1's view model is kept through every case.
            Assert.Same(first, vm.ItemList.Single(x => x.ID == 1));
        }

        [Theory]
        [InlineData("a,b,c", "c,a")]
        [InlineData("a,b", "a,b,c")]
        [InlineData("a,b", "c,a,b")]
        [InlineData("a,b", "b,a,b")]
        public void SearchResults_FollowTheList(string before, string after)
        {
            var vm = new TorrentSearchDataVM(new TorrentSearchData { SearchResult = Results(before) });
            TorrentSearchResultVM first = vm.SearchResult[0];

            vm.UpdateResultList(Results(after));

            Assert.Equal(after, string.Join(",", vm.SearchResult.Select(x => x.Link)));
            Assert.Same(first, vm.SearchResult.Single(x => x.Link == "a"));
        }

        /// <summary>
        /// Checking a folder checks its children; the parent is checked or unchecked only when
        /// all children agree, else mixed (null). A folder not yet expanded holds a null child.
        /// </summary>
        [Fact]
        public void TreeView_CheckStates()
        {
            var parent = new TreeViewVM();
            var a = new TreeViewVM { Parent = parent };
            var b = new TreeViewVM { Parent = parent };
            parent.Children.Add(a);
            parent.Children.Add(b);
            // b's null child has to be skipped both when the parent's check passes down and when
            // b's own state changes.
            b.Children.Add(null);

            parent.IsChecked = true;
            Assert.Equal(new bool?[] { true, true }, new[] { a.IsChecked, b.IsChecked });
            // a false and b true gives the parent null; both false give false; both true give
            // true.
            a.IsChecked = false;
            Assert.Null(parent.IsChecked);
            b.IsChecked = false;
            Assert.False(parent.IsChecked);
            // The chained assignment sets b first and then a, so the parent is worked out again
            // after each.
            a.IsChecked = b.IsChecked = true;
            Assert.True(parent.IsChecked);
        }

        private bool Refresh(TorrentListVM vm)
        {
            // GetData gives a copy of the view model's data. GetTorrentList fills that copy, and
            // UpdateList then works the result into the rows shown.
            TorrentListData data = vm.GetData();
            Assert.Equal(0, Cgi.GetTorrentList(ref data, "", "position", "asc"));
            return vm.UpdateList(data);
        }

        private static List<RSSFeedData> Feeds(params int[] ids)
        {
            return ids.Select(x => new RSSFeedData { ID = x, Name = "R" + x }).ToList();
        }

        private static List<RSSFilterData> Filters(params int[] ids)
        {
            return ids.Select(x => new RSSFilterData { ID = x }).ToList();
        }

        private static List<TorrentSearchData> Searches(params int[] ids)
        {
            return ids.Select(x => new TorrentSearchData { SearchID = x, QuryName = "S" + x }).ToList();
        }

        private static string Ids(TRItemCollection items)
        {
            // S marks a search and R a feed, so one string shows both order and kind.
            return string.Join(",", items.Select(x => (x.ItemType == TRItemType.SEARCH ? "S" : "R") + x.ID));
        }

        private static RSSFeedData Items(string ids)
        {
            var data = new RSSFeedData();
            // Builds a feed whose ItemList holds items with the given comma-separated IDs, in
            // order.
            data.ItemList.AddRange(ids.Split(',').Select(x => new RSSItem { ID = int.Parse(x) }));
            return data;
        }

        private static List<TorrentSearchResult> Results(string links)
        {
            return links.Split(',').Select(x => new TorrentSearchResult { Link = x }).ToList();
        }
    }
}
