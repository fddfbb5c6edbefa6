using Xunit;

namespace Evrinex.SigPlusExtLite.Tests
{
    public class StartUpTests
    {
        [Fact]
        public void ConnectAnswersStatusOneAndASecondCopyExits()
        {
            using (Host first = new Host())
            {
                Assert.Equal(1, (int)first.Ask("Connect")["status"]);
                using (Host second = new Host())
                {
                    var refused = second.Ask("Connect");
                    Assert.Equal(-1, (int)refused["status"]);
                    Assert.Equal(1, (int)refused["responseType"]);
                    Assert.Equal("Evrinex SigPlusExtLite failed to start, another instance already running.", (string)refused["errorMsg"]);
                    Assert.True(second.Exited());
                }
                Assert.Equal(3, (int)first.Ask("GetVersionInfo")["responseType"]);
            }
        }

        [Fact]
        public void DisconnectAndEndOfInputEndTheProgram()
        {
            using (Host host = new Host())
            {
                host.Send("Disconnect");
                Assert.True(host.Exited());
            }
            using (Host host = new Host())
            {
                Assert.NotNull(host.Ask("GetVersionInfo"));
                host.EndInput();
                Assert.True(host.Exited());
            }
        }

        [Theory]
        [InlineData(0, false, false)]
        [InlineData(1, true, false)]
        [InlineData(2, false, true)]
        public void DeviceStatusTellsWhichDeviceIsAttached(int expected, bool pad, bool penDisplay)
        {
            using (Host host = new Host(settings: pad ? Host.Pad : penDisplay ? Host.PenDisplay : null))
            {
                var reply = host.Ask("GetDeviceStatus");
                Assert.Equal(expected, (int)reply["deviceStatus"]);
                Assert.Equal(2, (int)reply["responseType"]);
                host.Send("GetDeviceStatus", new { deviceStatus = "1" });
                Assert.Null(host.Reply(3));
            }
        }

        [Fact]
        public void VersionsComeFromTheProgramAndTheRegisteredDriver()
        {
            using (Host host = new Host())
            {
                Assert.Equal(System.Reflection.AssemblyName.GetAssemblyName(System.IO.Path.Combine(Host.BuildDirectory, "Evrinex.SigPlusExtLite.exe")).Version.ToString(), (string)host.Ask("GetVersionInfo")["spelVersion"]);
                var driver = host.Ask("GetActiveXVersionInfo");
                Assert.Equal(System.Diagnostics.FileVersionInfo.GetVersionInfo(System.IO.Path.Combine(Host.BuildDirectory, "AxSIGPLUSLib.dll")).FileVersion, (string)driver["spelVersion"]);
                Assert.Equal(1, (int)driver["status"]);
            }
            using (Host host = new Host(driver: false))
            {
                var driver = host.Ask("GetActiveXVersionInfo");
                Assert.Equal(0, (int)driver["status"]);
                Assert.Equal("Evrinex SigPlusExtLite could not find SigPlus drivers installed.", (string)driver["errorMsg"]);
            }
        }

        [Fact]
        public void AnUnknownCommandIsRefused()
        {
            using (Host host = new Host())
            {
                var reply = host.Ask("NoSuchCommand");
                Assert.Equal(-1, (int)reply["responseType"]);
                Assert.Equal("Unsupported command. Cannot process the request.", (string)reply["errorMsg"]);
            }
        }
    }
}
