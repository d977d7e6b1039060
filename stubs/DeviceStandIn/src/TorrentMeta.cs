// Stand-in for the storage device's web API (not rebuilt: a plain stand-in): what the device reads
// from a .torrent file or a magnet link, with a small bencode reader.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;

namespace DeviceStandIn
{
    /// <summary>
    /// Name, files, trackers and info-hash of a torrent; Data holds the .torrent file itself
    /// (null for a magnet link).
    /// </summary>
    public class TorrentMeta
    {
        #region Attributes

        public string Name { get; private set; }

        public string InfoHash { get; private set; }

        public byte[] Data { get; private set; }

        public List<KeyValuePair<string, long>> Files { get; private set; } = new List<KeyValuePair<string, long>>();

        public List<string> Trackers { get; private set; } = new List<string>();

        public long TotalSize
        {
            get { return Files.Sum(x => x.Value); }
        }

        #endregion Attributes

        #region Methods

        /// <summary>
        /// Reads a .torrent file; null when it is not bencoded or has no info dictionary.
        /// </summary>
        public static TorrentMeta Parse(byte[] data)
        {
            try
            {
                var reader = new BencodeReader(data);
                var root = (Dictionary<string, object>)reader.Next();
                var info = (Dictionary<string, object>)root["info"];
                var meta = new TorrentMeta { Data = data, Name = Text(info["name"]) };

                object files;
                if (info.TryGetValue("files", out files))
                {
                    foreach (Dictionary<string, object> file in (List<object>)files)
                    {
                        var path = ((List<object>)file["path"]).Select(Text);
                        meta.Files.Add(new KeyValuePair<string, long>(meta.Name + "/" + string.Join("/", path), (long)file["length"]));
                    }
                }
                else
                {
                    meta.Files.Add(new KeyValuePair<string, long>(meta.Name, (long)info["length"]));
                }

                object list;
                if (root.TryGetValue("announce-list", out list))
                {
                    foreach (List<object> tier in (List<object>)list)
                    {
                        meta.Trackers.AddRange(tier.Select(Text));
                    }
                }
                else if (root.TryGetValue("announce", out list))
                {
                    meta.Trackers.Add(Text(list));
                }
                meta.Trackers = meta.Trackers.Distinct().ToList();

                byte[] infoBytes = new byte[reader.InfoEnd - reader.InfoStart];
                Array.Copy(data, reader.InfoStart, infoBytes, 0, infoBytes.Length);
                meta.InfoHash = Convert.ToHexString(SHA1.HashData(infoBytes)).ToLowerInvariant();
                return meta;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Reads a magnet link (xt=urn:btih:HASH, dn, tr); null when it carries no hash.
        /// </summary>
        public static TorrentMeta FromMagnet(string link)
        {
            if (!link.StartsWith("magnet:?", StringComparison.OrdinalIgnoreCase)) return null;

            var meta = new TorrentMeta();
            foreach (string pair in link.Substring("magnet:?".Length).Split('&'))
            {
                int eq = pair.IndexOf('=');
                if (eq < 0) continue;
                string key = pair.Substring(0, eq);
                string value = WebUtility.UrlDecode(pair.Substring(eq + 1));
                if (key == "xt" && value.StartsWith("urn:btih:", StringComparison.OrdinalIgnoreCase))
                    meta.InfoHash = value.Substring("urn:btih:".Length).ToLowerInvariant();
                else if (key == "dn")
                    meta.Name = value;
                else if (key == "tr")
                    meta.Trackers.Add(value);
            }
            if (string.IsNullOrEmpty(meta.InfoHash)) return null;
            if (string.IsNullOrEmpty(meta.Name)) meta.Name = meta.InfoHash;
            return meta;
        }

        private static string Text(object value)
        {
            return Encoding.UTF8.GetString((byte[])value);
        }

        #endregion Methods

        #region BencodeReader

        /// <summary>
        /// Bencode values: long (i..e), byte[] (len:bytes), List&lt;object&gt; (l..e),
        /// Dictionary&lt;string, object&gt; (d..e). Remembers where the top-level "info" value lies.
        /// </summary>
        private class BencodeReader
        {
            public BencodeReader(byte[] data)
            {
                _data = data;
            }

            public int InfoStart { get; private set; }

            public int InfoEnd { get; private set; }

            public object Next()
            {
                byte c = _data[_pos];
                if (c == 'l' || c == 'd')
                {
                    _pos++;
                    var list = new List<object>();
                    var dict = new Dictionary<string, object>();
                    while (_data[_pos] != 'e')
                    {
                        if (c == 'l')
                        {
                            list.Add(Next());
                            continue;
                        }
                        string key = Text(Next());
                        int start = _pos;
                        dict[key] = Next();
                        // The outer "info" is read last, so it wins over any nested one.
                        if (key == "info")
                        {
                            InfoStart = start;
                            InfoEnd = _pos;
                        }
                    }
                    _pos++;
                    return c == 'l' ? list : dict;
                }
                int end = Array.IndexOf(_data, c == 'i' ? (byte)'e' : (byte)':', _pos);
                long number = long.Parse(Encoding.ASCII.GetString(_data, _pos + (c == 'i' ? 1 : 0), end - _pos - (c == 'i' ? 1 : 0)));
                _pos = end + 1 + (c == 'i' ? 0 : (int)number);
                return c == 'i' ? (object)number : _data.AsSpan(end + 1, (int)number).ToArray();
            }

            private readonly byte[] _data;

            private int _pos;
        }

        #endregion BencodeReader
    }
}
