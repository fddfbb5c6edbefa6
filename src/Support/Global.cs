/*
 * Exchanges length-prefixed UTF-8 JSON messages over standard input and output, and also reads an
 * AxSigPlus control's bitmap and a registered DLL's version. Read takes one message: a four-byte
 * length, then that many bytes. writeOutputMessage sends a message in the same framing while
 * holding a shared lock, so concurrent writers cannot interleave one message's prefix with
 * another's body. GetSignatureImage turns the control's bitmap into Base64 JPEG text. The stream,
 * control and registry helpers log errors and return null rather than throw.
 */
using log4net;
using Newtonsoft.Json;
using System;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization.Json;
using System.Text;

namespace Evrinex.SigPlusExtLite.Support
{
    public partial class Global
    {
        private static readonly ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// The lock shared by every writeOutputMessage call, which keeps each four-byte prefix
        /// together with its body on standard output.
        /// </summary>
        private static readonly object _object = new object();

        public Global()
        {
        }
        /// <summary>
        /// Uses DataContractJsonSerializer, unlike writeOutputMessage, which uses Newtonsoft, so
        /// the two can produce different JSON for the same object.
        /// </summary>
        public static string JsonSerializer<T>(T t)
        {
            DataContractJsonSerializer ds = new DataContractJsonSerializer(typeof(T));
            MemoryStream ms = new MemoryStream();
            ds.WriteObject(ms, t);
            string jsonString = Encoding.UTF8.GetString(ms.ToArray());
            ms.Close();

            return jsonString;
        }

        /// <summary>
        /// Has no catch, so malformed JSON or a null string reaches the caller as an exception.
        /// </summary>
        public static T JsonDeserialize<T>(string jsonString)
        {
            DataContractJsonSerializer ds = new DataContractJsonSerializer(typeof(T));
            MemoryStream ms = new MemoryStream(Encoding.UTF8.GetBytes(jsonString));
            return (T)ds.ReadObject(ms);
        }

        public static void writeOutputMessage<T>(T jsonMsg)
        {
            try
            {
                System.Threading.Monitor.Enter(_object);
                try
                {
                    String strMsg = JsonConvert.SerializeObject(jsonMsg);

                    byte[] bOutput = Encoding.UTF8.GetBytes(strMsg);
                    int length = bOutput.Length;
                    Stream outputStream = Console.OpenStandardOutput();
                    // The length is sent least significant byte first. For example, 300 (0x12C)
                    // goes out as 2C 01 00 00.
                    outputStream.WriteByte((byte)((length >> 0) & 0xFF));
                    outputStream.WriteByte((byte)((length >> 8) & 0xFF));
                    outputStream.WriteByte((byte)((length >> 16) & 0xFF));
                    outputStream.WriteByte((byte)((length >> 24) & 0xFF));
                    outputStream.Write(bOutput, 0, bOutput.Length);
                    outputStream.Flush();
                }
                catch (Exception ex)
                {
                    logger.Debug("Support :: writeOutputMessage() :: EXCEPTION " + ex.Message);
                    // Returning here still runs the finally block, so the lock is released even
                    // after a failed write.
                    return;
                }
                finally
                {
                    System.Threading.Monitor.Exit(_object);
                }
            }
            catch (System.Threading.SynchronizationLockException se)
            {
                logger.Debug("Support :: writeOutputMessage() :: SynchronizationLockException" + se.Message);
            }
        }

        public static string Read()
        {
            try
            {
                var input = Console.OpenStandardInput();
                int length = 0;

                byte[] bytes = new byte[4];
                // A pipe may hand the prefix over in pieces, so reading goes on until all four
                // bytes are in or input ends.
                int read = 0;
                while (read < 4)
                {
                    int count = input.Read(bytes, read, 4 - read);
                    if (count <= 0)
                        break;
                    read += count;
                }

                // Bytes not filled stay zero. For example, if only 05 00 arrive before input ends,
                // the length is 5. BitConverter follows machine byte order, which is little-endian
                // on x86 and x64, matching the writer.
                length = BitConverter.ToInt32(bytes, 0);
                if(length <= 0)
                {
                    logger.Debug("Support :: Read() empty bytes. Terminate Process");
                    // When input is closed, no bytes arrive and the length is 0, so the process
                    // ends here. A prefix with the top bit set reads as negative and also ends the
                    // process.
                    Process.GetCurrentProcess().Kill();
                }

                MemoryStream message = new MemoryStream();

                for (int i = 0; i < length; i++)
                {
                    // The bytes are collected and decoded as UTF-8 below; input ending early ends
                    // the message there.
                    int b = input.ReadByte();
                    if (b < 0)
                        break;
                    message.WriteByte((byte)b);
                }

                string request = Encoding.UTF8.GetString(message.ToArray());
                logger.Debug("Support :: Read() input" + request);

                return request;
            }
            catch (Exception ex)
            {
                logger.Debug("Support :: Read() :: EXCEPTION" + ex.Message);
                // Callers get null for any read failure, which is different from an empty message.
                return null;
            }
        }

        public static string GetSignatureImage(AxSIGPLUSLib.AxSigPlus axSigPlus)
        {
            try
            {
                // The control is called in this order: write the bitmap buffer, query its size,
                // fetch its bytes, then close the buffer.
                axSigPlus.BitMapBufferWrite();
                axSigPlus.BitMapBufferSize();
                byte[] bmpdata = (byte[])axSigPlus.GetBitmapBufferBytes();
                axSigPlus.BitMapBufferClose();

                // The bitmap bytes are decoded into an image and re-encoded as JPEG before the
                // Base64 conversion.
                using (Image image = Image.FromStream(new MemoryStream(bmpdata)))
                {
                    MemoryStream m = new MemoryStream();
                    image.Save(m, ImageFormat.Jpeg);
                    byte[] imageBytes = m.ToArray();

                    return Convert.ToBase64String(imageBytes);
                }
            }
            catch (Exception ex)
            {
                logger.Debug("Support :: GetSignatureImage() :: EXCEPTION" + ex.Message);
                return null;
            }
        }

        public static string GetSigPlusVersion()
        {
            string filePath = null;
            try
            {
                Microsoft.Win32.RegistryKey localMachine = Microsoft.Win32.Registry.LocalMachine;
                if (localMachine != null)
                {
                    // The unnamed default value of InprocServer32 holds the path of the DLL
                    // registered for this COM class. The using statement covers the whole if block
                    // below.
                    using (Microsoft.Win32.RegistryKey key = localMachine.OpenSubKey(@"SOFTWARE\Classes\CLSID\{69A40DA3-4D42-11D0-86B0-0000C025864A}\InprocServer32", false))
                    if (key != null)
                    {
                        object path = key.GetValue(null);
                        if (path != null)
                        {
                            filePath = path.ToString();
                            if (!string.IsNullOrEmpty(filePath))
                            {
                                // Returns the file's version resource string, which may be null if
                                // the file has none.
                                return FileVersionInfo.GetVersionInfo(filePath).FileVersion;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                logger.Debug("Support :: GetSigplusVersion() :: EXCEPTION " + ex.Message);
                return null;
            }

            // Reached when the key, the value or the path is missing or empty.
            return null;
        }
    }
}
