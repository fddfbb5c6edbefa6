/*
 * Shows a borderless, maximized idle screen on the tablet display: either a slideshow of pictures
 * or one default picture, with an optional small logo in the bottom-right corner. The constructor
 * places the form on the detected monitor and records its orientation, and the Load handler then
 * works out the device size string and picks a pipeline by DisplayType. Type 0 reads an XML
 * configuration, downloaded or default, fetches the image links it lists and shows the images from
 * a per-size folder. Types 1 and 2 show images from a per-domain downloaded folder (type 2) or
 * from the default folder, and keep DPI-scaled copies in a Scaled subfolder in step with the
 * originals. A timer then steps through lstImages on each tick. The methods pass their state
 * through fields such as imageFolderPath, scaledImageFolderPath, inch and selected, so their call
 * order matters, and most of them log and swallow their own exceptions.
 */
namespace Evrinex.SigPlusExtLite
{
    using System;
    using System.IO;
    using System.Net;
    using System.Linq;
    using System.Drawing;
    using System.Reflection;
    using System.Windows.Forms;
    using System.Text.RegularExpressions;
    using System.ComponentModel;
    using System.Collections.Generic;
    using System.Net.NetworkInformation;

    using log4net;
    using Evrinex.SigPlusExtLite.Support;

    /// <summary>
    /// A form whose only controls are picBoxLogo, the full-size picture, and picGemLogo, the corner
    /// logo that closes the form on double-click; the rest is folders on disk and a slideshow
    /// timer.
    /// </summary>
    public class frmIdleScreen : Form
    {
        #region Private Members

        /// <summary>
        /// Slideshow entries in the order they were found, indexed by selected. DisplayHomeScreen
        /// clears the list before refilling it, while DisplayHomeScreenEx only appends to it.
        /// NextImage resolves entries against imageFolderPath and NextDisplayImage resolves them
        /// against scaledImageFolderPath.
        /// </summary>
        private readonly List<string> lstImages = new List<string>();
        /// <summary>
        /// Folder segments of the on-disk layout: {AppData or
        /// CommonAppData}\SDKNAME\Images\{Downloaded or Default}\Gemview\{Landscape or Portrait},
        /// with Org holding the originals and Scaled\GV{inch} the resized copies, for example
        /// ...\Default\Gemview\Landscape\Scaled\GV10 when inch is "10".
        /// </summary>
        private const string GEMVIEW = "Gemview";
        private const string PORTRAIT = "Portrait";
        private const string LANDSCAPE = "Landscape";
        private const string DEFAULT = "Default";
        private const string DOWNLOAD = "Downloaded";
        private const string CONFIG = "Config";
        private const string IMAGES = "Images";
        /// <summary>
        /// The embedded backslash makes Path.Combine produce two nested folders.
        /// </summary>
        private const string SDKNAME = "Evrinex Systems\\SigPlusExtLite";
        private const string IDLE_SCREEN_LOGO_PATH = "Idle Screen Logo";
        private const string SCALED_IMAGES = "Scaled";
        private const string ORG = "Org";
        private const string GV = "GV";
        /// <summary>
        /// Index in lstImages of the picture on screen; both Next methods wrap it back to 0 after
        /// the last entry.
        /// </summary>
        private int selected = 0;
        /// <summary>
        /// Only this entry of the parsed configuration list is ever read.
        /// </summary>
        private const int FIRST_CONFIGURATION = 0;
        /// <summary>
        /// Image links for the matching device size and orientation, taken from the configuration
        /// by ParseConfigurationData; it stays null until a device type there matches inch.
        /// </summary>
        private List<string> externalLinkURLS;
        /// <summary>
        /// Shared working folder, rewritten by DownloadedImagesFolderPath, DisplayDefaultImage,
        /// ParseConfigurationData and GetImageFolderPath. ScaleAndSaveImage reads it to find the
        /// original whose date it copies, so it must point at the folder the scaled image came
        /// from.
        /// </summary>
        private string imageFolderPath;
        /// <summary>
        /// Device size as a string ("16", "10", "7", digits taken from the display name, or empty).
        /// It is set in the Load handler and appended to the GV and Gemview path segments; while it
        /// is empty, those segments are just GV and Gemview.
        /// </summary>
        private string inch = string.Empty;
        /// <summary>
        /// Filled by ConfigureHomeScreen only when the GemView sits on a secondary screen;
        /// GetTabletDisplayInch falls back to it outside a remote environment.
        /// </summary>
        private string tabletDisplayName = string.Empty;
        private readonly GemViewTabletDisplay gemViewTabletDisplay = new GemViewTabletDisplay();
        /// <summary>
        /// Set by ConfigureHomeScreen from the monitor's working area, and used only to choose the
        /// portrait or landscape link list; the other methods compare the form's Width and Height
        /// instead.
        /// </summary>
        private bool portraitmode = false;
        private static readonly ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        private readonly ImageHelper imageHelper = new ImageHelper();
        /// <summary>
        /// Filled by GetScreenDPI; ScaleAndSaveImage divides these by 96 to enlarge or shrink the
        /// scaled copies.
        /// </summary>
        private float screenDpiX;
        private float screenDpiY;
        private string scaledImageFolderPath;
        /// <summary>
        /// Scratch values shared between DisplayHomeScreenEx and ScaleAndSaveImage while comparing
        /// and stamping file dates.
        /// </summary>
        private string imageFileName;
        private DateTime imageFileDate;
        private DateTime scaledImageDate;
        private IContainer components = null;
        private System.Windows.Forms.Timer timerSlideShow;
        private PictureBox picBoxLogo;
        private PictureBox picGemLogo;
        #endregion Private Members

        #region Public properties

        /// <summary>
        /// Milliseconds between slides once a display method enables the timer; until then the
        /// designer's 1500 ms interval applies.
        /// </summary>
        public int Duration { get; set; } = 500;
        /// <summary>
        /// When non-empty, ParseConfigurationData tries to download the configuration from it, and
        /// GetImageFolderPath and DisplayHomeScreen add a DomainName folder level and filter by the
        /// configured links. A lone space counts as unset for the download but as set for those
        /// two.
        /// </summary>
        public string ConfigurationUrl { get; set; }
        /// <summary>
        /// Decides whether SetIdleScreenLogo shows picGemLogo and shortens picBoxLogo to make room
        /// for it.
        /// </summary>
        public bool DisplayLogo { get; set; }
        /// <summary>
        /// Used as a folder name under the logo, download and image roots.
        /// </summary>
        public string DomainName { get; set; }
        /// <summary>
        /// 0 runs DisplayHomeScreen; 1 and 2 run DisplayHomeScreenEx, where only 2 uses downloaded
        /// images and 1 always ends in DisplayDefaultImage. Any other value loads nothing, and the
        /// designer picture stays.
        /// </summary>
        public int DisplayType { get; set; }
        #endregion Public properties

        #region Constructors

        /// <summary>
        /// ConfigureHomeScreen must run after InitializeComponent, whose centred, maximized
        /// designer settings it replaces with the GemView monitor's bounds; image loading waits for
        /// the Load event, once inch is known.
        /// </summary>
        public frmIdleScreen()
        {
            logger.Debug("frmIdleScreen constructor");
            InitializeComponent();
            Cursor.Position = new Point(840, 500);
            Cursor.Current = Cursors.Arrow;
            ConfigureHomeScreen();
        }
        #endregion Constructors

        #region Private Methods

        /// <summary>
        /// Used to get the screen DPI
        /// </summary>
        private void GetScreenDPI()
        {
            logger.Debug("In GetScreenDPI() method");
            // Reads the form's DPI through a short-lived Graphics. If reading fails, the fields
            // keep their previous values, which start at 0.
            Graphics graphics = this.CreateGraphics();

            try
            {
                screenDpiX = graphics.DpiX;
                screenDpiY = graphics.DpiY;
            }
            catch (Exception ex)
            {
                logger.Debug("Exception: " + ex.Message);
            }
            finally
            {
                graphics.Dispose();
            }
        }

        /// <summary>
        /// Used to set the logo
        /// </summary>
        private void SetIdleScreenLogo()
        {
            logger.Debug("In SetIdleScreenLogo() method");

            try
            {
                //ReSet the idle screen logo.
                picBoxLogo.Image = null;
                // picBoxLogo is emptied and shown again so each display method starts from a blank
                // picture; picGemLogo gets a new image below only when DisplayLogo is set.
                picBoxLogo.SizeMode = PictureBoxSizeMode.Normal;
                picBoxLogo.Visible = true;

                if (DisplayLogo)
                {
                    // Pins the logo to the bottom-right corner: on a 1280x800 form with the 60x60
                    // designer logo, Left = 1280 - 60 - 5 = 1215 and Top = 800 - 60 - 2 = 738.
                    picGemLogo.Left = this.Width - picGemLogo.Width - 5;
                    picGemLogo.Top = this.Height - picGemLogo.Height - 2;

                    //Check domain Name based Logo image file exists
                    string CustomLogoImagePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), SDKNAME, IDLE_SCREEN_LOGO_PATH, DomainName, "CustomLogo.png");

                    // A per-user, per-domain CustomLogo.png takes precedence. If DomainName is
                    // null, Path.Combine above throws, and the catch skips all the sizing that
                    // follows.
                    if (File.Exists(CustomLogoImagePath))
                    {
                        using (FileStream fstream = File.OpenRead(CustomLogoImagePath))
                        {
                            picGemLogo.Image = Image.FromStream(fstream);
                            fstream.Close();
                        }
                    }
                    else
                    {
                        //Set default logo.
                        CustomLogoImagePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), SDKNAME, IDLE_SCREEN_LOGO_PATH, "Default.png");
                        // Falls back to the machine-wide Default.png. If that file is missing,
                        // File.OpenRead throws and the catch leaves picBoxLogo at its previous
                        // size.
                        using (FileStream fstream = File.OpenRead(CustomLogoImagePath))
                        {
                            picGemLogo.Image = Image.FromStream(fstream);
                            fstream.Close();
                        }
                    }

                    picGemLogo.SizeMode = PictureBoxSizeMode.StretchImage;
                    picBoxLogo.Width = this.Width;
                    // Leaves a strip for the logo: 800 - 60 - 5 = 735 pixels tall on an 800-pixel
                    // form. ScaleAndSaveImage scales copies to this height, so this method must
                    // run before any scaling.
                    picBoxLogo.Height = this.Height - picGemLogo.Height - 5;
                }

                // Without a logo, the picture covers the whole form.
                if (DisplayLogo == false)
                {
                    picBoxLogo.Width = this.Width;
                    picBoxLogo.Height = this.Height;
                }

                picGemLogo.Visible = DisplayLogo;
            }
            catch (Exception ex)
            {
                logger.Debug("Exception: " + ex.Message);
            }
        }

        /// <summary>
        /// Used to display idle screen images internally downloaded.
        /// </summary>
        private void DisplayHomeScreenEx()
        {
            logger.Debug("In DisplayHomeScreenEx() method");

            // Order matters here: GetScreenDPI and SetIdleScreenLogo set the DPI fields and
            // picBoxLogo's size, and ScaleAndSaveImage reads both.
            try
            {
                //Get screen DPI.
                GetScreenDPI();

                //Set logo
                SetIdleScreenLogo();

                // Only type 2 reads the per-domain downloaded folder, which
                // DownloadedImagesFolderPath sets up and which falls back to the default folder
                // when DomainName is rejected; other values go to DisplayDefaultImage.
                if (DisplayType == 2)
                {
                    //Image downloaded folder path based on device and orientation
                    DownloadedImagesFolderPath();

                    //Check scaled image folder path exists or not
                    if (!Directory.Exists(scaledImageFolderPath))
                    {
                        // Created up front so the listing below has a folder to read and
                        // ScaleAndSaveImage has one to save into.
                        Directory.CreateDirectory(scaledImageFolderPath);
                    }

                    //Scaled Images Deletion start

                    //Scaled images directory
                    DirectoryInfo scaledImagesDirectory = new DirectoryInfo(scaledImageFolderPath);

                    // Brings the scaled cache in line with the originals before anything is shown.
                    // Copies whose original is gone, or whose original changed, are deleted here,
                    // and the loop further down rebuilds any that are missing.
                    if (scaledImagesDirectory.Exists)
                    {
                        //Get all scaled images files from a directory
                        FileInfo[] scaledFiles = (new[] { "*.png", "*.jpeg", "*.jpg", "*.bmp", "*.GIF", "*.TIF", "*.TIFF" })
                            .SelectMany(i => scaledImagesDirectory.GetFiles(i, SearchOption.TopDirectoryOnly))
                            .Distinct()
                            .ToArray();

                        //Get scaled image files count is greater than 0.
                        if (scaledFiles.Any())
                        {
                            foreach (FileInfo file in scaledFiles)
                            {
                                //Delete if original image not exits
                                if (!File.Exists(Path.Combine(imageFolderPath, file.Name)))
                                {
                                    // A scaled copy without an original is removed. The check that
                                    // follows then finds no original, so that file is left alone.
                                    File.Delete(Path.Combine(scaledImageFolderPath, file.Name));
                                }

                                //Compare the downloaded and scaled image file dates
                                if (File.Exists(Path.Combine(imageFolderPath, file.Name)))
                                {
                                    // ScaleAndSaveImage stamps each copy with its original's write
                                    // time. Any difference, earlier or later, therefore means the
                                    // original was replaced, and the stale copy is deleted so it
                                    // gets rebuilt below.
                                    imageFileDate = File.GetLastWriteTime(Path.Combine(imageFolderPath, file.Name));
                                    scaledImageDate = File.GetLastWriteTime(Path.Combine(scaledImageFolderPath, file.Name));

                                    //Delete the scaled image if the downloaded image has changed
                                    if (imageFileDate != scaledImageDate)
                                    {
                                        File.Delete(Path.Combine(scaledImageFolderPath, file.Name));
                                    }
                                }
                            }
                        }
                    }

                    //Scaled Images Deletion Ends

                    DirectoryInfo dirInfo = new DirectoryInfo(imageFolderPath);

                    if (dirInfo.Exists)
                    {
                        //Get all image files from a directory
                        FileInfo[] files = (new[] { "*.png", "*.jpeg", "*.jpg", "*.bmp", "*.GIF", "*.TIF", "*.TIFF" })
                            .SelectMany(i => dirInfo.GetFiles(i, SearchOption.TopDirectoryOnly))
                            .Distinct()
                            .ToArray();

                        if (files.Any())
                        {
                            foreach (FileInfo file in files)
                            {
                                // Appends without clearing, so the slideshow order follows the
                                // order in which the filter patterns found the files.
                                lstImages.Add(file.Name);
                            }

                            //Checks scaled images exists or not
                            //If scaled images not exist then scale the selected images based on device and orientation.
                            foreach (string imageFile in lstImages)
                            {
                                // Only missing copies are scaled: new originals, and those whose
                                // stale copy was deleted above.
                                if (!File.Exists(Path.Combine(scaledImageFolderPath, imageFile)))
                                {
                                    ScaleAndSaveImage(Path.Combine(imageFolderPath, imageFile));
                                }
                            }

                            // With, say, three images the timer cycles them every Duration
                            // milliseconds; with one image it is stopped so the single picture
                            // stays on screen.
                            if (files.Count() > 1)
                            {
                                timerSlideShow.Enabled = true;
                                timerSlideShow.Interval = Duration;
                            }
                            else
                            {
                                timerSlideShow.Enabled = false;
                            }

                            picBoxLogo.Left = 0;
                            picBoxLogo.Top = 0;

                            // The first picture comes from the scaled folder. If scaling it
                            // failed, the file is missing, OpenRead throws and the catch logs the
                            // error, leaving picBoxLogo as SetIdleScreenLogo left it.
                            using (FileStream fstream = File.OpenRead(Path.Combine(scaledImageFolderPath, files[0].Name)))
                            {
                                // GDI+ reads the stream for as long as the image lives, so the
                                // picture gets a copy that stays open.
                                MemoryStream imageStream = new MemoryStream();
                                fstream.CopyTo(imageStream);
                                picBoxLogo.Image = Image.FromStream(imageStream);
                                fstream.Close();
                            }

                            // The copy was made at form width minus 8 by picBoxLogo's height, so
                            // stretching it fills the picture area.
                            picBoxLogo.SizeMode = PictureBoxSizeMode.StretchImage;
                        }
                        else
                        {
                            // The folder exists but holds no image matching the filters.
                            DisplayDefaultImage();
                        }
                    }
                    else
                    {
                        // The downloaded folder does not exist yet.
                        DisplayDefaultImage();
                    }
                }
                else
                {
                    DisplayDefaultImage();
                }
            }
            catch (Exception ex)
            {
                logger.Debug("Exception: " + ex.Message);
            }
        }

        /// <summary>
        /// Used to Display the default image if the user 'no-idle screen logo' option is selected in the configuration.
        /// </summary>
        private void DisplayDefaultImage()
        {
            logger.Debug("In DisplayDefaultImage() method");

            try
            {
                // Machine-wide default originals, laid out like the downloaded ones but without a
                // domain level.
                imageFolderPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), SDKNAME, IMAGES, DEFAULT, GEMVIEW);
                scaledImageFolderPath = imageFolderPath;

                // Orientation comes from the form's own size, which ConfigureHomeScreen has
                // already set from the monitor.
                if (this.Width > this.Height)
                {
                    imageFolderPath = Path.Combine(imageFolderPath, LANDSCAPE, ORG);
                    scaledImageFolderPath = Path.Combine(scaledImageFolderPath, LANDSCAPE, SCALED_IMAGES, GV + inch);
                }
                else
                {
                    imageFolderPath = Path.Combine(imageFolderPath, PORTRAIT, ORG);
                    scaledImageFolderPath = Path.Combine(scaledImageFolderPath, PORTRAIT, SCALED_IMAGES, GV + inch);
                }

                DirectoryInfo dirInfo = new DirectoryInfo(imageFolderPath);

                // Unlike DisplayHomeScreenEx, this search also looks in subfolders of Org.
                FileInfo[] files = (new[] { "*.png", "*.jpeg", "*.jpg", "*.bmp", "*.GIF", "*.TIF", "*.TIFF" })
                   .SelectMany(i => dirInfo.GetFiles(i, SearchOption.AllDirectories)).Distinct().ToArray();

                if (!Directory.Exists(scaledImageFolderPath))
                {
                    Directory.CreateDirectory(scaledImageFolderPath);
                }

                // Only the first image is used, and it is scaled if no copy exists yet. With no
                // image in Org, files[0] throws and the catch logs it.
                if (!File.Exists(Path.Combine(scaledImageFolderPath, files[0].Name)))
                {
                    ScaleAndSaveImage(Path.Combine(imageFolderPath, files[0].Name));
                }

                // A black background frames the centred picture wherever it is smaller than
                // picBoxLogo.
                picBoxLogo.BackColor = Color.Black;
                picBoxLogo.Left = 0;
                picBoxLogo.Top = 0;

                using (FileStream fstream = File.OpenRead(Path.Combine(scaledImageFolderPath, files[0].Name)))
                {
                    // GDI+ reads the stream for as long as the image lives, so the picture gets a
                    // copy that stays open.
                    MemoryStream imageStream = new MemoryStream();
                    fstream.CopyTo(imageStream);
                    picBoxLogo.Image = Image.FromStream(imageStream);
                    fstream.Close();
                }

                picBoxLogo.SizeMode = PictureBoxSizeMode.CenterImage;
                // A single default picture needs no slideshow, so the timer started in the Load
                // handler is stopped.
                timerSlideShow.Enabled = false;
            }
            catch (Exception ex)
            {
                logger.Debug("Exception: " + ex.Message);
            }
        }

        /// <summary>
        /// Used to scale and save image.
        /// </summary>
        /// <param name="imagePath"></param>
        private void ScaleAndSaveImage(string imagePath)
        {
            logger.Debug("In ScaleAndSaveImage() method");

            try
            {
                // The copy keeps the original's file name, because DisplayHomeScreenEx matches
                // originals to copies by name.
                imageFileName = Path.GetFileName(imagePath);

                // Used for memory leak issue fix
                // Dispose the Image object once the work is done
                using (FileStream imageStream = File.OpenRead(imagePath))
                {
                    using (Image image = Image.FromStream(imageStream))
                    {
                        // The target size depends on the form's width and on picBoxLogo's height
                        // as SetIdleScreenLogo set it.
                        Size size = new Size(this.Width - 8, picBoxLogo.Height);//Some times image scales out side, so added some pixels
                        Bitmap resizedImage = new Bitmap(image, size);
                        // Under Mono a new bitmap has no resolution (0) to divide by below: give it Windows' 96.
                        resizedImage.SetResolution(96, 96);

                        // Converts 96-DPI pixels to screen pixels: at 120 DPI, a 1272x735 bitmap
                        // gives 1272 x 1.25 = 1590 by 735 x 1.25 = 918.75; Convert.ToInt32 rounds
                        // these to 1590 and 919. At 96 DPI the factor is 1 and the size is
                        // unchanged.
                        SizeF dimensions = new SizeF(resizedImage.Width * (screenDpiX / resizedImage.HorizontalResolution), resizedImage.Height * (screenDpiY / resizedImage.VerticalResolution));

                        Image scaledImage = imageHelper.ScaleImage(resizedImage, Convert.ToInt32(dimensions.Width), Convert.ToInt32(dimensions.Height));
                        scaledImage.Save(Path.Combine(scaledImageFolderPath, imageFileName));
                        scaledImage.Dispose();
                        resizedImage.Dispose();

                        // This is used for compare scaled images date with downloaded images date
                        imageFileDate = File.GetLastWriteTime(Path.Combine(imageFolderPath, imageFileName));
                        File.SetLastWriteTime(Path.Combine(scaledImageFolderPath, imageFileName), imageFileDate);
                        File.SetCreationTime(Path.Combine(scaledImageFolderPath, imageFileName), imageFileDate);
                    }
                }
            }
            catch (Exception ex)
            {
                logger.Debug("Exception: " + ex.Message);
            }
        }

        /// <summary>
        /// Used to get the downloaded image folder path based on domain name and orientation.
        /// </summary>
        private void DownloadedImagesFolderPath()
        {
            logger.Debug("In DownloadedImagesFolderPath() method");

            try
            {
                // Per-user downloaded root; both fields start from it and then branch into Org and
                // Scaled.
                imageFolderPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), SDKNAME, IMAGES, DOWNLOAD, GEMVIEW);
                scaledImageFolderPath = imageFolderPath;

                if (imageFolderPath != null)
                {
                    // Orientation is decided by the form's width against its height, not by
                    // portraitmode.
                    if (this.Width > this.Height)
                    {
                        // CombineWithinFolder throws for a null DomainName or one that leads out
                        // of the root, such as "..\other", and the catch below then switches to
                        // the default folders.
                        imageFolderPath = CombineWithinFolder(imageFolderPath, DomainName, LANDSCAPE, ORG);
                        scaledImageFolderPath = CombineWithinFolder(scaledImageFolderPath, DomainName, LANDSCAPE, SCALED_IMAGES, GV + inch);
                    }
                    else
                    {
                        imageFolderPath = CombineWithinFolder(imageFolderPath, DomainName, PORTRAIT, ORG);
                        scaledImageFolderPath = CombineWithinFolder(scaledImageFolderPath, DomainName, PORTRAIT, SCALED_IMAGES, GV + inch);
                    }
                }
            }
            catch (Exception ex)
            {
                logger.Debug("Exception: " + ex.Message);
                // A rejected DomainName or any other failure falls back to the default originals
                // and their scaled copies for the current orientation, as DisplayDefaultImage lays
                // them out.
                imageFolderPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), SDKNAME, IMAGES, DEFAULT, GEMVIEW);
                scaledImageFolderPath = imageFolderPath;

                if (this.Width > this.Height)
                {
                    imageFolderPath = Path.Combine(imageFolderPath, LANDSCAPE, ORG);
                    scaledImageFolderPath = Path.Combine(scaledImageFolderPath, LANDSCAPE, SCALED_IMAGES, GV + inch);
                }
                else
                {
                    imageFolderPath = Path.Combine(imageFolderPath, PORTRAIT, ORG);
                    scaledImageFolderPath = Path.Combine(scaledImageFolderPath, PORTRAIT, SCALED_IMAGES, GV + inch);
                }
            }
        }

        /// <summary>
        /// Used to display the next image on every timerSlideShow tick event.
        /// </summary>
        private void NextDisplayImage()
        {
            logger.Debug("In NextDisplayImage() method");

            try
            {
                // Wraps around: with three entries, selected goes 0, 1, 2, 0. With an empty list,
                // Count - 1 is -1, so selected only increments and nothing is shown.
                if (selected == (lstImages.Count - 1))
                {
                    selected = 0;
                    ShowDisplayImage(Path.Combine(scaledImageFolderPath, lstImages[selected]));
                }
                else
                {
                    selected = selected + 1;

                    if (selected <= (lstImages.Count - 1))
                    {
                        ShowDisplayImage(Path.Combine(scaledImageFolderPath, lstImages[selected]));
                    }
                }
            }
            catch (Exception ex)
            {
                logger.Debug("Exception: " + ex.Message);
            }
        }

        /// <summary>
        /// Used to display the given image in the idle screen.
        /// </summary>
        private void ShowDisplayImage(string imagePath)
        {
            logger.Debug("In ShowDisplayImage() method");

            try
            {
                picBoxLogo.Left = 0;
                picBoxLogo.Top = 0;

                // Paths come from scaledImageFolderPath. If the file is missing, the error is
                // logged and the previous picture stays.
                using (FileStream fstream = File.OpenRead(imagePath))
                {
                    // GDI+ reads the stream for as long as the image lives, so the picture gets a
                    // copy that stays open; the picture it replaces is released.
                    MemoryStream imageStream = new MemoryStream();
                    fstream.CopyTo(imageStream);
                    Image previousImage = picBoxLogo.Image;
                    picBoxLogo.Image = Image.FromStream(imageStream);
                    previousImage?.Dispose();
                    fstream.Close();
                }
            }
            catch (Exception ex)
            {
                logger.Debug("Exception: " + ex.Message);
            }
        }

        /// <summary>
        /// Used to Get the image folder path from device inch.
        /// </summary>
        /// <returns></returns>
        private string GetImageFolderPath()
        {
            logger.Debug("In GetImageFolderPath() method");

            try
            {
                logger.Debug("Device Type(inch): " + inch);

                // Expects the root that ParseConfigurationData stored, and adds Gemview{inch}, the
                // orientation and, when a configuration URL is set, DomainName. For example, inch
                // "10" in landscape gives ...\Gemview10\Landscape\{DomainName}, which is the same
                // folder ParseConfigurationData downloads into.
                if (imageFolderPath != null)
                {
                    if (!string.IsNullOrEmpty(ConfigurationUrl)) //checking local config url for internal idle screen images
                    {
                        if (this.Width > this.Height)
                        {
                            imageFolderPath = Path.Combine(imageFolderPath, GEMVIEW + inch, LANDSCAPE, DomainName);
                        }
                        else
                        {
                            imageFolderPath = Path.Combine(imageFolderPath, GEMVIEW + inch, PORTRAIT, DomainName);
                        }
                    }
                    else //// without checking local config url images will downloaded as internal idle screen images
                    {
                        // Without a configuration URL, images sit directly in the orientation
                        // folder with no domain level.
                        if (this.Width > this.Height)
                        {
                            imageFolderPath = Path.Combine(imageFolderPath, GEMVIEW + inch, LANDSCAPE);
                        }
                        else
                        {
                            imageFolderPath = Path.Combine(imageFolderPath, GEMVIEW + inch, PORTRAIT);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                logger.Debug("Exception: " + ex.Message);
                // Reached, for example, when DomainName is null and Path.Combine throws. The
                // default root is used with the same size and orientation levels.
                imageFolderPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), SDKNAME, IMAGES, DEFAULT);

                if (this.Width > this.Height)
                {
                    imageFolderPath = Path.Combine(imageFolderPath, GEMVIEW + inch, LANDSCAPE);
                }
                else
                {
                    imageFolderPath = Path.Combine(imageFolderPath, GEMVIEW + inch, PORTRAIT);
                }
            }

            return imageFolderPath;
        }

        /// <summary>
        /// Used to display the idle screen images from the configured image folder path
        /// </summary>
        private void DisplayHomeScreen()
        {
            logger.Debug("In DisplayHomeScreen() method");
            // Cleared first because this method rebuilds the slideshow list from scratch.
            lstImages.Clear();

            try
            {
                // ParseConfigurationData leaves a root in imageFolderPath, which
                // GetImageFolderPath then extends. If the configuration disables the idle display,
                // the root is whatever the field already held, which may be null.
                ParseConfigurationData();
                imageFolderPath = GetImageFolderPath();

                // The close is queued with BeginInvoke, so it runs after the current handler
                // returns. The code below still runs, DirectoryInfo rejects the null path, and the
                // catch logs it.
                if (imageFolderPath == null)
                {
                    this.Hide();
                    this.BeginInvoke(new MethodInvoker(this.Close));
                }

                //Set Idle screen log and GV logo
                SetIdleScreenLogo();

                logger.Debug("image folder " + imageFolderPath);
                DirectoryInfo dirInfo = new DirectoryInfo(imageFolderPath);

                //Get all image files from a directory
                FileInfo[] files = (new[] { "*.png", "*.jpeg", "*.jpg", "*.bmp", "*.GIF", "*.TIF", "*.TIFF" })
                    .SelectMany(i => dirInfo.GetFiles(i, SearchOption.AllDirectories)).Distinct().ToArray();

                //Add files name if domain name and downloaded files name are same
                if (!string.IsNullOrEmpty(ConfigurationUrl))
                {
                    // Keeps only files whose names equal the last segment of a configured link, so
                    // left-over downloads are not shown. This needs externalLinkURLS, which is set
                    // only when a device type matched inch.
                    foreach (FileInfo file in files)
                    {
                        foreach (string externalLink in externalLinkURLS)
                        {
                            if (file.Name == Path.GetFileName(externalLink))
                            {
                                lstImages.Add(file.Name);
                                break;
                            }
                        }
                    }
                }

                if (files.Any())
                {
                    // A single file is shown directly from its full path and no slideshow is set
                    // up.
                    if (files.Count() == 1)
                    {
                        ShowImage(files[0].FullName);
                        picBoxLogo.BackColor = Color.Black;
                        picBoxLogo.Left = 0;
                        picBoxLogo.Top = 0;
                        picBoxLogo.SizeMode = PictureBoxSizeMode.CenterImage;
                    }
                    else
                    {
                        logger.Debug("frmIdleScreen :: DisplayHomeScreen() :: Image files added.");

                        //Add files name for usb downloaded images
                        if (string.IsNullOrEmpty(ConfigurationUrl))
                        {
                            // With no configuration URL, every file found is added, in the order
                            // the filters found them.
                            for (int i = 0; i < files.Count(); i++)
                            {
                                lstImages.Add(files[i].ToString());
                            }
                        }

                        // The first entry is shown at once, and the timer takes over from there.
                        // With a URL set but no matching file names, lstImages is empty, the index
                        // throws and the catch logs it.
                        ShowImage(Path.Combine(imageFolderPath, lstImages[0]));

                        picBoxLogo.BackColor = Color.Black;
                        picBoxLogo.Left = 0;
                        picBoxLogo.Top = 0;
                        picBoxLogo.SizeMode = PictureBoxSizeMode.CenterImage;

                        // NextImage then resolves each entry against the same imageFolderPath.
                        timerSlideShow.Enabled = true;
                        timerSlideShow.Interval = Duration;
                    }
                }
            }
            catch (Exception ex)
            {
                logger.Debug("Exception: " + ex.Message);
            }
        }

        /// <summary>
        /// Get Configuration data
        /// If Configuration is not configured take the default one from the APP-DATA Folder
        /// </summary>
        private void ParseConfigurationData()
        {
            logger.Debug("In ParseConfigurationData() method");
            // Parses the configuration through an instance whose ParseConfigurationData returns
            // the list of configurations.
            Configuration config = new Configuration();
            List<string> fileNames = new List<string>();

            try
            {
                string configLocation = string.Empty;
                string defaultConfigPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), SDKNAME, CONFIG, DEFAULT);

                // All four roots are created up front, so the code below and later
                // Directory.GetFiles calls have folders to work in.
                if (!Directory.Exists(defaultConfigPath))
                {
                    Directory.CreateDirectory(defaultConfigPath);
                }

                string downloadedConfigPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), SDKNAME, CONFIG, DOWNLOAD);

                if (!Directory.Exists(downloadedConfigPath))
                {
                    Directory.CreateDirectory(downloadedConfigPath);
                }

                string downloadedImagesPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), SDKNAME, IMAGES, DOWNLOAD);

                if (!Directory.Exists(downloadedImagesPath))
                {
                    Directory.CreateDirectory(downloadedImagesPath);
                }

                string defaultImagesPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), SDKNAME, IMAGES, DEFAULT);

                if (!Directory.Exists(defaultImagesPath))
                {
                    Directory.CreateDirectory(defaultImagesPath);
                }

                logger.Debug("Default config path: " + defaultConfigPath);
                logger.Debug("Downloaded config path: " + downloadedConfigPath);
                logger.Debug("Downloaded images path: " + downloadedImagesPath);

                string defaultConfigfile = Path.Combine(defaultConfigPath, "config_v2.1.xml");

                // A URL that is empty or a single space means no remote configuration, and the
                // default config_v2.1.xml is used.
                if (!string.IsNullOrEmpty(ConfigurationUrl) && ConfigurationUrl != " ")
                {
                    string downloadConfigFile = Path.Combine(downloadedConfigPath, "DownloadedConfig.xml");

                    // When offline, the default configuration is used. When online, a failed
                    // download throws into the outer catch, and nothing below runs.
                    if (NetworkInterface.GetIsNetworkAvailable())
                    {
                        using (WebClient webclient = new WebClient())
                        {
                            webclient.DownloadFile(ConfigurationUrl, downloadConfigFile);
                        }

                        // If the download call returned but produced no file, configLocation stays
                        // empty.
                        if (File.Exists(downloadConfigFile))
                        {
                            configLocation = downloadConfigFile;
                        }
                    }
                    else
                    {
                        configLocation = defaultConfigfile;
                    }
                }
                else
                {
                    configLocation = defaultConfigfile;
                }

                var configData = config.ParseConfigurationData(configLocation);

                if (configData != null)
                {
                    List<Configuration> configurationData = configData.ToList();
                    // Only the first configuration entry is used. The first image entry decides
                    // whether external links are enabled.
                    List<Images> imageData = configurationData[FIRST_CONFIGURATION].Images.ToList();
                    List<DevicType> deviceTypeData = configurationData[FIRST_CONFIGURATION].DeviceType.ToList();

                    // Nothing below runs unless the first configuration enables the idle display,
                    // and then the first image entry decides between downloaded and default
                    // images.
                    if (configurationData[FIRST_CONFIGURATION].IdleDisplay)
                    {
                        if (imageData[0].ExternalLinksEnabled)
                        {
                            for (int i = 0; i < deviceTypeData.Count; i++)
                            {
                                string inches = deviceTypeData[i].DeviceType.ToString();

                                // The configured device size is compared as text with inch, so
                                // DeviceType 10 matches inch "10" and an empty inch matches
                                // nothing.
                                if (inches == inch)
                                {
                                    string domainFileName = string.Empty;
                                    DirectoryInfo dirInfo = null;
                                    FileInfo[] files = null;
                                    string directory = string.Empty;

                                    if (portraitmode)
                                    {
                                        directory = PORTRAIT;
                                        externalLinkURLS = deviceTypeData[i].DeviceDirectionPortrait;
                                    }
                                    else
                                    {
                                        directory = LANDSCAPE;
                                        externalLinkURLS = deviceTypeData[i].DeviceDirectionLandscape;
                                    }

                                    // The domain folder is built through CombineWithinFolder, so a
                                    // DomainName that leads outside the download root throws into
                                    // the outer catch.
                                    domainFileName = CombineWithinFolder(downloadedImagesPath, GEMVIEW + inches, directory, DomainName);

                                    //// Checks directory is existing or not. If not exist It will create a new dir
                                    if (!Directory.Exists(domainFileName))
                                    {
                                        Directory.CreateDirectory(domainFileName);
                                    }

                                    // The listing is a snapshot taken before any download, and
                                    // every link below is checked against it.
                                    dirInfo = new DirectoryInfo(domainFileName);

                                    // Get files list based on filters
                                    files = (new[] { "*.png", "*.jpeg", "*.jpg", "*.bmp", "*.GIF", "*.TIF", "*.TIFF" })
                                        .SelectMany(filter => dirInfo.GetFiles(filter, SearchOption.AllDirectories)).Distinct().ToArray();

                                    for (int j = 0; j < externalLinkURLS.Count; j++)
                                    {
                                        // Rebuilt from the same snapshot for each link, so files
                                        // downloaded in this loop are never seen by later links;
                                        // in an empty folder, every link is downloaded.
                                        fileNames.Clear();

                                        if (externalLinkURLS[j] != null && externalLinkURLS[j] != "")
                                        {
                                            using (WebClient webclient = new WebClient())
                                            {
                                                string image = Path.GetFileName(externalLinkURLS[j]);

                                                // Will get all fileNames in Files
                                                for (int k = 0; k < files.Count(); k++)
                                                {
                                                    fileNames.Add(files[k].ToString());
                                                }

                                                // An empty folder means first use, and the image is
                                                // fetched without any hash check.
                                                if (fileNames.Count == 0)
                                                {
                                                    //// Downloads the files from extrenal source if there's no files
                                                    webclient.DownloadFile(externalLinkURLS[j], Path.Combine(downloadedImagesPath, GEMVIEW + inches, directory, DomainName, image));
                                                }
                                                else
                                                {
                                                    // The hash sits next to the image on the server: a
                                                    // link ending in name.png gives one ending in
                                                    // name.txt. The file is saved into the image folder,
                                                    // where the image filters do not pick it up.
                                                    string hashPath = Path.ChangeExtension(externalLinkURLS[j], ".txt");
                                                    string hashFile = Path.GetFileName(hashPath);
                                                    int matchHashFileName = 0;

                                                    // Downlaods hash file from the external source.
                                                    webclient.DownloadFile(hashPath, Path.Combine(downloadedImagesPath, GEMVIEW + inches, directory, DomainName, hashFile));

                                                    string localHash = File.ReadAllText(Path.Combine(downloadedImagesPath, GEMVIEW + inches, directory, DomainName, hashFile));

                                                    // Above mentioned filenames , it will verify the hash with local hash
                                                    ImageHash imgHash = new ImageHash();

                                                    // Stops at the first local file for which VerifyHash
                                                    // returns 1 against the downloaded hash text.
                                                    for (int index = 0; index < fileNames.Count; index++)
                                                    {
                                                        byte[] FileData = File.ReadAllBytes((Path.Combine(downloadedImagesPath, GEMVIEW + inches, directory, DomainName, fileNames[index])));

                                                        int result = imgHash.VerifyHash(localHash, FileData); // Will validate a hash that valid fileName

                                                        if (result == 1)
                                                        {
                                                            matchHashFileName++;
                                                            break;
                                                        }
                                                    }

                                                    // If any of the downloaded files is not matched with loacl hash , it will download that file again from source
                                                    if (matchHashFileName == 0)
                                                    {
                                                        // A failed re-download is only logged, so the
                                                        // remaining links are still processed.
                                                        try
                                                        {
                                                            webclient.DownloadFile(externalLinkURLS[j], Path.Combine(downloadedImagesPath, GEMVIEW + inches, directory, DomainName, image));
                                                        }
                                                        catch (Exception ex)
                                                        {
                                                            logger.Debug("Exception: " + ex.Message);
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }

                            // The root for downloaded images. GetImageFolderPath later appends
                            // Gemview{inch}, the orientation and DomainName to reach the folder
                            // filled above.
                            imageFolderPath = downloadedImagesPath;
                        }
                        else
                        {
                            // External links are off, so the machine-wide default images are used
                            // instead.
                            imageFolderPath = defaultImagesPath;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                logger.Debug("Exception: " + ex.Message);
            }
        }

        /// <summary>
        /// Used to show the next file in the folder on every timerSlideShow_Tick event. when the file name reaches the last file , the show image will display from zero position file.
        /// </summary>
        private void NextImage()
        {
            try
            {
                // Same wrap-around as NextDisplayImage, but entries are resolved against
                // imageFolderPath.
                if (selected == lstImages.Count - 1)
                {
                    selected = 0;
                    ShowImage(Path.Combine(imageFolderPath, lstImages[selected]));
                }
                else
                {
                    selected++;

                    if (selected <= lstImages.Count - 1)
                    {
                        ShowImage(Path.Combine(imageFolderPath, lstImages[selected]));
                    }
                }
            }
            catch (Exception ex)
            {
                logger.Debug("Exception: " + ex.Message);
            }
        }

        /// <summary>
        /// Used to load the image and show in the idle screen
        /// The image is resized based on its size compared with the screen size.
        /// </summary>
        /// <param name="path"></param>
        private void ShowImage(string path)
        {
            try
            {
                // Used for memory leak issue fix
                // Dispose the Image object once the work is done
                using (FileStream streamImage = File.OpenRead(path))
                {
                    using (Image image = Image.FromStream(streamImage))
                    {
                        picBoxLogo.Left = 0;
                        picBoxLogo.Top = 0;
                        // Released once the new picture is in place.
                        Image previousImage = picBoxLogo.Image;

                        // The target size follows from how the image compares with the form (say
                        // 1280x800). A 1024x600 image stays 1024x600; 1920x1080 takes picBoxLogo's
                        // size; 1500x600 becomes picBoxLogo's width by 600; 1000x900 becomes 1000
                        // by picBoxLogo's height; and 1280x600, where a side equals the form's and
                        // none exceeds it, falls to the last branch.
                        if (image.Width < this.Width && image.Height < this.Height)
                        {
                            picBoxLogo.Image = resizeImage(image, new Size(image.Width, image.Height));
                        }
                        else if (image.Width > this.Width && image.Height > this.Height)
                        {
                            picBoxLogo.Image = resizeImage(image, new Size(picBoxLogo.Width, picBoxLogo.Height));
                        }
                        else if (image.Width > this.Width)
                        {
                            picBoxLogo.Image = resizeImage(image, new Size(picBoxLogo.Width, image.Height));
                        }
                        else if (image.Height > this.Height)
                        {
                            picBoxLogo.Image = resizeImage(image, new Size(image.Width, picBoxLogo.Height));
                        }
                        else
                        {
                            picBoxLogo.Image = resizeImage(image, new Size(this.Width, picBoxLogo.Height));
                        }

                        // Every branch gives a new bitmap drawn from the source, so the stream and
                        // source image can close, and the picture it replaces is released here.
                        previousImage?.Dispose();
                    }

                    streamImage.Close();
                }

                picBoxLogo.BackColor = Color.Black;
            }
            catch (Exception ex)
            {
                logger.Debug("Exception: " + ex.Message);
            }
        }

        /// <summary>
        /// Used to get the tablet Inches based on size
        /// </summary>
        /// <returns></returns>
        private string GetTabletDisplayInch()
        {
            logger.Debug("In GetTabletDisplayInch() method");

            try
            {
                // In a remote environment the size comes from the GemView display bounds, taken in
                // either orientation. For example, 800x1280 and 1280x800 both give "10", 1366x768
                // gives "16", and 1024x600 gives "7".
                if (gemViewTabletDisplay.IsRemoteEnvironment)
                {
                    int wid = gemViewTabletDisplay.GemViewDisplayBounds.Width;
                    int hgt = gemViewTabletDisplay.GemViewDisplayBounds.Height;

                    switch (wid)
                    {
                        case 1366:
                            if (hgt == 768 || (wid == 768 && hgt == 1366))
                            {
                                logger.Debug("frmIdleScreen :: GetTabletDisplayInch() :: GemView 16 inch device found.");
                                inch = "16";
                                return inch;
                            }
                            break;

                        case 768:
                            if (hgt == 1366 || (wid == 768 && hgt == 1366))
                            {
                                logger.Debug("frmIdleScreen :: GetTabletDisplayInch() :: GemView 16 inch device found.");
                                inch = "16";
                                return inch;
                            }
                            break;

                        case 1280:
                            if (hgt == 800 || (wid == 800 && hgt == 1280))
                            {
                                logger.Debug("frmIdleScreen :: GetTabletDisplayInch() ::  GemView 10 inch device found.");
                                inch = "10";
                                return inch;
                            }
                            break;

                        case 800:
                            if (hgt == 1280 || (wid == 800 && hgt == 1280))
                            {
                                logger.Debug("frmIdleScreen :: GetTabletDisplayInch() ::  GemView 10 inch device found.");
                                inch = "10";
                                return inch;
                            }
                            break;

                        case 1024:
                            if (hgt == 600 || (wid == 600 && hgt == 1024))
                            {
                                logger.Debug("frmIdleScreen :: GetTabletDisplayInch() :: GemView 7 inch device found.");
                                inch = "7";
                                return inch;
                            }
                            break;

                        case 600:
                            if (hgt == 1024 || (wid == 600 && hgt == 1024))
                            {
                                logger.Debug("frmIdleScreen :: GetTabletDisplayInch() :: GemView 7 inch device found.");
                                inch = "7";
                                return inch;
                            }
                            break;

                        default:
                            break;
                    }
                }
                else if (tabletDisplayName != null && tabletDisplayName != "")
                {
                    // Outside a remote environment, the first run of letters followed by digits in
                    // the display name is used, so a name like "ABC10" gives "10". With no match,
                    // group 2 is empty, and inch becomes empty.
                    Match match = Regex.Match(tabletDisplayName, @"([a-zA-Z]+)(\d+)");

                    //Group 2 give only numbers.
                    inch = match.Groups[2].Value;
                    return inch;
                }
            }
            catch (Exception ex)
            {
                logger.Debug("Exception: " + ex.Message);
            }

            // Reached when no case matches, when there is no display name, or after an exception;
            // the path segments then carry no size.
            return string.Empty;
        }

        /// <summary>
        /// Used to place the idle screen maximized on the GemView display and to find its orientation.
        /// </summary>
        private void ConfigureHomeScreen()
        {
            logger.Debug("In ConfigureHomeScreen() method");

            try
            {
                int monitorNumber = 0;

                // Nothing is changed unless a GemView is connected, so the designer's centred,
                // maximized placement stays otherwise.
                if (gemViewTabletDisplay.IsGemViewConnected())
                {
                    // Lets pending window messages run before the screen list is read.
                    Application.DoEvents();

                    Screen[] screen = Screen.AllScreens;

                    monitorNumber = gemViewTabletDisplay.GemViewMonitorNumber;

                    //Sets the active display as Gemview display.
                    if (monitorNumber >= 0 && screen.Length > 1)//checks the screen monitor count greater than 0
                    {
                        tabletDisplayName = gemViewTabletDisplay.GemViewDisplayName;

                        // The form is moved onto the monitor's working area while in Normal state
                        // and only then maximized, so that it maximizes on that monitor.
                        this.Left = screen[monitorNumber].WorkingArea.Left;
                        this.Top = screen[monitorNumber].WorkingArea.Top;
                        WindowState = FormWindowState.Normal;
                        StartPosition = FormStartPosition.Manual;
                        WindowState = FormWindowState.Maximized;
                        // Without a window manager (Xvfb) Maximized keeps the designer size: give the bounds too.
                        Bounds = screen[monitorNumber].WorkingArea;
                        FormBorderStyle = FormBorderStyle.None;

                        //Used to set the display type based on screen direction i.e portrait or landscape
                        if (Screen.AllScreens[monitorNumber].WorkingArea.Height > Screen.AllScreens[monitorNumber].WorkingArea.Width)
                        {
                            portraitmode = true;
                        }
                        else
                        {
                            portraitmode = false;
                        }
                    }
                    else
                    {
                        // Falls back to the first screen and never sets portraitmode or
                        // tabletDisplayName, so both keep their initial values.
                        this.Left = screen[0].WorkingArea.Left;
                        this.Top = screen[0].WorkingArea.Top;
                        WindowState = FormWindowState.Normal;
                        StartPosition = FormStartPosition.Manual;
                        WindowState = FormWindowState.Maximized;
                        FormBorderStyle = FormBorderStyle.None;
                    }
                }
            }
            catch (Exception ex)
            {
                logger.Debug("Exception: " + ex.Message);
            }
        }

        /// <summary>
        /// Used to resize the image to the given size
        /// img url https://stackoverflow.com/questions/387298/resize-a-picturebox-control-while-keeping-the-image-aspect-ratio
        /// </summary>
        /// <param name="imgToResize"></param>
        /// <param name="size"></param>
        /// <returns></returns>
        private Image resizeImage(Image imgToResize, Size size)
        {
            // Returns a new bitmap of exactly the given size, with no aspect ratio kept; the
            // caller owns and disposes it.
            return new Bitmap(imgToResize, size);
        }

        /// <summary>
        /// Combines the given parts with the base folder and makes sure the result stays inside that folder.
        /// </summary>
        internal static string CombineWithinFolder(string basePath, params string[] parts)
        {
            // Path.Combine throws for a null part, and a rooted part replaces the base entirely;
            // the check below rejects the second case.
            string combined = Path.Combine(basePath, Path.Combine(parts));
            // Both paths are normalized and given exactly one trailing separator, so a base of
            // ...\Gemview does not accept ...\GemviewX, and a combination equal to the base itself
            // passes.
            string root = Path.GetFullPath(basePath).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            string full = Path.GetFullPath(combined).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;

            // Compared without case. Something like "..\..\x" resolves above the root, fails the
            // prefix test and throws; the unresolved combined path is returned when it passes.
            if (!full.StartsWith(root, StringComparison.OrdinalIgnoreCase))
            {
                throw new UnauthorizedAccessException("Path is outside of the folder: " + basePath);
            }

            return combined;
        }
        #endregion

        #region EventHandlers

        /// <summary>
        /// Used to display the images from the folder
        /// if the orientation changes , the updated images will be displayed.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void frmIdleScreen_Load(object sender, EventArgs e)
        {
            logger.Debug("In frmIdleScreen_Load() event");

            ////Get the device type(inch)
            inch = GetTabletDisplayInch();

            // inch is set just above, before any path is built. The timer starts at the designer's
            // 1500 ms, and the display methods below then change its interval or stop it.
            timerSlideShow.Start();

            // DisplayType picks the pipeline here and again on every tick, so the two handlers
            // must stay in step.
            if (DisplayType == 0)
            {
                DisplayHomeScreen();
            }

            if (DisplayType == 1 || DisplayType == 2)
            {
                DisplayHomeScreenEx();
            }
        }

        /// <summary>
        /// Used to change the image on each tick interval
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void timerSlideShow_Tick(object sender, EventArgs e)
        {
            try
            {
                // Dispatches like the Load handler: type 0 steps through imageFolderPath, types 1
                // and 2 through scaledImageFolderPath.
                if (DisplayType == 0)
                {
                    NextImage();
                }

                if (DisplayType == 1 || DisplayType == 2)
                {
                    NextDisplayImage();
                }
            }
            catch (Exception ex)
            {
                logger.Debug("Exception: " + ex.Message);
            }
        }

        /// <summary>
        /// closes the Idle screen on double mouse click on GEM Logo
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void picGemLogo_DoubleClick(object sender, EventArgs e)
        {
            logger.Debug("In picGemLogo_DoubleClick() event");
            // Double-clicking the corner logo closes the form; it is only visible when DisplayLogo
            // is set.
            Close();
        }

        /// <summary>
        /// Action on Widow Resize
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void frmIdleScreen_Resize(object sender, EventArgs e)
        {
            // Only logs; nothing is re-laid out when the size changes.
            logger.Debug("In frmIdleScreen_Resize() event");
        }
        #endregion

        #region Designer

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing"></param>
        protected override void Dispose(bool disposing)
        {
            // The timer belongs to components, so it is disposed here along with the container.
            if (disposing && (components != null))
            {
                components.Dispose();
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Creates the timer inside components with a 1500 ms interval, lays out both pictures at
        /// design-time sizes that SetIdleScreenLogo and the display methods later override, and
        /// wires the Tick, DoubleClick, Load and Resize handlers.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new Container();
            ComponentResourceManager resources = new ComponentResourceManager(typeof(frmIdleScreen));
            this.timerSlideShow = new System.Windows.Forms.Timer(this.components);
            this.picGemLogo = new PictureBox();
            this.picBoxLogo = new PictureBox();
            ((ISupportInitialize)(this.picGemLogo)).BeginInit();
            ((ISupportInitialize)(this.picBoxLogo)).BeginInit();
            this.SuspendLayout();
            // 
            // timerSlideShow
            // 
            this.timerSlideShow.Interval = 1500;
            this.timerSlideShow.Tick += new EventHandler(this.timerSlideShow_Tick);
            // 
            // picGemLogo
            // 
            this.picGemLogo.BackgroundImage = ((Image)(resources.GetObject("picGemLogo.BackgroundImage")));
            this.picGemLogo.BackgroundImageLayout = ImageLayout.Stretch;
            this.picGemLogo.Location = new Point(565, 249);
            this.picGemLogo.Name = "picGemLogo";
            this.picGemLogo.Size = new Size(60, 60);
            this.picGemLogo.TabIndex = 9;
            this.picGemLogo.TabStop = false;
            this.picGemLogo.DoubleClick += new EventHandler(this.picGemLogo_DoubleClick);
            // 
            // picBoxLogo
            // 
            this.picBoxLogo.BackColor = SystemColors.Control;
            this.picBoxLogo.Image = ((Image)(resources.GetObject("picBoxLogo.Image")));
            this.picBoxLogo.ImeMode = ImeMode.NoControl;
            this.picBoxLogo.InitialImage = null;
            this.picBoxLogo.Location = new Point(309, 103);
            this.picBoxLogo.Name = "picBoxLogo";
            this.picBoxLogo.Size = new Size(316, 140);
            this.picBoxLogo.SizeMode = PictureBoxSizeMode.CenterImage;
            this.picBoxLogo.TabIndex = 6;
            this.picBoxLogo.TabStop = false;
            // 
            // frmIdleScreen
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(1038, 305);
            this.Controls.Add(this.picGemLogo);
            this.Controls.Add(this.picBoxLogo);
            this.FormBorderStyle = FormBorderStyle.None;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "frmIdleScreen";
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "Evrinex SigPlusExtLite Idle Screen";
            this.WindowState = FormWindowState.Maximized;
            this.Load += new EventHandler(this.frmIdleScreen_Load);
            this.Resize += new EventHandler(this.frmIdleScreen_Resize);
            ((ISupportInitialize)(this.picGemLogo)).EndInit();
            ((ISupportInitialize)(this.picBoxLogo)).EndInit();
            this.ResumeLayout(false);
        }
        #endregion
    }
}
