using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using Evrinex.SigPlusExtLite.JSON;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Evrinex.SigPlusExtLite.Tests
{
    /// <summary>
    /// CustomSigningWindow, GetCustomWindowAttributes and ResetCustomWindow through the running
    /// program, then the validation's rules. Display 0 (the primary screen) is 1024x768, Display 1
    /// (the pen display under Host.PenDisplay) 1280x800.
    /// </summary>
    public class CustomSigningWindowTests
    {
        private static readonly string Png = MakePng();

        private static readonly JObject Layout = JObject.Parse(@"{
            signingWindow: { backColor: '#203040', size: { width: 900, height: 500 }, location: { x: 50, y: 60 }, windowState: 0, formBorderStyle: 1, windowTitle: 'Sign here – Grüße' },
            signingArea: { backColor: 'White', size: { width: 800, height: 300 }, location: { x: 10, y: 10 }, dock: 0 },
            signingWindowIconButtonsContainer: { backColor: '#CCC', size: 80, padding: { all: 4 }, dock: 2 },
            signingWindowIconButtons: { backColor: 'Gray', size: 64, margin: { left: 5 }, iconOK: { backColor: 'Green', image: 'PNG' }, iconCancel: { backColor: 'Red' } } }".Replace("PNG", Png));

        private static string MakePng()
        {
            using (Bitmap bitmap = new Bitmap(4, 4))
            using (MemoryStream stream = new MemoryStream())
            {
                bitmap.Save(stream, ImageFormat.Png);
                return Convert.ToBase64String(stream.ToArray());
            }
        }

        private static void AssertSaved(Host host, JObject layout)
        {
            JObject reply = host.Ask("GetCustomWindowAttributes");
            Assert.Equal(6, (int)reply["responseType"]);
            Assert.Equal(1, (int)reply["status"]);
            JObject expected = JObject.FromObject(layout.ToObject<SigningWindowProperties>());
            foreach (string part in new[] { "signingWindow", "signingArea", "signingWindowIconButtonsContainer", "signingWindowIconButtons" })
            {
                Assert.True(JToken.DeepEquals(expected[part], reply[part] ?? JValue.CreateNull()), part);
            }
        }

        #region Jobs through the running program

        [Fact]
        public void AValidLayoutIsSavedAndAnsweredBack()
        {
            using (Host host = new Host())
            {
                JObject reply = host.Ask("CustomSigningWindow", Layout);
                Assert.Equal(5, (int)reply["responseType"]);
                Assert.Equal(1, (int)reply["status"]);
                Assert.Null(reply["errorMsg"]);
                Assert.True(File.Exists(Path.Combine(host.Home, "config", "Evrinex Systems\\SigPlusExtLite", "Custom Signing Window", "CustomSigningWindow.json")));
                AssertSaved(host, Layout);
            }
        }

        [Fact]
        public void EachKindOfMistakeIsNamedAndTheSavedLayoutStays()
        {
            string[,] mistakes =
            {
                { "{ signingWindow: { backColor: 'notacolor' } }", "signingWindow.backColor \"notacolor\" is not a color." },
                { "{ signingWindow: { size: { width: 1100, height: 500 } } }", "signingWindow.size.width 1100 is out of range 1 to 1024." },
                { "{ signingWindow: { windowState: 3 } }", "signingWindow.windowState 3 is not a FormWindowState value." },
                { "{ signingArea: { dock: 6 } }", "signingArea.dock 6 is not a DockStyle value." },
                { "{ signingWindowIconButtons: { iconClear: { image: 'bm90IGEgcGljdHVyZQ==' } } }", "signingWindowIconButtons.iconClear.image is not a base64 picture." },
            };
            using (Host host = new Host())
            {
                Assert.Equal(1, (int)host.Ask("CustomSigningWindow", Layout)["status"]);
                for (int i = 0; i < mistakes.GetLength(0); i++)
                {
                    JObject reply = host.Ask("CustomSigningWindow", JObject.Parse(mistakes[i, 0]));
                    Assert.Equal(5, (int)reply["responseType"]);
                    Assert.Equal(-1, (int)reply["status"]);
                    Assert.Equal(mistakes[i, 1], (string)reply["errorMsg"]);
                }
                AssertSaved(host, Layout);
            }
        }

        [Fact]
        public void OnThePenDisplaySizesAreCheckedAgainstItsScreen()
        {
            JObject fits = JObject.Parse("{ signingWindow: { size: { width: 1280, height: 800 }, location: { x: 0, y: 0 } } }");
            using (Host host = new Host(settings: Host.PenDisplay))
            {
                Assert.Equal(1, (int)host.Ask("CustomSigningWindow", fits)["status"]);
                JObject reply = host.Ask("CustomSigningWindow", JObject.Parse("{ signingWindow: { size: { width: 1280, height: 801 } } }"));
                Assert.Equal("signingWindow.size.height 801 is out of range 1 to 800.", (string)reply["errorMsg"]);
                AssertSaved(host, fits);
            }
        }

        [Fact]
        public void AfterResetThereIsNoLayout()
        {
            using (Host host = new Host())
            {
                JObject none = host.Ask("GetCustomWindowAttributes");
                Assert.Equal(-1, (int)none["status"]);
                Assert.Equal(1, (int)host.Ask("CustomSigningWindow", Layout)["status"]);
                host.Send("ResetCustomWindow");
                JObject reply = host.Ask("GetCustomWindowAttributes");
                Assert.Equal(6, (int)reply["responseType"]);
                Assert.Equal(-1, (int)reply["status"]);
                Assert.Equal("No custom signing window is saved.", (string)reply["errorMsg"]);
                Assert.Null(reply["signingWindow"]);
            }
        }

        #endregion

        #region Validation rules

        /// <summary>
        /// Validates the request (single quotes allowed; PNG stands for a picture) and checks that
        /// the first wrong value is the one named, or that there is none when wrongValue is null.
        /// </summary>
        private static void Check(string request, string wrongValue, bool isGemView = false, string displayName = "", int monitorNumber = -1)
        {
            CustomSigningWindow window = JsonConvert.DeserializeObject<CustomSigningWindow>(request.Replace("PNG", Png));
            bool valid = window.CustomSigningWindowValidation(isGemView, displayName, monitorNumber, out string message, out int type);
            Assert.Equal(wrongValue == null, valid);
            Assert.Equal(valid ? 1 : -1, type);
            if (wrongValue == null)
            {
                Assert.Equal(string.Empty, message);
            }
            else
            {
                Assert.StartsWith(wrongValue + " ", message);
            }
        }

        [Theory]
        [InlineData("{ signingWindow: { backColor: '#F00' }, signingArea: { backColor: 'LightGrey' } }", null)]
        [InlineData("{ signingWindow: { backColor: '#FF00GG' } }", "signingWindow.backColor")]
        [InlineData("{ signingArea: { backColor: 'pinkish' } }", "signingArea.backColor")]
        [InlineData("{ signingWindowIconButtonsContainer: { backColor: '#1234G' } }", "signingWindowIconButtonsContainer.backColor")]
        [InlineData("{ signingWindowIconButtons: { backColor: 'x' } }", "signingWindowIconButtons.backColor")]
        [InlineData("{ signingWindowIconButtons: { iconCancel: { backColor: 'x' } } }", "signingWindowIconButtons.iconCancel.backColor")]
        public void ColorsAreHtmlColorCodes(string request, string wrongValue)
        {
            Check(request, wrongValue);
        }

        [Theory]
        [InlineData("{ signingWindow: { size: { width: 1024, height: 768 }, location: { x: 0, y: 0 } } }", null)]
        [InlineData("{ signingWindow: { size: { width: 0 } } }", "signingWindow.size.width")]
        [InlineData("{ signingWindow: { size: { height: 769 } } }", "signingWindow.size.height")]
        [InlineData("{ signingWindow: { size: { width: 900 }, location: { x: 125 } } }", "signingWindow.location.x")]
        [InlineData("{ signingWindow: { location: { x: 1023, y: -1 } } }", "signingWindow.location.y")]
        [InlineData("{ signingWindow: { size: { width: 900, height: 500 } }, signingArea: { size: { width: 900, height: 501 } } }", "signingArea.size.height")]
        [InlineData("{ signingWindow: { size: { width: 900 } }, signingArea: { size: { width: 800 }, location: { x: 101 } } }", "signingArea.location.x")]
        [InlineData("{ signingWindow: { size: { width: 900, height: 500 } }, signingWindowIconButtonsContainer: { size: 600, dock: 3 } }", null)]
        [InlineData("{ signingWindow: { size: { width: 900, height: 500 } }, signingWindowIconButtonsContainer: { size: 600, dock: 2 } }", "signingWindowIconButtonsContainer.size")]
        [InlineData("{ signingWindowIconButtonsContainer: { padding: { top: -1 } } }", "signingWindowIconButtonsContainer.padding.top")]
        [InlineData("{ signingWindowIconButtons: { size: 0 } }", "signingWindowIconButtons.size")]
        [InlineData("{ signingWindowIconButtons: { margin: { all: 769 } } }", "signingWindowIconButtons.margin.all")]
        public void SizesAndLocationsFitTheScreenAndTheWindow(string request, string wrongValue)
        {
            Check(request, wrongValue);
        }

        [Theory]
        [InlineData("{ signingWindow: { windowState: 2, formBorderStyle: 6 }, signingArea: { dock: 5 }, signingWindowIconButtonsContainer: { dock: 1 } }", null)]
        [InlineData("{ signingWindow: { formBorderStyle: 7 } }", "signingWindow.formBorderStyle")]
        [InlineData("{ signingArea: { dock: -1 } }", "signingArea.dock")]
        [InlineData("{ signingWindowIconButtonsContainer: { dock: 6 } }", "signingWindowIconButtonsContainer.dock")]
        public void EnumValuesMustBeDefined(string request, string wrongValue)
        {
            Check(request, wrongValue);
        }

        [Theory]
        [InlineData("{ signingWindowIconButtons: { iconOK: { image: 'PNG' }, iconCancel: { image: '' } } }", null)]
        [InlineData("{ signingWindowIconButtons: { iconOK: { image: 'not base64!' } } }", "signingWindowIconButtons.iconOK.image")]
        [InlineData("{ signingWindowIconButtons: { iconCancel: { image: 'bm90IGEgcGljdHVyZQ==' } } }", "signingWindowIconButtons.iconCancel.image")]
        public void IconImagesArePictures(string request, string wrongValue)
        {
            Check(request, wrongValue);
        }

        [Theory]
        [InlineData(true, "Display 1", 1, null)]
        [InlineData(true, "Display 1", -1, null)]
        [InlineData(false, "Display 1", 1, "signingWindow.size.width")]
        [InlineData(true, "No such display", -1, "signingWindow.size.width")]
        public void ThePenDisplaysScreenIsFoundByNumberOrName(bool isGemView, string displayName, int monitorNumber, string wrongValue)
        {
            Check("{ signingWindow: { size: { width: 1280, height: 800 } } }", wrongValue, isGemView, displayName, monitorNumber);
        }

        #endregion
    }
}
