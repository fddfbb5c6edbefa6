/*
 * Receives signing settings in its public properties and pushes them onto a shared Capture object,
 * sending one JSON reply after each request. Each Set method follows the same pattern: it stamps
 * its own responseType value on the shared signerResponse, copies a group of properties into
 * capture, and marks status SUCCESS or -1. Its finally block always hands the response to
 * Support.writeOutputMessage, so a reply is written even when validation fails or capture throws.
 * The capture field must be assigned before any Set method runs. If it is null, the exception is
 * caught and reported as status -1 with its message.
 */
using System;
using AxSIGPLUSLib;

namespace Evrinex.SigPlusExtLite.JSON
{
    using System.Drawing.Imaging;
    using Evrinex.SigPlusExtLite.Common;
    using Evrinex.SigPlusExtLite.Support;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    using System.Runtime.Serialization.Json;
    public class Signer
    {
        /// <summary>
        /// One response object is reused by every call. errorMsg is written only on failure and
        /// never reset, so a later successful reply from the same Signer still carries the last
        /// failure's message.
        /// </summary>
        private SignerResponse signerResponse = new SignerResponse();
        public Capture capture;
        public Capture Capture 
        { 
            get { return capture; } 
            set { capture = value; } 
        }

        #region SignerParams
        
        public string firstName { get; set; }
        public string lastName { get; set; }
        public string email { get; set; }
        public string location { get; set; }
        public int format { get; set; }
        public int width { get; set; }
        public int height { get; set; }
        public bool transparency { get; set; }
        public bool scaling { get; set; }
        public float maxUpScalePercent { get; set; }
        public int points { get; set; }
        public int rawDataFormat { get; set; }
        public int percentArea { get; set; }
        public string customTextLine1 { get; set; }
        public string customTextLine2 { get; set; }
        public bool displayCustomText { get; set; }
        public string errorMsg { get; set; }

        #endregion SignerParams


        #region perform_actions

        public void SetSignerDetails()
        {
            signerResponse.responseType = 25;
            try
            {
                // The four identity strings are passed as they stand, including nulls; any
                // checking is left to capture.
                capture.SetSignatureInfo(this.firstName, this.lastName, this.email, this.location);

                signerResponse.status = Constants.SUCCESS; 
            }
            catch(Exception ex)
            {
                signerResponse.status = -1;
                signerResponse.errorMsg = ex.Message;
            }
            finally
            {
               Evrinex.SigPlusExtLite.Support.Support.writeOutputMessage(signerResponse);    
            }
        }

        public void SetImageDetails()
        {
            signerResponse.responseType = 26;
            try
            {
                // Out-of-range scale is refused before touching capture; the early return still
                // reaches finally, which sends the response.
                if(this.maxUpScalePercent < 0 || maxUpScalePercent > 100)
                {
                    signerResponse.status = -1;
                    signerResponse.errorMsg = "Invalid data. Max scale percent ranges from 0 to 100";
                    return;
                }
                // Reached only for values from 0 to 100 inclusive. For example, 100 gets here,
                // while 100.5 or -1 is refused above and capture is left unchanged.
                capture.SetImageDetails(format, width, height, transparency, scaling, maxUpScalePercent);

                signerResponse.status = Constants.SUCCESS; 
            }
            catch(Exception ex)
            {
                signerResponse.status = -1;
                signerResponse.errorMsg = ex.Message;
            }
            finally
            {
               Evrinex.SigPlusExtLite.Support.Support.writeOutputMessage(signerResponse);    
            }
        }

        public void SetCustomText()
        {
            signerResponse.responseType = 28;
            try
            {
                // Nothing here checks percentArea or the text lines; they are copied in order, and
                // a throw partway leaves the earlier assignments in place.
                capture.CustomTextPercent = this.percentArea;
                capture.CustomTextLine1 = this.customTextLine1;
                capture.CustomTextLine2 = this.customTextLine2;
                capture.DisplayCustomText = this.displayCustomText;
                
                signerResponse.status = Constants.SUCCESS; 
            }
            catch(Exception ex)
            {
                signerResponse.status = -1;
                signerResponse.errorMsg = ex.Message;
            }
            finally
            {
               Evrinex.SigPlusExtLite.Support.Support.writeOutputMessage(signerResponse);    
            }
        }

        public void SetMinSigPoints()
        {
            signerResponse.responseType = 29;
            try
            {
                // Accepted range is 25 to 9999. For example, points = 500 is applied as is, while
                // 10000 or 24 resets capture to 25 and reports failure.
                if(this.points >= 10000 || this.points < 25)
                {
                    capture.MinSigPoints = 25; //default
                    // No errorMsg is set on this path, so the reply carries only status -1 and any
                    // older message.
                    signerResponse.status = -1; 
                }
                else
                {
                    capture.MinSigPoints = this.points;
                    signerResponse.status = Constants.SUCCESS; 
                }
            }
            catch(Exception ex)
            {
                signerResponse.status = -1;
                signerResponse.errorMsg = ex.Message;
            }
            finally
            {
               Evrinex.SigPlusExtLite.Support.Support.writeOutputMessage(signerResponse);    
            }
        }

        public void SetRawDataFormat()
        {
            signerResponse.responseType = 30;
            try
            {
                // capture takes the format as text, so 3 becomes "3".
                capture.RawDataFormat = this.rawDataFormat.ToString();
                signerResponse.status = Constants.SUCCESS; 
            }
            catch(Exception ex)
            {
                signerResponse.status = -1;
                signerResponse.errorMsg = ex.Message;
            }
            finally
            {
               Evrinex.SigPlusExtLite.Support.Support.writeOutputMessage(signerResponse);    
            }
        }

        public void SetEncryptionKey(string encryptionKey)
        {
          // Unlike the other setters, there is no try block and no reply. A null capture throws to
          // the caller.
          capture.encryptionKey = encryptionKey; 
        }
        
        #endregion perform_actions
    }
}
