using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Xml;
using Microsoft.Win32;
using Tallatix.InternetUpdate.BL;
using Tallatix.InternetUpdate.BL.Marketing;
using Xunit;

namespace Tests.InfoService
{
    /// <summary>
    /// The feed files: the feed list the start reads, the conditional download of a check, and the context
    /// help the start searches for the telemetry trigger.
    /// </summary>
    [Collection("InfoService")]
    public class FeedTests
    {
        private const int Port = 17300;
        private readonly InfoServiceFixture _fixture;

        public FeedTests(InfoServiceFixture fixture)
        {
            _fixture = fixture;
        }

        private static string Feed(string kind, string id, string url, string destination) =>
            $"<?xml version=\"1.0\" encoding=\"utf-8\"?><Feeds><{kind} id=\"{id}\"><Url>{url}</Url>{destination}</{kind}></Feeds>";

        [Fact]
        public void LoadFeedList_ReadsEveryFeedFileOfTheRegisteredFolder()
        {
            var news = Path.Combine(_fixture.Root, "news");
            using (var key = Registry.LocalMachine.CreateSubKey(InfoServiceFixture.DirectoriesKey))
                key.SetValue("News", news);
            var help = Path.Combine(_fixture.Root, "hilfe");
            var files = new Dictionary<string, string>
            {
                ["news.feed"] = Feed("LxFeed", "news", "http://127.0.0.1/feeds/news.xml",
                    $@"<RegistryDestination>HKLM\{InfoServiceFixture.DirectoriesKey}\News</RegistryDestination>"),
                ["hilfe.feed"] = Feed("LxContextHelp", "hilfe", "http://127.0.0.1/feeds/hilfe.zip",
                    $"<Destination dir=\"{help}\" extractSubPath=\"xml\" />"),
                // without Url the file is skipped, the others still load
                ["kaputt.feed"] = Feed("LxFeed", "kaputt", "", "").Replace("<Url></Url>", ""),
            };
            try
            {
                foreach (var file in files)
                    File.WriteAllText(Path.Combine(_fixture.FeedFolder, file.Key), file.Value);

                var manager = new FeedManager();
                Assert.True(manager.LoadFeedList(null));

                var items = manager.FeedItems.OrderBy(i => i.Id).ToList();
                Assert.Equal(new[] { "hilfe", "news" }, items.Select(i => i.Id));
                Assert.Equal(Path.Combine(help, "hilfe.zip"), items[0].DestinationPath);
                Assert.Equal(Path.Combine(help, "hilfe.conf"), items[0].FeedConfigFullName);
                Assert.Equal("xml", items[0].ExtractSubPath);
                Assert.Equal("http://127.0.0.1/feeds/news.xml", items[1].SourceUrl);
                Assert.Equal(Path.Combine(news, "news.xml"), items[1].DestinationPath);
                Assert.True(Directory.Exists(news));
            }
            finally
            {
                foreach (var file in files.Keys)
                    File.Delete(Path.Combine(_fixture.FeedFolder, file));
            }
        }

        [Fact]
        public void Check_DownloadsChangedFeeds_KeepsUnchanged_AndLogsMissing()
        {
            var folder = Path.Combine(_fixture.Root, "download");
            var feeds = Path.Combine(folder, "feeds");
            var destination = Path.Combine(folder, "news");
            Directory.CreateDirectory(feeds);
            File.WriteAllText(Path.Combine(feeds, "news.feed"), Feed("LxFeed", "news", $"http://127.0.0.1:{Port}/feeds/news.xml",
                $"<Destination dir=\"{destination}\" />"));
            File.WriteAllText(Path.Combine(feeds, "fehlt.feed"), Feed("LxFeed", "fehlt", $"http://127.0.0.1:{Port}/feeds/fehlt.xml",
                $"<Destination dir=\"{destination}\" />"));

            using (var server = new FeedServer(Port))
            {
                var manager = new FeedManager();
                Assert.True(manager.LoadFeedListFromDirectory(null, feeds));
                var manual = new ContextMode(IntPtr.Zero, true);
                var file = Path.Combine(destination, "news.xml");

                server.Content = "Ausgabe 1";
                manager.CheckForBlocksAndAngles(manual);
                Assert.Equal("Ausgabe 1", File.ReadAllText(file));
                var conf = new XmlDocument();
                conf.Load(Path.Combine(destination, "news.conf"));
                Assert.Equal("\"Ausgabe 1\"", conf.SelectSingleNode("/config/ConditionalGet/ETag").InnerText);
                Assert.Equal(FeedServer.LastModified, conf.SelectSingleNode("/config/ConditionalGet/@LastModifiedGmt").Value);
                Assert.False(File.Exists(Path.Combine(destination, "fehlt.xml")));

                // the server answers 304 to the stored ETag: the file stays as it is
                server.Requests.Clear();
                server.NotModified = true;
                server.Content = "Ausgabe 2";
                manager.CheckForBlocksAndAngles(manual);
                Assert.Equal("Ausgabe 1", File.ReadAllText(file));
                var request = server.Requests.Single(r => r.Path == "/feeds/news.xml");
                Assert.Equal("\"Ausgabe 1\"", request.IfNoneMatch);
                Assert.Equal(304, request.Status);
                Assert.Equal(404, server.Requests.Single(r => r.Path == "/feeds/fehlt.xml").Status);

                // changed on the server: downloaded again
                server.NotModified = false;
                manager.CheckForBlocksAndAngles(manual);
                Assert.Equal("Ausgabe 2", File.ReadAllText(file));
            }
        }

        [Fact]
        public void Start_FindsTheTelemetryTriggerInTheContextHelp()
        {
            var help = Path.Combine(_fixture.Root, "kontexthilfe");
            var telemetry = Path.Combine(_fixture.Root, "telemetry");
            var feed = Path.Combine(_fixture.FeedFolder, "kontexthilfe.feed");
            File.WriteAllText(feed, Feed("LxContextHelp", "kontexthilfe", "http://127.0.0.1/feeds/kontexthilfe.zip", $"<Destination dir=\"{help}\" />"));
            const string key = @"Software\Lannetra\Telemetry";
            var oldFolder = Registry.CurrentUser.CreateSubKey(key).GetValue("Folder");
            try
            {
                using (var settings = Registry.CurrentUser.CreateSubKey(key))
                    settings.SetValue("Folder", telemetry);

                // no context help yet: telemetry stays off
                File.Delete(_fixture.LogFile);
                _fixture.Run("/exit");
                Assert.Contains("Not starting telemetry since there's no context", File.ReadAllText(_fixture.LogFile));
                Assert.False(File.Exists(Path.Combine(telemetry, "Telemetry_99999.xml")));

                // the installed context help (zipped) holds the trigger item
                var sample = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Telemetry", "lxcontext_telemetry.xml");
                using (var zip = ZipFile.Open(Path.Combine(help, "kontexthilfe.zip"), ZipArchiveMode.Create))
                    zip.CreateEntryFromFile(sample, "lxcontext_telemetry.xml");
                File.Delete(_fixture.LogFile);
                _fixture.Run("/exit");
                Assert.Contains("Successfully started telemetry", File.ReadAllText(_fixture.LogFile));
                Assert.True(File.Exists(Path.Combine(help, "lxcontext_telemetry.xml")));
                Assert.Contains("InfoService-1", File.ReadAllText(Path.Combine(telemetry, "Telemetry_99999.xml")));
            }
            finally
            {
                File.Delete(feed);
                using (var settings = Registry.CurrentUser.CreateSubKey(key))
                {
                    if (oldFolder != null)
                        settings.SetValue("Folder", oldFolder);
                    else
                        settings.DeleteValue("Folder", false);
                }
            }
        }

        /// <summary>
        /// Feed server on 127.0.0.1: /feeds/news.xml with ETag and Last-Modified (304 when NotModified and the
        /// ETag matches), anything else 404.
        /// </summary>
        private class FeedServer : IDisposable
        {
            public const string LastModified = "Fri, 18 Dec 2026 10:00:00 GMT";
            private readonly HttpListener _listener = new HttpListener();
            public readonly List<(string Path, string IfNoneMatch, int Status)> Requests = new List<(string, string, int)>();
            public volatile string Content;
            public volatile bool NotModified;
            private string _etag;

            public FeedServer(int port)
            {
                _listener.Prefixes.Add($"http://127.0.0.1:{port}/");
                _listener.Start();
                new Thread(Serve) { IsBackground = true }.Start();
            }

            private void Serve()
            {
                while (true)
                {
                    HttpListenerContext context;
                    try { context = _listener.GetContext(); }
                    catch (Exception) { return; }
                    var path = context.Request.Url.AbsolutePath;
                    var ifNoneMatch = context.Request.Headers["If-None-Match"];
                    int status;
                    if (path != "/feeds/news.xml")
                        status = 404;
                    else if (NotModified && ifNoneMatch == _etag)
                        status = 304;
                    else
                    {
                        status = 200;
                        context.Response.StatusCode = 200;
                        _etag = "\"" + Content + "\"";
                        var data = Encoding.UTF8.GetBytes(Content);
                        context.Response.Headers["ETag"] = _etag;
                        context.Response.Headers["Last-Modified"] = LastModified;
                        context.Response.ContentLength64 = data.Length;
                        context.Response.OutputStream.Write(data, 0, data.Length);
                    }
                    lock (Requests)
                        Requests.Add((path, ifNoneMatch, status));
                    if (status != 200)
                    {
                        context.Response.StatusCode = status;
                        context.Response.ContentLength64 = 0;
                    }
                    context.Response.Close();
                }
            }

            public void Dispose()
            {
                _listener.Close();
            }
        }
    }
}
