/*
 * Plain data holders that carry a download client's settings, task lists, tracker, RSS and search
 * state between the kernel and the interface. Instance fields are all public and writable, and the
 * classes hold no logic beyond copying, ToString and two index lookups. Several types offer Copy
 * methods built on MemberwiseClone. Those in TorrentListData and RSSFeedData also rebuild one
 * nested list so the copy gets its own entries, while the rest copy only the top object and leave
 * any lists shared with the source. TVQuality and TimeLimitOptions pair fixed arrays with matching
 * constants so a stored value can be mapped back to its array position.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using ASTComAPI;

namespace DownloadAssistant.Kernel
{
    public class SearchSiteData
    {
        public bool Enable;         //是否启用
        public bool NewEnableState; //新的启用状态
        public string Name;         //站点名字
        public string Url;          //站点URL
        public string Version;      //版本号
        public bool Account_Support;//是否支持账号
        public bool Custom;         //是否是用户自定义的
        public string Account;      //账号名
        public string Password;     //密码
    }

    /// <summary>
    /// ArrynSche starts as an empty list, so entries (one int array each) have to be added before
    /// anything indexes into it.
    /// </summary>
    public class SchedulerData
    {
        public bool EnableScheduler;             //是否启用计划任务
        public bool EnableMaxDownloadSpeed;      //是否启用最大下载速度
        public bool EnableMaxUploadSpeed;        //是否启用最大上传速度
        //七天的时间表
        public List<int[]> ArrynSche = new List<int[]>();
        //速度预制
        public int MaxDownloadSpeed;
        public int MaxUploadSpeed;
        /// <summary>
        /// Weekday abbreviations ordered from Sunday at index 0 to Saturday at index 6; being
        /// static, the array is shared by every instance, and readonly blocks reassignment but not
        /// changes to its elements.
        /// </summary>
        public static readonly string[] WeekDayName = { "sun", "mon", "tue", "wed", "thu", "fri", "sat" };
    }

    public class PreferenceData
    {
        public string DefaultDLDir;         //默认下载目录
        public string WatchDir;             //监视目录
        public bool EnableShareRatio;       //是否启用目标分享率
        public bool EnableAutoRemove;       //是否在达到目标分享率后，自动移除任务
        public bool EnableGuide;            //是否启用端口映射
        public bool EnableEncryption;       //是否启用bt通讯加密
        public bool EnableDHT;              //是否启用DHT
        public bool EnableMaxDLRate;        //是否启用最大下载速度
        public bool EnableMaxUPRate;        //是否启用最大上传速度
        public bool EnableHttpFtpSpeedLimit;//是否启用Http/Ftp上传下载速度限制        
        
        public bool EnableWatchDir;         //是否启用监控目录
        public bool EnablePushNotfy;        //是否启用推送通知

        public int Port;                    //BT监听端口
        public int ShareRatio;              //目标分享率
        public int HttpFtpSpeedLimit;       //Http/Ftp上传下载速度限制
        public int MaxUPRate;               //最大上传速度
        public int MaxConn;                 //最大连接数
        public int MaxConnPerPeer;          //每个Peer的最大连接数
        public int MaxDLRate;               //最大下载速度
        public int MaxDLNumber;             //最大下载数 
        public bool EnableIncomplete;       //是否启用自动移动下载完成的文件  
        public bool IgnoreOtherUser;        //忽略其他用户的下载任务
        public string IncompleteDir;        //下载完成后自动移动的目录
        public bool WatchDirError;          //监控目录时发现torrent种子文件时错误
        /// <summary>
        /// Initialized with each PreferenceData so a fresh object has a non-null Scheduler; the
        /// initializer does not stop later code assigning null.
        /// </summary>
        public SchedulerData Scheduler = new SchedulerData();   //计划任务
        /// <summary>
        /// Starts empty rather than null, so a new object can be iterated or added to without a
        /// null check.
        /// </summary>
        public List<SearchSiteData> SearchSiteList = new List<SearchSiteData>();    //搜索列表
    }
    //用于界面传递上传torrent种子文件的相应的信息
    public class UpTorrentData
    {
        public string Name;                         //种子名
        public string TorrentPath;                  //torrent文件路径
        public string Size;                         //字符串格式的大小
        /// <summary>
        /// Numeric size kept beside the display string Size; they are separate fields and nothing
        /// here keeps them in step.
        /// </summary>
        public long m_ullSize;                      //实际上大小            
        public List<TorrentContent> Content = new List<TorrentContent>();   //种子包含文件
    }
    //种子包含文件的信息
    public class TorrentContent
    {
        public int FileId;              //文件在种子中的Index
        public string Name;             //文件名
        public string FileSize;         //字符串格式的文件大小
        public string FileDownloaded;   //字符串格式的下载量
        public string FilePercent;      //字符串格式的百分比文件
        public bool FileWanted;         //文件是否为想下载的
        public long LongSize;           //实际的文件大小
        public double DownloadedSize;   //实际下载的文件大小
    }
    //tracker信息
    public class TrackerData
    {
        public int TrackerID;           //ID号
        public string TrackerName;      //tracker域名名
        public string TrackerStatus;    //tracker状态
        public long TrackerNextUpdate;
        public int Seeds;               //种子数
        public int Peers;               //下载数
        //复制函数
        public TrackerData Copy() { return MemberwiseClone() as TrackerData; }
        /// <summary>
        /// Returns the tracker name so anything that formats the object as text, such as a list
        /// control, shows it. The Copy above is a MemberwiseClone, and since every field is a value
        /// type or an immutable string, the clone shares no mutable state with the source.
        /// </summary>
        public override string ToString() { return TrackerName; }
    }
    //以后为任务的信息
    public class TorrenInfo
    {
        public string Download_Dir;     //下载目录
        public string File_Folder;
        public string Download_Rate;    //当前下载速度
        public string Upload_Rate;      //当前上传速度
        public string ETA;              //预计剩余下载时间
        public string Name;             //任务显示名字
        public int ID;                  //任务ID
        public string Owner;            //创建者
        public string Percent;          //字符串格式的当前下载进度
        public string Torrent_Path;      //任务Torrent文件路径
        public int Position;            //为下载队列的位置
        public double Share_Ratio;      //当前分享率
        public string Size;             //字符串格式的任务总大小
        public string Status;           //当前状态
        public int ErrorCode;           //错误代码
        public string Type;             //任务类别
        public long Complete_Time;      //下载完成的时间
        public int QueuePosition_Active;//当前正在下载的任务的通道号，无法下载的以及未开始的为0
        public string StrID;            //字符串格式的ID
        public string CreateDate;       //创建日期
        public string TimeElapsed;      //时间经过
        public string RemainingTime;    //剩余下载时间
        public string Downloaded;       //可用数据大小
        public string Uploaded;         //已经上传数据大小
        public int Seeds;               //种子数
        public int Peers;               //下载数
        public string DownloadSpeed;    //下载速度
        public string UploadedSpeed;    //上传速度
        public string TorrentFile;      //种子文件

        //tracker列表
        public List<TrackerData> TrackerList = new List<TrackerData>();
        //种子 文件列表信息
        public List<TorrentContent> TorrentContent = new List<TorrentContent>();
        //复制函数
        public TorrenInfo Copy() { return MemberwiseClone() as TorrenInfo; }
        /// <summary>
        /// The Copy above is a shallow MemberwiseClone: the clone gets its own scalar and string
        /// fields but shares the TrackerList and TorrentContent list objects with the original, so
        /// adding a tracker through one shows up in the other.
        /// </summary>
        public override string ToString() { return Name; }
    }
    //任务列表信息
    public class TorrentListData 
    {
        public int Active;                                                          //活动任务数
        public int All;                                                             //总任务数
        public int Completed;                                                       //完成的任务数
        public int Downloading;                                                     //正在下载的任务数
        public string TotalDownloadSpeed;                                           //总下载速度
        public string TotalUploadSpeed;                                             //总上传速度
        public string Sortby;                                                       //标记是以上传速度哪一项来排序的
        public string Orderby;                                                      //标记是升序还是降序
        public string Filter;                                                       //标记的排序的类别
        public List<TorrenInfo> TorrentFiles = new List<TorrenInfo>();              //任务列表
        //深层复制
        public TorrentListData Copy() 
        {
            // The clone starts with its counters and speed strings copied but TorrentFiles still
            // pointing at the source's list; the loop below replaces that reference.
            TorrentListData that = MemberwiseClone() as TorrentListData; 
            List < TorrenInfo> tempList = new List<TorrenInfo>();

            // At this point that.TorrentFiles is the same list object as this.TorrentFiles, and a
            // null entry would throw on x.Copy().
            foreach (TorrenInfo x in that.TorrentFiles)
            {
                tempList.Add(x.Copy());
            }
            // For a source with three tasks, the copy now holds three new TorrenInfo objects, so
            // editing copy.TorrentFiles[0].Status leaves the source untouched; each entry's
            // TrackerList and TorrentContent stay shared, because TorrenInfo.Copy is shallow.
            that.TorrentFiles = tempList;
            return that;
        }
    }

    public class RSSItem
    {
        public int ID;
        public int FeedId;
        public string Title;
        public string Link;
        public string Url;
        public string Size;
        public int Age;

        /// <summary>
        /// Every field is a value type or a string, so this clone is fully independent of the
        /// source item.
        /// </summary>
        public RSSItem Copy() { return MemberwiseClone() as RSSItem; }
    }

    public class RSSFeedData
    {
        public int ID;
        public string Name;
        public string Url;
        public string LastTime;
        public bool IsUpdate;
        public int UpdateInterval;
        public int ErrorCode;
        public List<RSSItem> ItemList = new List<RSSItem>();

        public RSSFeedData Copy() 
        {
            // Same pattern as TorrentListData.Copy: clone the scalars, then give the clone a fresh
            // ItemList of copied items, so edits to items in either feed stay separate.
            RSSFeedData that = MemberwiseClone() as RSSFeedData;
            List<RSSItem> list = new List<RSSItem>();
            foreach (var v in that.ItemList)
                list.Add(v.Copy());
            that.ItemList = list;
            return that; 
        }
    }

    public class RSSFilterData
    {
        public int ID;
        public int FeedID;
        public string Name;
        public string LastCheck;
        public string Include;
        public string Exclude;
        public bool TVEnable;
        public List<string> EnableTVQuality = new List<string>();
        public List<string> DisEnableTVQuality = new List<string>();
        public int SeasonStart;
        public int SeasonEnd;
        public int EpisodeStart;
        public int EpisodeEnd;
        public bool CheckInterval;
        public int UpdateInterval;
        public bool IsAuto;
        public string Dir;              //下载目录
        public string SaveDir;
        public string SaveFeeds;        //保存Feeds
        public bool Modified;           //临时作为修改过没有的标志
        public int TimeLimit;           //时间限制


        /// <summary>
        /// Shallow clone: EnableTVQuality and DisEnableTVQuality remain the same list objects in
        /// both copies, so adding a quality to one changes the other.
        /// </summary>
        public RSSFilterData Copy(){return MemberwiseClone() as RSSFilterData;}
    }

    public class TVQuality
    {
        /// <summary>
        /// The Q_ constants below repeat these 16 labels in the same order, so GetNameIndex(Q_HDTV)
        /// returns 10 and NameList[10] gives back "HDTV".
        /// </summary>
        public static readonly string[] NameList ={"1080p", "1080i", "720p",
            "WebRip", "TVRip", "SVCD", "SatRip", "PDTV",
            "HR_PDTV", "HR_HDTV", "HDTV", "DVDScr", "DVDRip", "DVDR", "DVBRip", "DSRip"};
        public const string Q_1080P = "1080p";
        public const string Q_1080I = "1080i";
        public const string Q_720P = "720p";
        public const string Q_WEBRIP = "WebRip";
        public const string Q_TVRIP = "TVRip";
        public const string Q_SVCD = "SVCD";
        public const string Q_SATRIP = "SatRip";
        public const string Q_PDTV = "PDTV";
        public const string Q_HR_PDTV = "HR_PDTV";
        public const string Q_HR_HDTV = "HR_HDTV";
        public const string Q_HDTV = "HDTV";
        public const string Q_DVDSCR = "DVDScr";
        public const string Q_DVDRIP = "DVDRip";
        public const string Q_DVDR = "DVDR";
        public const string Q_DVBRIP = "DVBRip";
        public const string Q_DSRIP = "DSRip";
        public static int GetNameIndex(string QualityName)
        {
            // Array.IndexOf compares strings with case-sensitive equality, so "720p" gives 2,
            // while "720P", null or an unknown label gives -1, and indexing NameList with -1 would
            // throw.
            return Array.IndexOf(NameList, QualityName);
        }
    }

    public class TimeLimitOptions
    {
        /// <summary>
        /// Time windows in seconds, from 0 for no limit up to 28 days; entry 1 is 3 * 60 * 60 =
        /// 10800 and the last is 28 * 86400 = 2419200, well inside int range.
        /// </summary>
        public static readonly int[] TimeList ={0,
                                   0 + 3 * 60 * 60, 0 + 6 * 60 * 60, 0 + 12 * 60 * 60,
                                   0 + 1 * 24 * 60 * 60, 0 + 3 * 24 * 60 * 60, 0 + 7 * 24 * 60 * 60, 
                                   0 + 14 * 24 * 60 * 60,0 + 21 * 24 * 60 * 60, 0 + 28 * 24 * 60 * 60
                                  };
        /// <summary>
        /// Each constant equals the TimeList entry at the same position, for example T_PAST_WEEK
        /// (604800) at index 6.
        /// </summary>
        public const int T_NO_LIMITATION = 0;
        public const int T_PAST_HOURS_THREE = 0 + 3 * 60 * 60;
        public const int T_PAST_HOURS_SIX = 0 + 6 * 60 * 60;
        public const int T_PAST_HOURS_TWELVE = 0 + 12 * 60 * 60;
        public const int T_PAST_DAY_ONE = 0 + 1 * 24 * 60 * 60;
        public const int T_PAST_DAYS_THREE = 0 + 3 * 24 * 60 * 60;
        public const int T_PAST_WEEK = 0 + 7 * 24 * 60 * 60;
        public const int T_PAST_WEEKS_TWO = 0 + 14 * 24 * 60 * 60;
        public const int T_PAST_WEEKS_THREE = 0 + 21 * 24 * 60 * 60;
        public const int T_PAST_MONTH = 0 + 28 * 24 * 60 * 60;
        public static int GetTimeIndex(int timeSec)
        {
            // Only exact matches are found: 10800 maps to 1 and 0 maps to 0, but a value between
            // steps such as 7200 returns -1.
            return Array.IndexOf(TimeList, timeSec);
        }
    }

    public class TorrentSearchResult
    {
            public string Category;
            public string Date;//raw
            public string Hash;
            public string Link;
            public int Peers;
            public int Seeds;
            public string Site;
            public string Size;
            public int Age;
            public string Title;
            public string TorrentPath;
    }

    public class TorrentSearchData
    {
        public int SearchID;
        public string QuryName;
        public int Total;
        public bool Finished;
        public string CurFilter;
        public string CurCategory;
        public string SortBy;
        public string OrderBy;
        /// <summary>
        /// Both lists start empty, so a new search object can be filled or enumerated without a
        /// null check.
        /// </summary>
        public List<TorrentSearchResult> SearchResult = new List<TorrentSearchResult>();
        public List<string> Category = new List<string>();
    }

}
