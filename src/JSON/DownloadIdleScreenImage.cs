using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Threading.Tasks;

using log4net;

using Evrinex.SigPlusExtLite.Common;

namespace Evrinex.SigPlusExtLite.JSON
{
    /// <summary>
    /// DownloadIdleScreenImages request: a domain's idle screen pictures by orientation, kept where
    /// frmIdleScreen's DisplayType 2 reads them:
    /// ApplicationData\...\Images\Downloaded\Gemview\{domainName}\{Landscape|Portrait}\Org.
    /// </summary>
    public class DownloadIdleScreenImage
    {
        #region Private Members
        private static readonly ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        private static readonly HttpClient httpClient = new HttpClient();
        private const string SDKNAME = "Evrinex Systems\\SigPlusExtLite";
        private const string IMAGES = "Images";
        private const string DOWNLOAD = "Downloaded";
        private const string GEMVIEW = "Gemview";
        private const string PORTRAIT = "Portrait";
        private const string LANDSCAPE = "Landscape";
        private const string ORG = "Org";

        /// <summary>
        /// Kept in each {domainName}\{orientation} folder beside Org: the links downloaded there,
        /// one a line, which SyncIdleScreenImages brings up to date.
        /// </summary>
        private const string LINKS_FILE = "DownloadedLinks.txt";
        #endregion Private Members

        #region Public properties
        public MetaData metadata { get; set; }
        public string domainName { get; set; }
        public List<string> landscapeImages { get; set; } = new List<string>();
        public List<string> portraitImages { get; set; } = new List<string>();
        #endregion Public properties

        #region Public Methods

        /// <summary>
        /// Saves every http(s) picture of the request into the domain's Org folder of its
        /// orientation, all at once: a link that fails or does not answer leaves its old copy, if
        /// any, and does not stop the others. The links join those kept for SyncIdleScreenImages.
        /// </summary>
        public async Task DownloadIdleScreenImages()
        {
            logger.Debug("DownloadIdleScreenImage :: DownloadIdleScreenImages() :: domain " + domainName);

            try
            {
                await Task.WhenAll(DownloadImages(LANDSCAPE, landscapeImages), DownloadImages(PORTRAIT, portraitImages));
            }
            catch (Exception e)
            {
                logger.Debug("DownloadIdleScreenImage :: DownloadIdleScreenImages() :: EXCEPTION " + e.Message);
            }
        }

        /// <summary>
        /// Sync gets no request fields: it works from what DownloadIdleScreenImages kept, the
        /// DownloadedLinks.txt of every domain and orientation. For each link it reads the hash file
        /// beside the picture at the source (x.png has x.txt, the rule ParseConfigurationData uses)
        /// and fetches the picture again when the local copy is missing or its SHA-256 differs. A
        /// link whose hash file does not answer is left as it is.
        /// </summary>
        public async Task SyncIdleScreenImages()
        {
            logger.Debug("DownloadIdleScreenImage :: SyncIdleScreenImages()");

            try
            {
                if (Directory.Exists(DownloadedImagesPath))
                {
                    List<Task> syncs = new List<Task>();

                    foreach (string linksFile in Directory.GetFiles(DownloadedImagesPath, LINKS_FILE, SearchOption.AllDirectories))
                    {
                        string folder = Path.Combine(Path.GetDirectoryName(linksFile), ORG);
                        syncs.AddRange(File.ReadAllLines(linksFile).Select(link => SyncImage(link, folder)));
                    }

                    await Task.WhenAll(syncs);
                }
            }
            catch (Exception e)
            {
                logger.Debug("DownloadIdleScreenImage :: SyncIdleScreenImages() :: EXCEPTION " + e.Message);
            }
        }
        #endregion Public Methods

        #region Private Methods

        private static string DownloadedImagesPath
        {
            get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), SDKNAME, IMAGES, DOWNLOAD, GEMVIEW); }
        }

        private async Task DownloadImages(string orientation, List<string> links)
        {
            List<string> httpLinks = (links ?? new List<string>()).Where(IsHttpLink).ToList();

            if (httpLinks.Any())
            {
                // Rejects a domainName that leaves the Downloaded folder, as frmIdleScreen does.
                string folder = frmIdleScreen.CombineWithinFolder(DownloadedImagesPath, domainName, orientation);
                string linksFile = Path.Combine(folder, LINKS_FILE);
                Directory.CreateDirectory(Path.Combine(folder, ORG));

                IEnumerable<string> keptLinks = File.Exists(linksFile) ? File.ReadAllLines(linksFile) : new string[0];
                File.WriteAllLines(linksFile, keptLinks.Union(httpLinks));

                await Task.WhenAll(httpLinks.Select(link => FetchImage(link, Path.Combine(folder, ORG))));
            }
        }

        private static bool IsHttpLink(string link)
        {
            Uri uri;
            return Uri.TryCreate(link, UriKind.Absolute, out uri) && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps);
        }

        /// <summary>
        /// Saves the picture under the link's file name; the file is written only once the whole
        /// picture has come.
        /// </summary>
        private static async Task FetchImage(string link, string folder)
        {
            try
            {
                byte[] image = await httpClient.GetByteArrayAsync(link);
                File.WriteAllBytes(Path.Combine(folder, Path.GetFileName(link)), image);
                logger.Debug("DownloadIdleScreenImage :: FetchImage() :: saved " + link);
            }
            catch (Exception e)
            {
                logger.Debug("DownloadIdleScreenImage :: FetchImage() :: " + link + " :: EXCEPTION " + e.Message);
            }
        }

        private static async Task SyncImage(string link, string folder)
        {
            try
            {
                string hash = await httpClient.GetStringAsync(Path.ChangeExtension(link, ".txt"));
                string imagePath = Path.Combine(folder, Path.GetFileName(link));

                if (!File.Exists(imagePath) || new ImageHash().VerifyHash(hash, File.ReadAllBytes(imagePath)) != 1)
                {
                    await FetchImage(link, folder);
                }
            }
            catch (Exception e)
            {
                logger.Debug("DownloadIdleScreenImage :: SyncImage() :: " + link + " :: EXCEPTION " + e.Message);
            }
        }
        #endregion Private Methods
    }
}
