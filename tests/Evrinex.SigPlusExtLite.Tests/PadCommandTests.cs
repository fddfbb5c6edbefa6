using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Text;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Evrinex.SigPlusExtLite.Tests
{
    /// <summary>
    /// The pad commands on the event control, in the branch for no pen display, with the stand-in
    /// pad attached unless a test says otherwise.
    /// </summary>
    public class PadCommandTests
    {
        /// <summary>
        /// Two strokes: (10,10) (50,40) (100,60) and (200,20) (210,80).
        /// </summary>
        private static readonly int[][][] Strokes =
        {
            new[] { new[] { 10, 10 }, new[] { 50, 40 }, new[] { 100, 60 } },
            new[] { new[] { 200, 20 }, new[] { 210, 80 } },
        };

        /// <summary>
        /// The strokes as a plain (neither compressed nor encrypted) signature string of the kind
        /// the stand-in pad writes: hex of two mode bytes, a header line and a line a stroke.
        /// </summary>
        private static string SigString()
        {
            string text = "SIGPLUS-STANDIN" + string.Concat(Strokes.Select(s => "\n" + string.Join(" ", s.Select((p, i) => p[0] + "," + p[1] + ",128," + i * 10))));
            return "0000" + string.Concat(Encoding.UTF8.GetBytes(text).Select(b => b.ToString("X2")));
        }

        /// <summary>
        /// A 60 by 40 red PNG.
        /// </summary>
        private static readonly byte[] Logo = Server.Picture(Color.Red, 60, 40);

        /// <summary>
        /// Serves the logo at /logo.png and text at /notapicture.png, on 127.0.0.1.
        /// </summary>
        private static Server Pictures()
        {
            Server server = new Server();
            server.Files["/logo.png"] = Logo;
            server.Files["/notapicture.png"] = Encoding.ASCII.GetBytes("no picture");
            return server;
        }

        private static int TotalPoints(Host host)
        {
            JObject reply = host.Ask("GetTotalPoints");
            Assert.Equal(15, (int)reply["responseType"]);
            return (int)reply["totalPoints"];
        }

        [Fact]
        public void SignatureDataAnswersFromTheLoadedPoints()
        {
            using (Host host = new Host(settings: Host.Pad))
            {
                host.Send("SetSigString", new { sigString = SigString() });
                Assert.Equal(5, TotalPoints(host));
                JObject strokes = host.Ask("GetNumberOfStrokes");
                Assert.Equal(new[] { 16, 2 }, new[] { (int)strokes["responseType"], (int)strokes["numberOfStrokes"] });
                JObject inStroke = host.Ask("GetNumberOfPointsInStroke", new { strokeNo = 1 });
                Assert.Equal(new[] { 17, 2 }, new[] { (int)inStroke["responseType"], (int)inStroke["numberOfPointsInStroke"] });
                JObject x = host.Ask("GetPointXValue", new { strokeId = 1, pointId = 1 });
                Assert.Equal(new[] { 18, 210 }, new[] { (int)x["responseType"], (int)x["pointXValue"] });
                JObject y = host.Ask("GetPointYValue", new { strokeId = 0, pointId = 1 });
                Assert.Equal(new[] { 19, 40 }, new[] { (int)y["responseType"], (int)y["pointYValue"] });

                JObject sig = host.Ask("GetSigString");
                Assert.Equal(23, (int)sig["responseType"]);
                host.Send("ClearSign");
                Assert.Equal(0, TotalPoints(host));
                Assert.Null((string)host.Ask("GetSigString")["sigString"]);
                host.Send("SetSigString", new { sigString = (string)sig["sigString"] });
                Assert.Equal(5, TotalPoints(host));

                host.Send("SetImagePenWidth", new { imagePenWidth = 5 });
                JObject image = host.Ask("GetSignatureImage");
                Assert.Equal(52, (int)image["responseType"]);
                Assert.Null((string)image["errorMsg"]);
                using (Bitmap bitmap = new Bitmap(new MemoryStream(Convert.FromBase64String((string)image["imageData"]))))
                {
                    Assert.Equal(ImageFormat.Jpeg, bitmap.RawFormat);
                    Assert.Equal(new Size(500, 150), bitmap.Size);
                    Assert.True(bitmap.GetPixel(50, 40).GetBrightness() < 0.5f, "a point of the first stroke is drawn");
                    Assert.True(bitmap.GetPixel(205, 50).GetBrightness() < 0.5f, "the second stroke is drawn");
                    Assert.True(bitmap.GetPixel(400, 120).GetBrightness() > 0.9f, "away from the strokes it is blank");
                }
            }
        }

        [Fact]
        public void StopSignCompletedAsksForPointsAndBothWaysClearThem()
        {
            using (Host host = new Host(settings: Host.Pad))
            {
                JObject empty = host.Ask("StopSign", new { completed = true });
                Assert.Equal(35, (int)empty["responseType"]);
                Assert.Equal(0, (int)empty["status"]);
                Assert.Equal("The signature does not have enough points to be valid.", (string)empty["errorMsg"]);

                host.Send("SetSigString", new { sigString = SigString() });
                host.Send("SetTabletState", new { tabletState = 1 });
                JObject done = host.Ask("StopSign", new { completed = true });
                Assert.Equal(1, (int)done["status"]);
                Assert.Null((string)done["errorMsg"]);
                Assert.Equal(0, TotalPoints(host));
                Assert.Equal(0, (int)host.Ask("GetTabletState")["tabletState"]);

                host.Send("SetSigString", new { sigString = SigString() });
                JObject cancelled = host.Ask("StopSign", new { completed = false });
                Assert.Equal(new[] { 35, 0 }, new[] { (int)cancelled["responseType"], (int)cancelled["status"] });
                Assert.Equal(0, TotalPoints(host));
            }
        }

        [Fact]
        public void SignatureFormatReadsBack()
        {
            using (Host host = new Host(settings: Host.Pad))
            {
                JObject format = host.Ask("SetSigStringFormat", new { encryptionKey = "alpha", encryptionMode = 1, sigCompressionMode = 0 });
                Assert.Equal(new[] { 22, 1 }, new[] { (int)format["responseType"], (int)format["status"] });
                JObject encryption = host.Ask("GetEncryptionMode");
                Assert.Equal(new[] { 31, 1, 1 }, new[] { (int)encryption["responseType"], (int)encryption["status"], (int)encryption["result"] });
                JObject compression = host.Ask("GetSigCompressionMode");
                Assert.Equal(new[] { 32, 0 }, new[] { (int)compression["responseType"], (int)compression["result"] });

                host.Send("SetEncryptionMode", new { encryptionMode = 2 });
                host.Send("SetSigCompressionMode", new { sigCompressionMode = 3 });
                Assert.Equal(2, (int)host.Ask("GetEncryptionMode")["result"]);
                Assert.Equal(3, (int)host.Ask("GetSigCompressionMode")["result"]);
            }
        }

        [Fact]
        public void ASignatureMadeUnderOneKeyLoadsNoPointsUnderAnother()
        {
            using (Host host = new Host(settings: Host.Pad))
            {
                host.Send("SetSigString", new { sigString = SigString() });
                host.Send("SetAutoKeyData", new { encryptionKey = "alpha" });
                host.Send("SetEncryptionMode", new { encryptionMode = 1 });
                string encrypted = (string)host.Ask("GetSigString")["sigString"];
                Assert.NotEqual(SigString(), encrypted);

                host.Send("SetSigString", new { sigString = encrypted, encryptionKey = "beta", encryptionMode = 1 });
                Assert.Equal(0, TotalPoints(host));
                host.Send("SetSigString", new { sigString = encrypted, encryptionKey = "alpha", encryptionMode = 1 });
                Assert.Equal(5, TotalPoints(host));
            }
        }

        /// <summary>
        /// A value is kept, then a refused one leaves it as it was: ValidateInputValue's two
        /// ranges (1..32767 for the widths and logical sizes, 0..32767 for the rest) and the
        /// image size's short fields, which a value past 32767 does not fit.
        /// </summary>
        [Theory]
        [InlineData("SetImagePenWidth", "imagePenWidth", "GetImagePenWidth", "result", 33, 5, 0, 40000)]
        [InlineData("SetDisplayPenWidth", "displayPenWidth", "GetDisplayPenWidth", "result", 34, 7, 0, 40000)]
        [InlineData("SetTabletLogicalXSize", "tabletLogicalXSize", "GetTabletLogicalXSize", "tabletLogicalXSize", 20, 3000, 0, 40000)]
        [InlineData("SetTabletXStart", "tabletXStart", "GetTabletXStart", "tabletXStart", 36, 0, -1, 40000)]
        [InlineData("SetImageHeight", "height", "GetImageHeight", "height", 44, 200, -1, 40000)]
        public void AValueOutOfBoundsIsRefusedAndTheOldValueStays(string set, string field, string get, string replyField, int responseType, int kept, int low, int high)
        {
            using (Host host = new Host(settings: Host.Pad))
            {
                host.Send(set, new JObject { [field] = kept });
                host.Send(set, new JObject { [field] = low });
                host.Send(set, new JObject { [field] = high });
                JObject reply = host.Ask(get);
                Assert.Equal(responseType, (int)reply["responseType"]);
                Assert.Equal(kept, (int)reply[replyField]);
            }
        }

        [Fact]
        public void TabletSettingsReadBack()
        {
            using (Host host = new Host(settings: Host.Pad))
            {
                object[][] settings =
                {
                    new object[] { "SetTabletType", "tabletType", 3, "GetTabletType", 9 },
                    new object[] { "SetTabletCOMPort", "port", 5, "GetTabletCOMPort", 10 },
                    new object[] { "SetTabletLogicalYSize", "tabletLogicalYSize", 900, "GetTabletLogicalYSize", 21 },
                    new object[] { "SetTabletXStop", "tabletXStop", 2500, "GetTabletXStop", 37 },
                    new object[] { "SetTabletYStart", "tabletYStart", 300, "GetTabletYStart", 38 },
                    new object[] { "SetTabletYStop", "tabletYStop", 1100, "GetTabletYStop", 39 },
                    new object[] { "SetJustifyMode", "justifyMode", 5, "GetJustifyMode", 40 },
                    new object[] { "SetJustifyX", "justifyX", 12, "GetJustifyX", 41 },
                    new object[] { "SetJustifyY", "justifyY", 6, "GetJustifyY", 42 },
                    new object[] { "SetImageWidth", "width", 640, "GetImageWidth", 43 },
                };
                foreach (object[] setting in settings)
                {
                    string field = (string)setting[1];
                    host.Send((string)setting[0], new JObject { [field] = (int)setting[2] });
                    JObject reply = host.Ask((string)setting[3]);
                    Assert.Equal((int)setting[4], (int)reply["responseType"]);
                    Assert.Equal(1, (int)reply["status"]);
                    Assert.Equal((int)setting[2], (int)reply[field]);
                }
                JObject lcdSize = host.Ask("GetLCDSize");
                Assert.Equal(new[] { 11, 1, 240 << 16 | 320 }, new[] { (int)lcdSize["responseType"], (int)lcdSize["status"], (int)lcdSize["lcdSize"] });
            }
        }

        [Fact]
        public void ModelAndSerialNumberAreThePadsWhileTheTabletIsOn()
        {
            using (Host host = new Host(settings: Host.Pad))
            {
                host.Send("SetTabletState", new { tabletState = 1 });
                JObject state = host.Ask("GetTabletState");
                Assert.Equal(new[] { 8, 1 }, new[] { (int)state["responseType"], (int)state["tabletState"] });
                JObject model = host.Ask("GetTabletModelNumber");
                Assert.Equal(new[] { 12, 1, 15 }, new[] { (int)model["responseType"], (int)model["status"], (int)model["tabletModelNumber"] });
                JObject serial = host.Ask("GetTabletSerialNumber");
                Assert.Equal(new[] { 13, 1, 4242 }, new[] { (int)serial["responseType"], (int)serial["status"], (int)serial["tabletSerialNumber"] });

                Assert.Equal(1, (int)host.Ask("GetDeviceStatus")["deviceStatus"]);
                Assert.Equal(0, (int)host.Ask("GetTabletState")["tabletState"]);
                model = host.Ask("GetTabletModelNumber");
                Assert.Equal(new[] { 0, 0 }, new[] { (int)model["status"], (int)model["tabletModelNumber"] });
                serial = host.Ask("GetTabletSerialNumber");
                Assert.Equal(new[] { -1, -1 }, new[] { (int)serial["status"], (int)serial["tabletSerialNumber"] });
            }
        }

        [Fact]
        public void LcdCommandsDrawOnThePad()
        {
            using (Server pictures = Pictures())
            using (Host host = new Host(settings: Host.Pad))
            {
                host.Send("SetLCDPixelDepth", new { pixelDepth = 8 });
                host.Send("SetLCDCompression", new { lcdCompMode = 1, lcdZCompMode = 1, lcdCompFast = 2, lcdCompSlow = 127 });
                JObject window = host.Ask("LCDSetWindow", new { xPos = 0, yPos = 0, width = 320, height = 240 });
                Assert.Equal(new[] { 46, 1 }, new[] { (int)window["responseType"], (int)window["status"] });

                JObject image = host.Ask("LCDWriteImage", new { url = pictures.Url + "logo.png", xPos = 5, yPos = 5 });
                Assert.Equal(new[] { 47, 1 }, new[] { (int)image["responseType"], (int)image["status"] });
                Assert.Null((string)image["errorMsg"]);
                Assert.Equal(Logo, File.ReadAllBytes(Path.Combine(host.Home, "config", "Evrinex Systems\\SigPlusExtLite\\Images", "logo.png")));

                host.Send("LCDSetFont", new { height = 20, weight = 700, faceName = "DejaVu Sans" });
                JObject text = host.Ask("LCDWriteString", new { xPos = 10, yPos = 100, text = "Grüße €" });
                Assert.Equal(new[] { 48, 1 }, new[] { (int)text["responseType"], (int)text["status"] });

                host.Send("SetLCDCaptureMode", new { captureMode = 2 });
                JObject mode = host.Ask("GetLCDCaptureMode");
                Assert.Equal(new[] { 45, 1 }, new[] { (int)mode["responseType"], (int)mode["status"] });
                Assert.Equal("Persistent ink capture ", (string)mode["result"]);
                host.Send("SetLCDCaptureMode", new { captureMode = 1 });
                Assert.Equal("Auto erase", (string)host.Ask("GetLCDCaptureMode")["result"]);

                host.Send("LCDRefresh", new { mode = 0, xPos = 0, yPos = 0, width = 320, height = 240 });
                JObject sigWindow = host.Ask("SetSigWindow", new { coord = 0, xPos = 0, yPos = 120, width = 320, height = 120 });
                Assert.Equal(new[] { 49, 1 }, new[] { (int)sigWindow["responseType"], (int)sigWindow["status"] });
                host.Send("SetSigString", new { sigString = SigString() });
                host.Send("ClearSigWindow", new { inside = 1 });
                Assert.Equal(5, TotalPoints(host));
                host.Send("ClearTablet");
                Assert.Equal(0, TotalPoints(host));
            }
        }

        [Theory]
        [InlineData("ftp://127.0.0.1/logo.png", "Image url must use http or https.")]
        [InlineData("{0}notapicture.png", null)]
        [InlineData("http://127.0.0.1:{1}/logo.png", null)]
        public void LcdWriteImageReportsWhyAPictureIsNotWritten(string url, string reason)
        {
            using (Server pictures = Pictures())
            using (Host host = new Host(settings: Host.Pad))
            {
                JObject reply = host.Ask("LCDWriteImage", new { url = string.Format(url, pictures.Url, Server.FreePort()) });
                Assert.Equal(new[] { 47, -1 }, new[] { (int)reply["responseType"], (int)reply["status"] });
                Assert.False(string.IsNullOrEmpty((string)reply["errorMsg"]));
                if (reason != null)
                {
                    Assert.Equal(reason, (string)reply["errorMsg"]);
                }
            }
        }

        [Fact]
        public void WithNoDeviceTheLcdCommandsAreRefusedWithoutAReply()
        {
            using (Server pictures = Pictures())
            using (Host host = new Host())
            {
                host.Send("LCDSetWindow", new { xPos = 0, yPos = 0, width = 320, height = 240 });
                host.Send("LCDWriteImage", new { url = pictures.Url + "logo.png" });
                host.Send("LCDWriteString", new { text = "refused" });
                host.Send("SetTabletState", new { tabletState = 1 });
                JObject next = host.Ask("GetTabletState");
                Assert.Equal(new[] { 8, 0 }, new[] { (int)next["responseType"], (int)next["tabletState"] });
                Assert.Empty(pictures.Requests);
            }
        }

        [Fact]
        public void HotSpotsCountThePointsInsideThem()
        {
            using (Host host = new Host(settings: Host.Pad))
            {
                JObject added = host.Ask("KeyPadAddHotSpot", new { keyCode = 3, coord = 0, xPos = 0, yPos = 0, width = 60, height = 50 });
                Assert.Equal(new[] { 50, 1 }, new[] { (int)added["responseType"], (int)added["status"] });
                host.Ask("KeyPadAddHotSpot", new { keyCode = 4, coord = 0, xPos = 300, yPos = 0, width = 60, height = 50 });
                host.Send("SetSigString", new { sigString = SigString() });

                JObject inside = host.Ask("KeyPadQueryHotSpot", new { keyCode = 3 });
                Assert.Equal(new[] { 14, 2 }, new[] { (int)inside["responseType"], (int)inside["queryHotSpot"] });
                Assert.Equal(0, (int)host.Ask("KeyPadQueryHotSpot", new { keyCode = 4 })["queryHotSpot"]);
                host.Send("KeyPadClearHotSpotList");
                Assert.Equal(0, (int)host.Ask("KeyPadQueryHotSpot", new { keyCode = 3 })["queryHotSpot"]);
            }
        }
    }
}
