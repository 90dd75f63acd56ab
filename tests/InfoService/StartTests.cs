using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Tallatix.InternetUpdate;
using Tallatix.InternetUpdate.Communication;
using Xunit;

namespace Tests.InfoService
{
    [Collection("InfoService")]
    public class StartTests
    {
        private readonly InfoServiceFixture _fixture;

        public StartTests(InfoServiceFixture fixture)
        {
            _fixture = fixture;
        }

        private static string ChannelFolder => Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "CopyData", CommunicationForm.channelName);

        private static int Listeners => Directory.Exists(ChannelFolder) ? Directory.GetFiles(ChannelFolder).Length : 0;

        [Fact]
        public void SecondStart_HandsItsArgumentsToTheRunningCopy_AndExitEndsIt()
        {
            int listeners = Listeners;
            using (var first = _fixture.Start("/autostart"))
            {
                InfoServiceFixture.WaitFor(() => Listeners > listeners, 60);

                var received = new List<string>();
                using (var probe = new CopyData())
                {
                    probe.Channels.Add(CommunicationForm.channelName);
                    probe.DataReceived += (s, e) => { lock (received) received.Add(string.Join(" ", (string[])e.Data)); };

                    _fixture.Run("/restart", "x");
                    _fixture.Run("/autostart");
                    Assert.False(first.HasExited);
                    _fixture.Run("/exit");

                    Assert.True(first.WaitForExit(30000), "the running copy did not end on /exit");
                    lock (received)
                    {
                        // the /autostart start ends without handing anything over
                        Assert.Equal(new[] { "/restart x", "/exit" }, received);
                    }
                }
            }
            var log = File.ReadAllText(_fixture.LogFile);
            Assert.Contains("Kommandozeile empfangen: /restart---x", log);
            Assert.Contains("Ende: after Run", log);
        }

        [Fact]
        public void FirstStart_WithExitOrStop_DoesNotRun()
        {
            _fixture.Run("/exit");
            _fixture.Run("/stop");
        }
    }
}
