using System;
using System.Collections.Generic;
using System.Drawing;
using System.Threading.Tasks;
using Evrinex.SigPlusExtLite.Common;

namespace Evrinex.SigPlusExtLite.JSON
{
    public class IdleScreen
    {
        public MetaData metadata { get; set; }
        public string logo { get; set; }
        public void LoadIdleScreen() { throw new NotImplementedException("issue 5"); }
        public void CloseIdleScreen() { throw new NotImplementedException("issue 5"); }
        public void SaveIdleScreenLogoIntoLocalPath(string logo) { throw new NotImplementedException("issue 5"); }
        public void ResetIdleScreenLogo() { throw new NotImplementedException("issue 5"); }
    }

    public class DownloadIdleScreenImage
    {
        public Task DownloadIdleScreenImages() { throw new NotImplementedException("issue 5"); }
        public Task SyncIdleScreenImages() { throw new NotImplementedException("issue 5"); }
    }
}

namespace Evrinex.SigPlusExtLite
{
    public class Configuration
    {
        public bool IdleDisplay { get; set; }
        public List<Images> Images { get; set; }
        public List<DevicType> DeviceType { get; set; }
        public IEnumerable<Configuration> ParseConfigurationData(string path) { throw new NotImplementedException("issue 5"); }
    }

    public class Images
    {
        public bool ExternalLinksEnabled { get; set; }
    }

    public class DevicType
    {
        public int DeviceType { get; set; }
        public List<string> DeviceDirectionPortrait { get; set; }
        public List<string> DeviceDirectionLandscape { get; set; }
    }

    public class ImageHelper
    {
        public Image ScaleImage(Bitmap bitmap, int width, int height) { throw new NotImplementedException("issue 5"); }
    }

    public class ImageHash
    {
        public int VerifiyHash(string hash, byte[] data) { throw new NotImplementedException("issue 5"); }
    }
}
