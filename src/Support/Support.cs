/*
 * Frames JSON messages over standard input and output: each message is a four-byte length followed
 * by that many UTF-8 bytes. writeOutputMessage serializes with Newtonsoft.Json and writes under a
 * static lock so replies cannot interleave. Read performs the reverse on standard input and ends
 * the process on a zero or negative length. The remaining helpers check a registry entry for an
 * installed file, round-trip objects through DataContractJsonSerializer, and turn the signature
 * bitmap held by an AxSigPlus control into a Base64 JPEG string.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Runtime.Serialization.Json;
using System.Text;
using System.Windows.Forms;
using AxSIGPLUSLib;
using log4net;
using Microsoft.Win32;
using Newtonsoft.Json;

namespace Evrinex.SigPlusExtLite.Support
{
    public class Support
    {
        /// <summary>
        /// Lock shared by every writeOutputMessage call, keeping each length prefix next to its own
        /// body.
        /// </summary>
        private static readonly object _object = new object();
        private static string sigPlus32RegistryKeyPath = @"SOFTWARE\\Classes\\CLSID\\{69A40DA3-4D42-11D0-86B0-0000C025864A}\\InprocServer32";

        public Support() {}

        public static bool IsEvrinexDriversInstalled()
        {
            bool isInstalled = false;
            // Reads the local machine's registry; a missing key leaves the result false.
            RegistryKey registryKey = Registry.LocalMachine.OpenSubKey(sigPlus32RegistryKeyPath, false);
            if (registryKey != null)
            {
                // The key's default value is read as a file path. A missing value becomes null,
                // and File.Exists(null) returns false, so the result is false unless the file is
                // actually present.
                if (System.IO.File.Exists((string)registryKey.GetValue(null)))
                    isInstalled = true;
                else
                    isInstalled = false;
            }
            return isInstalled;
        }
        /// <summary>
        /// This uses DataContractJsonSerializer, not Newtonsoft.Json as writeOutputMessage does, so
        /// property naming and attribute handling may differ between the two.
        /// </summary>
        public static string JsonSerializer<T>(T t)
        {
            DataContractJsonSerializer jsonSerializer = new DataContractJsonSerializer(typeof(T));
            MemoryStream memoryStream = new MemoryStream();
            jsonSerializer.WriteObject(memoryStream, t);
            string jsonString = System.Text.Encoding.UTF8.GetString(memoryStream.ToArray());
            memoryStream.Close();
            return jsonString;
        }

        public static T JsonDeserialize<T>(string jsonString)
        {
            DataContractJsonSerializer jsonSerializer = new DataContractJsonSerializer(typeof(T));
            MemoryStream memoryStream = new MemoryStream(System.Text.Encoding.UTF8.GetBytes(jsonString));
            return (T)jsonSerializer.ReadObject(memoryStream);
        }
        
       /// <summary>
       /// Failures are logged at DEBUG level and swallowed, so the caller never learns whether a
       /// reply was sent. A throw after the prefix leaves a partial frame on stdout.
       /// </summary>
       public static void writeOutputMessage<T>(T jsonMsg)
        {
            try
            {
                System.Threading.Monitor.Enter(_object);
                try
                {
                    var msgString = Newtonsoft.Json.JsonConvert.SerializeObject(jsonMsg);
                    var msgBytes = System.Text.Encoding.UTF8.GetBytes(msgString);
                    var bytesCount = msgBytes.Length;
                    
                    var stdout = Console.OpenStandardOutput();
                    
                    // The length is written least significant byte first. For example, a 300-byte
                    // message (0x12C) is prefixed by 0x2C, 0x01, 0x00, 0x00.
                    stdout.WriteByte((byte)(bytesCount & 0xFF));
                    stdout.WriteByte((byte)((bytesCount >> 8) & 0xFF));
                    stdout.WriteByte((byte)((bytesCount >> 16) & 0xFF));
                    stdout.WriteByte((byte)((bytesCount >> 24) & 0xFF));
                    
                    stdout.Write(msgBytes, 0, msgBytes.Length);
                    stdout.Flush();
                }
                catch (Exception ex)
                {
                    LoggerWrapper.Log("Support :: writeOutputMessage() :: EXCEPTION " + ex.Message, LoggerWrapper.LoggingType.DEBUG);
                }
                finally
                {
                    // Releasing in finally keeps the lock from being held after a write error.
                    System.Threading.Monitor.Exit(_object);
                }
            }
            catch (System.Threading.SynchronizationLockException exception)
            {
                LoggerWrapper.Log("Support :: writeOutputMessage() :: SynchronizationLockException" + exception.Message, LoggerWrapper.LoggingType.DEBUG);
            }
        }
        public static string Read()
        {
            try
            {
                System.IO.Stream input = Console.OpenStandardInput();
                int requestLength = 0;
                byte[] lengthBytes = new byte[4];
                // The prefix too may arrive in pieces, so it is read until all four bytes are in
                // or input ends.
                int lengthRead = 0;
                while (lengthRead < 4)
                {
                    int read = input.Read(lengthBytes, lengthRead, 4 - lengthRead);
                    if (read <= 0)
                        break;
                    lengthRead += read;
                }
                // BitConverter follows the machine's byte order, which matches the little-endian
                // prefix writeOutputMessage produces on little-endian hardware. Prefix bytes left
                // unread by a closed stream stay zero.
                requestLength = BitConverter.ToInt32(lengthBytes, 0);
                // A closed input usually yields a length of 0, and a garbled prefix can yield a
                // negative one. Either case ends the process instead of returning.
                if(requestLength <= 0) // Terminate Process
                {
                    LoggerWrapper.Log("Support :: Read() empty bytes. Terminate Process", LoggerWrapper.LoggingType.DEBUG);
                    Process.GetCurrentProcess().Kill();
                }
                
                string request;
                using (MemoryStream requestStream = new MemoryStream())
                {
                    byte[] chunk = new byte[4096];
                    int remaining = requestLength;
                    // The body is read in pieces of at most 4096 bytes. For example, 10000 bytes
                    // arrive as reads of 4096, 4096 and 1808, and the loop stops early if input
                    // ends.
                    while (remaining > 0)
                    {
                        int read = input.Read(chunk, 0, Math.Min(chunk.Length, remaining));
                        if (read <= 0)
                            break;
                        requestStream.Write(chunk, 0, read);
                        remaining -= read;
                    }
                    // A body cut short by end of input is decoded as far as it arrived, so the
                    // caller may receive truncated JSON.
                    request = Encoding.UTF8.GetString(requestStream.ToArray());
                }
                LoggerWrapper.Log("Support :: Read() input bytes: " + requestLength, LoggerWrapper.LoggingType.DEBUG);

                return request;
            }
            catch (Exception ex)
            {
                LoggerWrapper.Log("Support :: Read() :: EXCEPTION" + ex.Message, LoggerWrapper.LoggingType.DEBUG);
                return null;
            }
        }
        
        public static string GetSignatureImage(AxSigPlus axSigPlus)
        {
            try
            {
                // The control's bitmap buffer must be written before its bytes are fetched, and it
                // is closed once they are copied.
                axSigPlus.BitMapBufferWrite();
                axSigPlus.BitMapBufferSize();
                byte[] bitmapBytes = (byte[])axSigPlus.GetBitmapBufferBytes();
                axSigPlus.BitMapBufferClose();
                using (Image image = Image.FromStream(new MemoryStream(bitmapBytes)))
                {
                    MemoryStream memoryStream = new MemoryStream();
                    // Whatever format the control produced, the image is re-encoded as JPEG before
                    // Base64 encoding. Any failure returns null after logging.
                    image.Save(memoryStream, System.Drawing.Imaging.ImageFormat.Jpeg);
                    return Convert.ToBase64String(memoryStream.ToArray());
                }
            }
            catch (Exception ex)
            {
                LoggerWrapper.Log("Support :: GetSignatureImage() :: EXCEPTION" + ex.Message, LoggerWrapper.LoggingType.DEBUG);
                return null;
            }
        }
    }
}
