using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Evrinex.SigPlusExtLite.Tests
{
    /// <summary>
    /// The signing window through the running program: xdotool finds the window and signs on its
    /// signing area with the mouse (the stand-in pad's pen).
    /// </summary>
    public class SigningWindowTests
    {
        private const string TITLE = "Evrinex SigPlusExtLite SDK";
        private const string CANCELLED = "The signing was cancelled.";

        #region xdotool
        private static string Xdotool(string arguments)
        {
            using (Process process = Process.Start(new ProcessStartInfo("xdotool", arguments) { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true }))
            {
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return output.Trim();
            }
        }

        private static string Find(string name)
        {
            return Xdotool("search --onlyvisible --name \"" + name + "\"").Split('\n')[0];
        }

        /// <summary>
        /// The visible signing window, once its pad is open; null when none shows in the time.
        /// </summary>
        private static string Window(int seconds = 15, string title = TITLE)
        {
            for (int i = 0; i < seconds * 5; i++)
            {
                string window = Find(title);
                if (window != "")
                {
                    Thread.Sleep(500);
                    return window;
                }
                Thread.Sleep(200);
            }
            return null;
        }

        /// <summary>
        /// One stroke of moves + 1 points from x, y in the window, 8 pixels to the right a move.
        /// </summary>
        private static void Draw(string window, int x, int y, int moves = 20)
        {
            StringBuilder arguments = new StringBuilder($"mousemove --window {window} {x} {y} mousedown 1");
            for (int i = 1; i <= moves; i++)
            {
                arguments.Append($" sleep 0.03 mousemove --window {window} {x + i * 8} {y - i % 4 * 10}");
            }
            Xdotool(arguments + " mouseup 1");
        }

        private static void Click(string button)
        {
            Xdotool($"mousemove --window {Find("^" + button + "$")} 20 14 click 1");
        }

        private static (int x, int y, int width, int height) Geometry(string window)
        {
            var values = Xdotool("getwindowgeometry --shell " + window).Split('\n').Select(l => l.Split('=')).ToDictionary(l => l[0], l => int.Parse(l[1]));
            return (values["X"], values["Y"], values["WIDTH"], values["HEIGHT"]);
        }
        #endregion

        /// <summary>
        /// Starts a SignatureCapture, draws one stroke per x given and presses OK.
        /// </summary>
        private static JObject Sign(Host host, object request, params int[] strokesAt)
        {
            host.Send("SignatureCapture", request);
            string window = Window();
            Assert.NotNull(window);
            foreach (int x in strokesAt)
            {
                Draw(window, x, 80);
            }
            Click("OK");
            return host.Reply();
        }

        private static Bitmap Picture(JObject reply)
        {
            return new Bitmap(new MemoryStream(Convert.FromBase64String((string)reply["imageData"])));
        }

        /// <summary>
        /// Columns (or rows) of the picture that hold a pixel the test accepts.
        /// </summary>
        private static int[] Where(Bitmap picture, Func<Color, bool> test, bool columns = true)
        {
            return Enumerable.Range(0, columns ? picture.Width : picture.Height)
                .Where(i => Enumerable.Range(0, columns ? picture.Height : picture.Width).Any(j => test(columns ? picture.GetPixel(i, j) : picture.GetPixel(j, i)))).ToArray();
        }

        private static bool Ink(Color c)
        {
            return c.A > 128 && c.R + c.G + c.B < 600;
        }

        private static bool Red(Color c)
        {
            return c.A > 128 && c.R > 150 && c.G < 110 && c.B < 110;
        }

        private static bool Text(Color c)
        {
            return c.A > 128 && c.R < 140 && Math.Abs(c.R - c.G) < 30 && Math.Abs(c.R - c.B) < 30;
        }

        [Fact]
        public void SignatureCaptureAnswersOneSignatureInTheRequestedForm()
        {
            using (Host host = new Host(settings: Host.Pad))
            {
                JObject reply = Sign(host, new
                {
                    firstName = "Ann",
                    lastName = "Smith",
                    imageFormat = 1,
                    imageX = 320,
                    imageY = 120,
                    penColor = "#FF0000",
                    penThickness = "4",
                    minSigPoints = 15,
                    encryptionMode = 1,
                    encryptionKey = "secret",
                    sigCompressionMode = 1,
                    displayCustomTextDetails = true,
                    customTextPercent = 25,
                    customTextLine1 = "Ann Smith",
                    customTextLine2 = "Purchase 4711"
                }, 40);

                Assert.True((bool)reply["isSigned"]);
                Assert.Equal("", Find("Loading the signing window"));
                Assert.Equal("", (string)reply["rawData"]);
                byte[] image = Convert.FromBase64String((string)reply["imageData"]);
                Assert.Equal(new byte[] { 0xFF, 0xD8 }, image.Take(2));
                using (Bitmap picture = Picture(reply))
                {
                    Assert.Equal(new Size(320, 120), picture.Size);
                    Assert.NotEmpty(Where(picture, Red));
                    Assert.All(Where(picture, Red, false), row => Assert.True(row < 90));
                    Assert.Contains(Where(picture, Text, false), row => row >= 90);
                }
                JObject padInfo = JObject.Parse((string)reply["padInfo"]);
                Assert.Equal("Evrinex 15", (string)padInfo["padName"]);
                using (SHA1 sha1 = SHA1.Create())
                {
                    Assert.Equal(string.Concat(sha1.ComputeHash(Encoding.ASCII.GetBytes("15-4242")).Select(b => b.ToString("X2"))), (string)padInfo["padSerialNumber"]);
                }
                Assert.Null(Window(1));

                // The signature loads back on the pad control, under the key it was made with.
                host.Send("SetSigString", new { sigString = (string)reply["sigString"], encryptionMode = 1, encryptionKey = "secret", sigCompressionMode = 1 });
                // 20 moves after the press; Mono may add a move at the press and at the release.
                Assert.InRange((int)host.Ask("GetTotalPoints")["totalPoints"], 21, 23);
                host.Send("SetSigString", new { sigString = (string)reply["sigString"], encryptionMode = 1, encryptionKey = "other", sigCompressionMode = 1 });
                Assert.Equal(0, (int)host.Ask("GetTotalPoints")["totalPoints"]);
            }
        }

        [Fact]
        public void ClearEmptiesTheSigningArea()
        {
            using (Host host = new Host(settings: Host.Pad))
            {
                host.Send("SignatureCapture", new { imageX = 500, imageY = 150 });
                string window = Window();
                Draw(window, 30, 80);
                Click("Clear");
                Draw(window, 300, 80);
                Click("OK");
                JObject reply = host.Reply();
                Assert.True((bool)reply["isSigned"]);
                using (Bitmap picture = Picture(reply))
                {
                    Assert.True(Where(picture, Ink).Min() > 250);
                }
            }
        }

        /// <summary>
        /// OK with fewer points than minSigPoints (12 when the request leaves it out) keeps the
        /// window open and says so; signing on then answers.
        /// </summary>
        [Theory]
        [InlineData(null, 8, true)]
        [InlineData(5, 8, false)]
        [InlineData(30, 20, true)]
        public void OkNeedsTheMinimumNumberOfPoints(int? minSigPoints, int moves, bool tooFew)
        {
            using (Host host = new Host(settings: Host.Pad))
            {
                host.Send("SignatureCapture", minSigPoints == null ? null : new { minSigPoints });
                string window = Window();
                Draw(window, 30, 80, moves);
                Click("OK");
                if (tooFew)
                {
                    Assert.Null(host.Reply(2));
                    Assert.Equal(window, Find(TITLE));
                    Assert.NotEqual("", Find($"at least {minSigPoints ?? 12} points"));
                    Draw(window, 250, 80, moves);
                    Click("OK");
                }
                JObject reply = host.Reply();
                Assert.True((bool)reply["isSigned"]);
                Assert.Null(Window(1));
            }
        }

        [DllImport("libX11.so.6")]
        private static extern IntPtr XOpenDisplay(IntPtr name);

        [DllImport("libX11.so.6")]
        private static extern long XInternAtom(IntPtr display, string name, bool onlyIfExists);

        [DllImport("libX11.so.6")]
        private static extern int XSendEvent(IntPtr display, long window, bool propagate, long mask, long[] xevent);

        [DllImport("libX11.so.6")]
        private static extern int XCloseDisplay(IntPtr display);

        /// <summary>
        /// What a window manager's close box sends: WM_PROTOCOLS with WM_DELETE_WINDOW, as a
        /// 64-bit XClientMessageEvent (type, serial, send_event, display, window, message_type,
        /// format, data).
        /// </summary>
        private static void CloseBox(string window)
        {
            IntPtr display = XOpenDisplay(IntPtr.Zero);
            long[] xevent = new long[24];
            xevent[0] = 33;
            xevent[4] = long.Parse(window);
            xevent[5] = XInternAtom(display, "WM_PROTOCOLS", false);
            xevent[6] = 32;
            xevent[7] = XInternAtom(display, "WM_DELETE_WINDOW", false);
            XSendEvent(display, xevent[4], false, 0, xevent);
            XCloseDisplay(display);
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void CancelOrClosingTheWindowAnswersNotSignedAndTheProgramGoesOn(bool closeBox)
        {
            using (Host host = new Host(settings: Host.Pad))
            {
                host.Send("SignatureCapture");
                string window = Window();
                Draw(window, 30, 80);
                if (closeBox)
                {
                    CloseBox(window);
                }
                else
                {
                    Click("Cancel");
                }
                JObject reply = host.Reply();
                Assert.False((bool)reply["isSigned"]);
                Assert.Equal(CANCELLED, (string)reply["errorMsg"]);
                Assert.Equal("", (string)reply["imageData"]);
                Assert.Null(Window(1));
                Assert.Equal(3, (int)host.Ask("GetVersionInfo")["responseType"]);
                Assert.Null(host.Reply(1));
            }
        }

        [Theory]
        [InlineData(false, "Evrinex SigPlusExtLite could not find SigPlus drivers installed.")]
        [InlineData(true, "Evrinex SigPlusExtLite could not open the signature pad.")]
        public void WithoutAPadTheOneReplyIsTheError(bool driver, string error)
        {
            using (Host host = new Host(driver))
            {
                JObject reply = host.Ask("SignatureCapture");
                Assert.False((bool)reply["isSigned"]);
                Assert.Equal(error, (string)reply["errorMsg"]);
                Assert.Equal(3, (int)host.Ask("GetVersionInfo")["responseType"]);
                Assert.Null(host.Reply(1));
            }
        }

        [Fact]
        public void LoadSignatureCaptureWindowLoadsTheWindowThatSignatureCaptureShows()
        {
            using (Host host = new Host(settings: Host.Pad))
            {
                host.Send("LoadSignatureCaptureWindow");
                Assert.Equal(3, (int)host.Ask("GetVersionInfo")["responseType"]);
                Assert.Null(Window(1));

                Assert.True((bool)Sign(host, null, 30)["isSigned"]);
                // The same window again (Mono gives it a new X window), without the first signature.
                JObject second = Sign(host, null, 300);
                Assert.True((bool)second["isSigned"]);
                using (Bitmap picture = Picture(second))
                {
                    Assert.True(Where(picture, Ink).Min() > 250);
                }
            }
        }

        [Fact]
        public void SignCompleteThenSignatureCaptureSignsAgain()
        {
            using (Host host = new Host(settings: Host.Pad))
            {
                host.Send("LoadSignatureCaptureWindow");
                Assert.True((bool)Sign(host, null, 30)["isSigned"]);
                host.Send("SignComplete");
                Assert.True((bool)Sign(host, null, 30)["isSigned"]);
            }
        }

        [Fact]
        public void OnThePenDisplayTheWindowOpensCentredOnItsScreen()
        {
            using (Host host = new Host(settings: Host.PenDisplay))
            {
                host.Send("SignatureCapture");
                string window = Window();
                var geometry = Geometry(window);
                Assert.InRange(geometry.x + geometry.width / 2, 630, 650);
                Assert.InRange(geometry.y + geometry.height / 2, 380, 420);
                Draw(window, 30, 80);
                Click("OK");
                JObject reply = host.Reply();
                Assert.True((bool)reply["isSigned"]);
                Assert.Equal("Penwright", (string)JObject.Parse((string)reply["padInfo"])["padName"]);
            }
        }

        /// <summary>
        /// A 160 pixel wide stroke on the 500 pixel signing area, in a 250 by 75 picture: PNG (0) or
        /// JPEG (1), transparent only as PNG; the signing area fitted (half size) or the stroke
        /// alone, enlarged by at most maxUpScalePercent.
        /// </summary>
        [Theory]
        [InlineData(0, true, false, 0, 70, 90)]
        [InlineData(1, true, true, 100, 240, 250)]
        [InlineData(0, false, true, 10, 170, 185)]
        public void TheImageHasTheRequestedFormatTransparencyAndScaling(int imageFormat, bool imageTransparency, bool imageScaling, float maxUpScalePercent, int minInkWidth, int maxInkWidth)
        {
            using (Host host = new Host(settings: Host.Pad))
            {
                JObject reply = Sign(host, new { imageFormat, imageX = 250, imageY = 75, imageTransparency, imageScaling, maxUpScalePercent }, 40);
                Assert.Equal(imageFormat == 1 ? 0xFF : 0x89, Convert.FromBase64String((string)reply["imageData"])[0]);
                using (Bitmap picture = Picture(reply))
                {
                    Assert.Equal(new Size(250, 75), picture.Size);
                    Assert.Equal(imageTransparency && imageFormat == 0 ? 0 : 255, picture.GetPixel(0, 0).A);
                    int[] ink = Where(picture, Ink);
                    Assert.InRange(ink.Max() - ink.Min() + 1, minInkWidth, maxInkWidth);
                }
            }
        }

        [Fact]
        public void CustomTextIsFittedIntoItsBandBelowTheSignature()
        {
            using (Host host = new Host(settings: Host.Pad))
            {
                JObject reply = Sign(host, new
                {
                    imageX = 200,
                    imageY = 100,
                    penColor = "Red",
                    displayCustomTextDetails = true,
                    customTextPercent = 40,
                    customTextLine1 = "Signed by Alexandra Montgomery",
                    customTextLine2 = "for Consolidated Holdings Ltd"
                }, 40);
                using (Bitmap picture = Picture(reply))
                {
                    int[] textRows = Where(picture, Text, false);
                    Assert.NotEmpty(textRows);
                    Assert.True(textRows.Min() >= 60);
                    Assert.True(Where(picture, Text).Max() < 198);
                    Assert.True(Where(picture, Red, false).Max() < 60);
                }
            }
        }

        [Fact]
        public void ASavedCustomWindowGivesTheWindowItsLayout()
        {
            using (Host host = new Host(settings: Host.Pad))
            using (Bitmap icon = new Bitmap(16, 16))
            using (MemoryStream png = new MemoryStream())
            {
                icon.Save(png, System.Drawing.Imaging.ImageFormat.Png);
                Assert.Equal(1, (int)host.Ask("CustomSigningWindow", new
                {
                    signingWindow = new { size = new { width = 700, height = 300 }, location = new { x = 100, y = 50 }, formBorderStyle = 1, windowTitle = "Sign here" },
                    signingArea = new { backColor = "#FFFFEE", dock = 5 },
                    signingWindowIconButtonsContainer = new { size = 60, padding = new { all = 0 }, dock = 2 },
                    signingWindowIconButtons = new { size = 48, margin = new { all = 0 }, iconOK = new { image = Convert.ToBase64String(png.ToArray()) } }
                })["status"]);

                host.Send("SignatureCapture", new { customWindow = true });
                string window = Window(title: "Sign here");
                var geometry = Geometry(window);
                Assert.Equal((100, 50), (geometry.x, geometry.y));
                Assert.InRange(geometry.width, 680, 700);
                Draw(window, 100, 100);
                // OK is the third icon from the right of the bottom row, 48 pixels a side.
                Xdotool($"mousemove --window {window} {geometry.width - 120} {geometry.height - 36} click 1");
                Assert.True((bool)host.Reply()["isSigned"]);
            }
        }
    }
}
