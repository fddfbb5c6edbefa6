using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;

using log4net;

namespace Evrinex.SigPlusExtLite
{
    /// <summary>
    /// One Configuration element of the idle screen's XML configuration (config_v2.1.xml; the
    /// default one, under src/IdleScreen, shows the layout). frmIdleScreen uses the first.
    /// </summary>
    public class Configuration
    {
        #region Private Members
        private static readonly ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        #endregion Private Members

        #region Public properties
        public bool IdleDisplay { get; set; }
        public List<Images> Images { get; set; }
        public List<DevicType> DeviceType { get; set; }
        #endregion Public properties

        #region Public Methods

        /// <summary>
        /// Reads every Configuration element under the file's root element; a missing element
        /// reads as false, 0 or no links. A file that cannot be read or is no XML gives null.
        /// </summary>
        public IEnumerable<Configuration> ParseConfigurationData(string path)
        {
            logger.Debug("Configuration :: ParseConfigurationData() :: " + path);

            try
            {
                XDocument document;

                // Opened as a file: XDocument.Load(path) would take the path as a URI and turn the
                // backslash in SDKNAME's folder name into a separator.
                using (FileStream stream = File.OpenRead(path))
                {
                    document = XDocument.Load(stream);
                }

                return document.Root.Elements("Configuration").Select(configuration => new Configuration
                {
                    IdleDisplay = (bool?)configuration.Element("IdleDisplay") ?? false,
                    Images = configuration.Elements("Images").Select(images => new Images
                    {
                        ExternalLinksEnabled = (bool?)images.Element("ExternalLinksEnabled") ?? false
                    }).ToList(),
                    DeviceType = configuration.Elements("DeviceType").Select(deviceType => new DevicType
                    {
                        DeviceType = (int?)deviceType.Attribute("inch") ?? 0,
                        DeviceDirectionPortrait = deviceType.Elements("Portrait").Elements("Link").Select(link => link.Value.Trim()).ToList(),
                        DeviceDirectionLandscape = deviceType.Elements("Landscape").Elements("Link").Select(link => link.Value.Trim()).ToList()
                    }).ToList()
                }).ToList();
            }
            catch (Exception e)
            {
                logger.Debug("Configuration :: ParseConfigurationData() :: EXCEPTION " + e.Message);
                return null;
            }
        }
        #endregion Public Methods
    }

    /// <summary>
    /// The Images element: whether the pictures come from the configuration's links.
    /// </summary>
    public class Images
    {
        public bool ExternalLinksEnabled { get; set; }
    }

    /// <summary>
    /// A DeviceType element: the tablet size in inches and the picture links for each orientation.
    /// </summary>
    public class DevicType
    {
        public int DeviceType { get; set; }
        public List<string> DeviceDirectionPortrait { get; set; }
        public List<string> DeviceDirectionLandscape { get; set; }
    }
}
