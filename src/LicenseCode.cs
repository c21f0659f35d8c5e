/*
 * Runs a license dialog that sends a serial number and a device identifier to a licensing web
 * service and keeps the server's signed reply in isolated storage settings. The device identifier
 * is the sum of the DeviceId values of every GPU that Analytics reports. The OK button starts an
 * asynchronous POST. GetRequestStreamCallback writes the body, and GetResponseCallback decodes the
 * reply and hands it to ValidateResults. One RequestState instance carries the request, payload
 * and results through these callbacks. isValidLicense and CheckHash later recompute a SHA-1
 * checksum over the stored values to confirm that the saved license is intact and belongs to this
 * device.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Net;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.Text;
using System.Security.Cryptography;
using System.Xml;
using System.Windows.Browser;



namespace UnderGradFlash
{
    public partial class LicenseCode : ChildWindow
    {
        /// <summary>
        /// Supplies the rnd query value, an integer from 0 to 9,999,999 added to each request.
        /// </summary>
        private Random rnd = new Random();
        /// <summary>
        /// Shared state for the asynchronous request chain; each callback reads and writes this
        /// same instance through AsyncState.
        /// </summary>
        private RequestState myWebRequestExample = new RequestState();
        /// <summary>
        /// Set when the reply lacks the three-byte prefix that marks an encoded payload.
        /// </summary>
        public bool ContainsError = false;
        public bool IsSuccess = false;
        /// <summary>
        /// Set as soon as OK is pressed, before any network call is made.
        /// </summary>
        public bool IsStarted = false;

        private CardSet _deck;

        public LicenseCode()
        {
            InitializeComponent();
        }

        internal CardSet Deck
        {
            get { return _deck; }
            set { _deck = value; }
        }

        /// <summary>
        /// Builds the same GPU DeviceId sum that OKButton_Click sends, then checks the stored
        /// license against it. Both platform branches produce the same string.
        /// </summary>
        public bool isValidLicense()
        {
            IsolatedStorageSettings userSettings = IsolatedStorageSettings.ApplicationSettings;
            string DeviceHash = null;

            int iDeviceId = 0;
            Analytics asd = new Analytics();

            foreach (GpuInformation myInfo in asd.GpuCollection)
            {
                iDeviceId += myInfo.DeviceId;
            }

            if (Environment.OSVersion.Platform.ToString().ToUpper().StartsWith("MAC"))
            {
                DeviceHash = iDeviceId.ToString();
            }
            else
            {
                DeviceHash = iDeviceId.ToString();
            }


            // With no GPU entries the sum stays 0, so the string passed on is "0".
            bool result = CheckHash(userSettings, DeviceHash); 

            return result;
        }
        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            int programId = 0;
            string sn = txtSerialNumber.Text.Trim();
            IsStarted = true;
            Analytics asd = new Analytics();

            foreach (GpuInformation myInfo in asd.GpuCollection)
            {
                programId += myInfo.DeviceId;
            }

            AuthorizeLicense(sn, programId.ToString());
        }



        /// <summary>
        /// Builds an ampersand-separated payload such as
        /// "&amp;licid=ABC&amp;rnd=42&amp;app=flash&amp;devid=1234&amp;os=silverlight" and encodes
        /// it as UTF-16. It then starts the POST without waiting for a response.
        /// </summary>
        public void AuthorizeLicense(string licenseId, string deviceId)
        {
            String szPostdataString = deviceId;
            StringBuilder urldata = new StringBuilder(1000);
            UnicodeEncoding encoding = new UnicodeEncoding();

            int randomString = rnd.Next(10000000);

            urldata.Append("&licid=");
            urldata.Append(licenseId);
            urldata.Append("&rnd=");
            urldata.Append(randomString.ToString());
            urldata.Append("&app=flash");
            urldata.Append("&devid=");
            urldata.Append(deviceId);            
            urldata.Append("&os=");
            urldata.Append("silverlight");

            szPostdataString = urldata.ToString();

            // Fixed header bytes that are written first in the request body.
            byte[] postData0 = new byte[] { 0x3C, 0x56, 0x39, 0x2E, 0x39, 0x3E };

            byte[] postData1 = encoding.GetBytes(szPostdataString);


            HttpWebRequest webRequest = (HttpWebRequest)WebRequest.Create("http://licensing.example/Webservices/AuthorizeUser/AuthorizeUser.aspx");
            webRequest.Method = "POST";
            webRequest.ContentType = "text/xml";
            // The body holds the header, a 4-byte length of the payload and the payload itself.
            // For a 60-character payload this gives 6 + 4 + 120 = 130 bytes.
            webRequest.ContentLength = postData0.Length + postData1.Length + 4;

            myWebRequestExample.Request = webRequest;
            myWebRequestExample.data1 = postData0;
            myWebRequestExample.data2 = postData1;
            webRequest.BeginGetRequestStream(new AsyncCallback(GetRequestStreamCallback), myWebRequestExample);
            // Closes the dialog right after the request starts, so the response is handled while
            // the dialog is already closed.
            DialogResult = true;


        }

        /// <summary>
        /// Writes the body in the order declared by ContentLength: header bytes, the payload length
        /// as a 4-byte BitConverter integer, then the payload. It then requests the response
        /// asynchronously.
        /// </summary>
        private void GetRequestStreamCallback(IAsyncResult callbackResult)
        {
            RequestState myRequestState = (RequestState)callbackResult.AsyncState;
            myRequestState.progress = "requestCallback";
            HttpWebRequest myHttpWebRequest1 = myRequestState.Request;
            myRequestState.progress = "gettingStream";

            try
            {
                myRequestState.RequestStream = myHttpWebRequest1.EndGetRequestStream(callbackResult);
            }
            catch (Exception ex)
            {
                // The exception message is kept in progress so that the stage that failed can be
                // seen.
                myRequestState.progress = ex.Message;
            }
            myRequestState.progress = "writingData";

            myRequestState.RequestStream.Write(myRequestState.data1, 0, myRequestState.data1.Length);
            myRequestState.RequestStream.Write(BitConverter.GetBytes(myRequestState.data2.Length), 0, 4);
            myRequestState.RequestStream.Write(myRequestState.data2, 0, myRequestState.data2.Length);
            myRequestState.RequestStream.Close();
            myRequestState.progress = "sent";

            // State of request is asynchronous.
            myRequestState.Request.BeginGetResponse(new AsyncCallback(GetResponseCallback), myRequestState);
            return;
        }

        /// <summary>
        /// Embeds the five values in a fixed template (pwd first, lim second, then txt, code and
        /// dvd), encodes the text as UTF-16 and returns the Base64 of its SHA-1 digest. A 20-byte
        /// digest always gives 28 characters. Callers must pass lim before pwd to match how the
        /// values were stored.
        /// </summary>
        private string ComputeHash(string mLim, string mPwd, string mTxt, string mCode, string dvd)
        {
            string myString = string.Format("3q2+7wg-AuThLIc?{0}!SAb0B_UGF{1}denGauso{2}{3}{4}", mPwd, mLim, mTxt, mCode, dvd);         

            SHA1Managed sha1 = new SHA1Managed();
            UnicodeEncoding encoding = new UnicodeEncoding();
            byte[] data = encoding.GetBytes(myString);
            byte[] hash = sha1.ComputeHash(data);
            string base64 = Convert.ToBase64String(hash);
            return base64;
        }

        /// <summary>
        /// Returns false if any of the six keys is missing or if the stored dvd differs from
        /// deviceId. Otherwise the result is whether recomputing ComputeHash over the stored values
        /// reproduces the stored dow checksum.
        /// </summary>
        public bool CheckHash(IsolatedStorageSettings userSettings,string deviceId)
        {
            bool retval = true;
            string mPwdOc = "";
            string mLimOc = "";
            string mTxtOc = "";
            string mCodeOc = "";
            string mDvdOc = "";
            string mDowOc = "";
            string ChecksumReceived = "";
            if (userSettings.Contains("pwd"))
            {
                mPwdOc = userSettings["pwd"] as string;
            }
            else
            {
                retval = false;
            }

            if (userSettings.Contains("lim"))
            {
                mLimOc = userSettings["lim"] as string;
            }
            else
            {
                retval = false;
            }

            if (userSettings.Contains("txt"))
            {
                mTxtOc = userSettings["txt"] as string;
            }
            else
            {
                retval = false;
            }

            if (userSettings.Contains("licensecode"))
            {
                mCodeOc = userSettings["licensecode"] as string;
            }
            else
            {
                retval = false;
            }

            if (userSettings.Contains("dvd"))
            {
                mDvdOc = userSettings["dvd"] as string;
            }
            else
            {
                retval = false;
            }

            if (userSettings.Contains("dow"))
            {
                mDowOc = userSettings["dow"] as string;
            }
            else
            {
                retval = false;
            }

            
            // A deviceId of "0" skips the device comparison.
            if (mDvdOc != deviceId && deviceId != "0")
            {
                retval = false;
            }

            if (!retval)
            {
                return retval;
            }

            ChecksumReceived = ComputeHash(mLimOc, mPwdOc, mTxtOc, mCodeOc, mDvdOc);

            if (ChecksumReceived == mDowOc)
            {
                retval = true;
            }
            else
            {
                retval = false;
            }

            // A deviceId of "0" turns the result true once all six keys exist, whatever the
            // checksum comparison gave.
            if (deviceId == "0")
            {
                retval = true;
            }
            return retval;

        }


        /// <summary>
        /// Runs on the response callback thread, so the error dialog is sent to the UI thread
        /// through the Dispatcher.
        /// </summary>
        private void ValidateResults()
        {
            if (!myWebRequestExample.IsSuccess)
            {
                Dispatcher.BeginInvoke(lookAtYourWebRequest);
            }
            else
            {
                string sXml = null;
                string sPWord = "";
                string sLim = "";
                string sTxt = "";
                string sCode = "";
                string sDv = "";
                string sDo = "";
                XmlReaderSettings settings = new XmlReaderSettings();
                settings.IgnoreWhitespace = true;
                XmlReader readerformatnode = null;
                sXml = myWebRequestExample.ResponseString;
                // Replaces control character 31 with a space before parsing.
                sXml = sXml.Replace(Convert.ToChar(31), Convert.ToChar(32));
                StringReader sr = new StringReader(sXml);
                readerformatnode = XmlReader.Create(sr, settings);
                while ((readerformatnode.Read()))
                {
                    // The main element carries four values as attributes, while dvd and dow are
                    // read as element text.
                    if ((readerformatnode.NodeType == XmlNodeType.Element) && (readerformatnode.LocalName == "main"))
                    {
                        sPWord = readerformatnode.GetAttribute("pwd");
                        sLim = readerformatnode.GetAttribute("lim");
                        sTxt = readerformatnode.GetAttribute("txt");                    
                        sCode = readerformatnode.GetAttribute("licensecode");
                    }
                    else if ((readerformatnode.NodeType == XmlNodeType.Element) && (readerformatnode.LocalName == "dvd"))
                    {
                        sDv = readerformatnode.ReadElementContentAsString();
                    }
                    else if ((readerformatnode.NodeType == XmlNodeType.Element) && (readerformatnode.LocalName == "dow"))
                    {
                        sDo = readerformatnode.ReadElementContentAsString();
                    }
                }


                IsolatedStorageSettings userSettings = IsolatedStorageSettings.ApplicationSettings;

                string HashCheckSum = null;
                // The reply is accepted only if its dow value equals the checksum recomputed from
                // its other fields. If it does not match, the stored settings stay unchanged.
                HashCheckSum = ComputeHash(sLim, sPWord, sTxt, sCode, sDv);

                if (HashCheckSum == sDo)
                {
                    // Each key is removed before it is added again, because Add on an existing key
                    // would throw.
                    if (userSettings.Contains("licensecode"))
                    {
                        userSettings.Remove("licensecode");
                    }

                    if (userSettings.Contains("pwd"))
                    {
                        userSettings.Remove("pwd");
                    }

                    if (userSettings.Contains("lim"))
                    {
                        userSettings.Remove("lim");
                    }

                    if (userSettings.Contains("txt"))
                    {
                        userSettings.Remove("txt");
                    }

                    if (userSettings.Contains("dvd"))
                    {
                        userSettings.Remove("dvd");
                    }

                    if (userSettings.Contains("dow"))
                    {
                        userSettings.Remove("dow");
                    }

                    userSettings.Add("lim", sLim);
                    userSettings.Add("pwd", sPWord);
                    userSettings.Add("licensecode", sCode);
                    userSettings.Add("txt", sTxt);
                    userSettings.Add("dvd", sDv);
                    userSettings.Add("dow", sDo);
                }
            }
            // Reached on both the matching and non-matching checksum paths, but not when the
            // request failed.
            IsSuccess = true;                
            DialogResult = true;
        }

        /// <summary>
        /// Shows the server's failure text if there is one, or a generic message otherwise, and
        /// then closes the main window.
        /// </summary>
        private void lookAtYourWebRequest()
        {
            if (String.IsNullOrEmpty(myWebRequestExample.FailureString))
            {
                
                MessageBox.Show("Your license code could not be verified. Please try again later.");
            }
            else
            {
                
                MessageBox.Show(myWebRequestExample.FailureString);
            }
            
            Application.Current.MainWindow.Close();
        }

        /// <summary>
        /// Reads three bytes first. If they equal 0x30 0x30 0x20, the rest of the reply is an
        /// encoded payload. Otherwise it is read as UTF-8 text and treated as an error.
        /// </summary>
        private void GetResponseCallback(IAsyncResult callbackResult)
        {
            RequestState myRequestState = (RequestState)callbackResult.AsyncState;
            myRequestState.progress = "response";
            HttpWebRequest myHttpWebRequest1 = myRequestState.Request;
            myRequestState.Response = (HttpWebResponse)myHttpWebRequest1.EndGetResponse(callbackResult);
            myRequestState.progress = "gotData";
            Stream streamResponse = myRequestState.Response.GetResponseStream();

            byte[] xmlchars = new byte[3];
            streamResponse.Read(xmlchars, 0, 3);

            if ((xmlchars[0] == 0x30) && xmlchars[1] == 0x30 && xmlchars[2] == 0x20)
            {
                // Reads up to 1 MiB into a fixed buffer. The first four raw bytes give the payload
                // length.
                int readsize = 1024 * 1024;

                byte[] bytes = new byte[readsize];

                streamResponse.Read(bytes, 0, readsize);

                int bytelengthfromfile = BitConverter.ToInt32(bytes, 0);
                int xi;

                byte[] decryptedbytes = new byte[bytes.Length];
                // Each byte has its nibbles swapped and its bits inverted, and the buffer is
                // written in reverse order. For example, 0x1F becomes 0xF1 and then 0x0E.
                for (xi = 0; xi < bytes.Length; xi++)
                {
                    byte f;
                    byte f2;
                    f = (byte)((bytes[xi] & 0x0F));
                    f <<= 4;
                    f2 = (byte)((bytes[xi] & 0xF0));
                    f2 >>= 4;
                    f |= f2;
                    f2 = (byte)(~f);
                    decryptedbytes[bytes.Length - 1 - xi] = f2;
                }

                // Raw bytes 4 to len+3 end up, reversed, in the slice that starts at Length-4-len.
                // With len=100 this is offset 1,048,472 for 100 bytes.
                myRequestState.ResponseString = Encoding.Unicode.GetString(decryptedbytes, bytes.Length - bytelengthfromfile
                    - 4, bytelengthfromfile);
                myRequestState.IsSuccess = true;
            }
            else
            {
                try
                {
                    StreamReader streamReader1 = new StreamReader(streamResponse, Encoding.UTF8);
                    
                    while (true)
                    {
                        myRequestState.ResponseString = streamReader1.ReadToEnd();
                        // The check is case-insensitive because of ToUpper. Both paths leave the
                        // loop after one pass.
                        if (myRequestState.ResponseString.ToUpper().Contains("FAILURE"))
                        {
                            myRequestState.FailureString = "your license code is invalid. Please contact support.";
                            break;
                        }
                        break;
                    }

                }
                catch
                {

                }
                ContainsError = true;
            }
            // ValidateResults is called on both branches, and IsSuccess decides which path it
            // takes.
            myRequestState.Response.Close();
            myRequestState.progress = "validating";
            ValidateResults();
            return;

        }

        //CancelClose
        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            // Rejects the dialog and shuts the application down.
            this.DialogResult = false;           
            App.Instance.Shutdown();
        }



        //TextChanged
        private void txtSerialNumber_TextChanged(object sender, TextChangedEventArgs e)
        {            
            // Enables OK once the serial number is longer than 35 characters. Nothing here
            // disables it again if the text becomes shorter.
            if (txtSerialNumber.Text.Length > 35)
            {
                OKButton.IsEnabled = true;
            }
        }

    }
}
