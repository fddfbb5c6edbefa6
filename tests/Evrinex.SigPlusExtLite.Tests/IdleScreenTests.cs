using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using Xunit;

namespace Evrinex.SigPlusExtLite.Tests
{
    /// <summary>
    /// The idle screen on the stand-in pen display ("Display 1", 1280x800 in a remote session: a
    /// 10 inch tablet), its logo and pictures, and PushCurrentTab. The installed defaults
    /// (src/IdleScreen/install.sh) are solid colours, so a pixel of the screen tells which shows.
    /// </summary>
    public class IdleScreenTests
    {
        private const string Title = "Evrinex SigPlusExtLite Idle Screen";
        private const string SDKNAME = "Evrinex Systems\\SigPlusExtLite";
        private static readonly Dictionary<string, string> PenDisplay = new Dictionary<string, string> { { "STANDIN_PENDISPLAY", "Display 1" }, { "STANDIN_PENDISPLAY_REMOTE", "1" } };
        private static readonly Color DefaultPicture = Color.FromArgb(0x1F, 0x4E, 0x79);
        private static readonly Color Idle1 = Color.FromArgb(0x2E, 0x8B, 0x57);
        private static readonly Color Idle2 = Color.FromArgb(0xB8, 0x86, 0x0B);
        private static readonly Color DefaultLogo = Color.FromArgb(0xF2, 0x8C, 0x28);
        private static readonly Point Middle = new Point(640, 400);
        private static readonly Point Logo = new Point(1240, 765);

        #region Jobs through the running program

        [Fact]
        public void IdleScreenFillsThePenDisplayWhileCommandsAreReadAndClosesOnCommand()
        {
            using (Host host = new Host(settings: PenDisplay))
            {
                host.Send("LoadIdleScreen", new { displayType = 1, displayLogo = true, domainName = "example.org" });
                Assert.True(Until(() => Windows().Count == 1));
                Assert.Equal(new Rectangle(0, 0, 1280, 800), Geometry(Windows()[0]));
                Assert.True(Until(() => Pixel(Middle) == DefaultPicture && Pixel(Logo) == DefaultLogo));

                Assert.Equal(3, (int)host.Ask("GetVersionInfo")["responseType"]);

                host.Send("CloseIdleScreen");
                Assert.True(Until(() => Windows().Count == 0));
                Assert.NotNull(host.Ask("GetVersionInfo"));
            }
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void DisplayTypeZeroShowsTheConfiguredPicturesInTurn(bool configurationUrl)
        {
            Color first = Color.FromArgb(0xC0, 0x39, 0x2B), second = Color.FromArgb(0x8E, 0x44, 0xAD);
            using (Server server = new Server())
            using (Host host = new Host(settings: PenDisplay))
            {
                server.Files["/one.png"] = Server.Picture(first, 500, 300);
                server.Files["/two.png"] = Server.Picture(second, 500, 300);
                server.Files["/config.xml"] = Encoding.UTF8.GetBytes(LinksConfiguration(server.Url + "one.png", server.Url + "two.png"));

                host.Send("LoadIdleScreen", new { displayType = 0, duration = 300, domainName = "example.org", configurationUrl = configurationUrl ? server.Url + "config.xml" : null });

                Assert.True(Until(() => Pixel(Middle) == (configurationUrl ? first : Idle1)));
                Assert.True(Until(() => Pixel(Middle) == (configurationUrl ? second : Idle2)));
                Assert.Equal(configurationUrl ? 2 : 0, server.Requests.Count(path => path.EndsWith(".png")));
            }
        }

        [Fact]
        public void WithoutAConfigurationUrlTheOnePictureThatTheDefaultConfigurationLinksShows()
        {
            Color red = Color.FromArgb(0xC0, 0x39, 0x2B);
            string path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), SDKNAME, "Config", "Default", "config_v2.1.xml");
            string installed = File.ReadAllText(path);
            using (Server server = new Server())
            using (Host host = new Host(settings: PenDisplay))
            {
                try
                {
                    // Downloaded into the domain's folder, below the folder the screen lists.
                    server.Files["/one.png"] = Server.Picture(red, 500, 300);
                    File.WriteAllText(path, LinksConfiguration(server.Url + "one.png"));

                    host.Send("LoadIdleScreen", new { displayType = 0, domainName = "example.org" });
                    Assert.True(Until(() => Pixel(Middle) == red));
                }
                finally
                {
                    File.WriteAllText(path, installed);
                }
            }
        }

        [Fact]
        public void DownloadedPicturesLandWhereDisplayTypeTwoShowsThem()
        {
            Color first = Color.FromArgb(0xC0, 0x39, 0x2B), second = Color.FromArgb(0x8E, 0x44, 0xAD);
            using (Server server = new Server())
            using (Host host = new Host(settings: PenDisplay))
            {
                server.Files["/one.png"] = Server.Picture(first, 500, 300);
                server.Files["/two.png"] = Server.Picture(second, 500, 300);
                server.Files["/tall.png"] = Server.Picture(first, 300, 500);

                host.Send("DownloadIdleScreenImages", new
                {
                    domainName = "example.org",
                    landscapeImages = new[] { "http://127.0.0.1:" + Server.FreePort() + "/gone.png", server.Url + "one.png", server.Url + "missing.png", server.Url + "two.png" },
                    portraitImages = new[] { server.Url + "tall.png" }
                });

                string downloaded = Path.Combine(host.Home, "config", SDKNAME, "Images", "Downloaded", "Gemview", "example.org");
                Assert.True(Until(() => Files(Path.Combine(downloaded, "Landscape", "Org")).Count == 2 && File.Exists(Path.Combine(downloaded, "Portrait", "Org", "tall.png"))));
                Assert.Equal(new[] { "one.png", "two.png" }, Files(Path.Combine(downloaded, "Landscape", "Org")));
                Assert.Equal(server.Files["/one.png"], File.ReadAllBytes(Path.Combine(downloaded, "Landscape", "Org", "one.png")));

                // Scaled to the whole screen but the logo's row: the corner shows the picture too.
                host.Send("LoadIdleScreen", new { displayType = 2, duration = 300, displayLogo = true, domainName = "example.org" });
                Assert.True(Until(() => Pixel(new Point(100, 100)) == first && Pixel(Logo) == DefaultLogo));
                Assert.True(Until(() => Pixel(new Point(100, 100)) == second));
            }
        }

        [Fact]
        public void SyncFetchesAgainOnlyThePictureWhoseHashFileChanged()
        {
            using (Server server = new Server())
            using (Host host = new Host(settings: PenDisplay))
            {
                server.Files["/one.png"] = Server.Picture(Color.Red, 50, 30);
                server.Files["/two.png"] = Server.Picture(Color.Blue, 50, 30);
                server.Files["/one.txt"] = Encoding.ASCII.GetBytes(Sha256(server.Files["/one.png"]));
                server.Files["/two.txt"] = Encoding.ASCII.GetBytes(Sha256(server.Files["/two.png"]) + "\n");
                string org = Path.Combine(host.Home, "config", SDKNAME, "Images", "Downloaded", "Gemview", "example.org", "Landscape", "Org");

                host.Send("DownloadIdleScreenImages", new { domainName = "example.org", landscapeImages = new[] { server.Url + "one.png", server.Url + "two.png" } });
                Func<string, bool> same = name => File.Exists(Path.Combine(org, name)) && File.ReadAllBytes(Path.Combine(org, name)).SequenceEqual(server.Files["/" + name]);
                Assert.True(Until(() => same("one.png") && same("two.png")));

                server.Files["/one.png"] = Server.Picture(Color.Green, 50, 30);
                server.Files["/one.txt"] = Encoding.ASCII.GetBytes(Sha256(server.Files["/one.png"]));
                host.Send("SyncIdleScreenImages");

                Assert.True(Until(() => same("one.png") && server.Requests.Contains("/two.txt")));
                Thread.Sleep(500);
                Assert.Equal(1, server.Requests.Count(path => path == "/two.png"));
            }
        }

        [Fact]
        public void AModifiedLogoShowsForItsDomainUntilReset()
        {
            Color cyan = Color.FromArgb(0, 0xFF, 0xFF);
            using (Host host = new Host(settings: PenDisplay))
            {
                host.Send("ModifyIdleScreenLogo", new { domainName = "example.org", logo = Convert.ToBase64String(Server.Picture(cyan, 40, 40)) });
                host.Send("LoadIdleScreen", new { displayType = 1, displayLogo = true, domainName = "other.example.org" });
                Assert.True(Until(() => Pixel(Middle) == DefaultPicture && Pixel(Logo) == DefaultLogo));

                host.Send("LoadIdleScreen", new { displayType = 1, displayLogo = true, domainName = "example.org" });
                Assert.True(Until(() => Pixel(Middle) == DefaultPicture && Pixel(Logo) == cyan));

                host.Send("ResetIdleScreenLogo", new { domainName = "example.org" });
                host.Send("LoadIdleScreen", new { displayType = 1, displayLogo = true, domainName = "example.org" });
                Assert.True(Until(() => Pixel(Middle) == DefaultPicture && Pixel(Logo) == DefaultLogo));
                Assert.False(File.Exists(Path.Combine(host.Home, "config", SDKNAME, "Idle Screen Logo", "example.org", "CustomLogo.png")));
            }
        }

        [Fact]
        public void PushCurrentTabRepliesThePenDisplayPositionOnlyWhenAsked()
        {
            Rectangle workingArea = System.Windows.Forms.Screen.AllScreens.Single(screen => screen.DeviceName == "Display 1").WorkingArea;
            using (Host host = new Host(settings: PenDisplay))
            {
                var reply = host.Ask("PushCurrentTab", new { pushCurrentTab = true });
                Assert.Equal("pushCurrentTab", (string)reply["errorMsg"]);
                Assert.Equal(workingArea.Left, (int)reply["screenLeft"]);
                Assert.Equal(workingArea.Top, (int)reply["screenTop"]);

                host.Send("PushCurrentTab", new { pushCurrentTab = false });
                Assert.Null(host.Reply(3));
            }
        }
        #endregion

        #region The rules under them

        [Fact]
        public void TheConfigurationIsReadFromAFolderWhoseNameHoldsABackslash()
        {
            string folder = Path.Combine(Path.GetTempPath(), "idle-" + Guid.NewGuid().ToString("N"), SDKNAME);
            Directory.CreateDirectory(folder);
            string path = Path.Combine(folder, "config_v2.1.xml");
            File.WriteAllText(path, "<IdleScreenConfiguration><Configuration><IdleDisplay>true</IdleDisplay><Images><ExternalLinksEnabled>true</ExternalLinksEnabled></Images>" +
                "<DeviceType inch=\"10\"><Portrait><Link> http://a/p.png </Link></Portrait><Landscape><Link>http://a/l1.png</Link><Link>http://a/l2.png</Link></Landscape></DeviceType>" +
                "<DeviceType inch=\"16\" /></Configuration><Configuration /></IdleScreenConfiguration>");
            try
            {
                List<Configuration> configurations = new Configuration().ParseConfigurationData(path).ToList();

                Assert.Equal(2, configurations.Count);
                Assert.True(configurations[0].IdleDisplay);
                Assert.True(configurations[0].Images.Single().ExternalLinksEnabled);
                Assert.Equal(new[] { 10, 16 }, configurations[0].DeviceType.Select(device => device.DeviceType));
                Assert.Equal(new[] { "http://a/p.png" }, configurations[0].DeviceType[0].DeviceDirectionPortrait);
                Assert.Equal(new[] { "http://a/l1.png", "http://a/l2.png" }, configurations[0].DeviceType[0].DeviceDirectionLandscape);
                Assert.Empty(configurations[0].DeviceType[1].DeviceDirectionLandscape);
                Assert.False(configurations[1].IdleDisplay);
                Assert.Empty(configurations[1].Images);

                File.WriteAllText(path, "not xml");
                Assert.Null(new Configuration().ParseConfigurationData(path));
                Assert.Null(new Configuration().ParseConfigurationData(path + ".missing"));
            }
            finally
            {
                Directory.Delete(Path.GetDirectoryName(folder), true);
            }
        }

        [Fact]
        public void TheInstalledDefaultConfigurationShowsTheDefaultPictures()
        {
            string path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), SDKNAME, "Config", "Default", "config_v2.1.xml");
            Configuration configuration = new Configuration().ParseConfigurationData(path).First();

            Assert.True(configuration.IdleDisplay);
            Assert.False(configuration.Images[0].ExternalLinksEnabled);
            Assert.Equal(new[] { 7, 10, 16 }, configuration.DeviceType.Select(device => device.DeviceType));
        }

        [Theory]
        [InlineData("picture", false, 1)]
        [InlineData("picture", true, 1)]
        [InlineData("Picture", false, 0)]
        [InlineData(null, false, 0)]
        public void TheHashCheckComparesTheSha256OfTheBytesWithTheHexText(string hashed, bool asHashFile, int expected)
        {
            string hash = hashed == null ? "" : Sha256(Encoding.ASCII.GetBytes(hashed));
            // A hash file may hold the hex text in capitals and end with a line break.
            hash = asHashFile ? hash.ToUpperInvariant() + "\r\n" : hash;

            Assert.Equal(expected, new ImageHash().VerifyHash(hash, Encoding.ASCII.GetBytes("picture")));
        }

        [Fact]
        public void ScalingStretchesThePictureToTheGivenSize()
        {
            using (Bitmap bitmap = new Bitmap(2, 1))
            {
                bitmap.SetPixel(0, 0, Color.Red);
                bitmap.SetPixel(1, 0, Color.Blue);

                using (Bitmap scaled = (Bitmap)new ImageHelper().ScaleImage(bitmap, 200, 30))
                {
                    Assert.Equal(new Size(200, 30), scaled.Size);
                    Assert.Equal(Color.Red.ToArgb(), scaled.GetPixel(40, 15).ToArgb());
                    Assert.Equal(Color.Blue.ToArgb(), scaled.GetPixel(160, 15).ToArgb());
                }
            }
        }
        #endregion

        #region Helpers

        private static bool Until(Func<bool> condition, int seconds = 20)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (!condition())
            {
                if (watch.Elapsed.TotalSeconds > seconds)
                {
                    return false;
                }
                Thread.Sleep(100);
            }
            return true;
        }

        private static string Xdotool(string arguments)
        {
            using (Process process = Process.Start(new ProcessStartInfo("xdotool", arguments) { UseShellExecute = false, RedirectStandardOutput = true }))
            {
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return output;
            }
        }

        private static List<string> Windows()
        {
            return Xdotool("search --name \"" + Title + "\"").Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries).ToList();
        }

        private static Rectangle Geometry(string window)
        {
            Dictionary<string, int> values = Xdotool("getwindowgeometry --shell " + window).Split('\n').Where(line => line.Contains("="))
                .ToDictionary(line => line.Split('=')[0], line => int.Parse(line.Split('=')[1]));
            return new Rectangle(values["X"], values["Y"], values["WIDTH"], values["HEIGHT"]);
        }

        private static Color Pixel(Point point)
        {
            using (Bitmap pixel = new Bitmap(1, 1))
            {
                using (Graphics graphics = Graphics.FromImage(pixel))
                {
                    graphics.CopyFromScreen(point, Point.Empty, new Size(1, 1));
                }
                return Color.FromArgb(pixel.GetPixel(0, 0).ToArgb());
            }
        }

        private static string LinksConfiguration(params string[] links)
        {
            return "<IdleScreenConfiguration><Configuration><IdleDisplay>true</IdleDisplay><Images><ExternalLinksEnabled>true</ExternalLinksEnabled></Images>" +
                "<DeviceType inch=\"10\"><Landscape>" + string.Concat(links.Select(link => "<Link>" + link + "</Link>")) + "</Landscape></DeviceType></Configuration></IdleScreenConfiguration>";
        }

        private static List<string> Files(string folder)
        {
            return Directory.Exists(folder) ? Directory.GetFiles(folder).Select(Path.GetFileName).OrderBy(name => name).ToList() : new List<string>();
        }

        private static string Sha256(byte[] data)
        {
            using (SHA256 sha256 = SHA256.Create())
            {
                return BitConverter.ToString(sha256.ComputeHash(data)).Replace("-", "").ToLowerInvariant();
            }
        }

        #endregion
    }
}
