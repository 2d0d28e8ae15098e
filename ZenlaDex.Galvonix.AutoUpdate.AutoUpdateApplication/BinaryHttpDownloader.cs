using System;
using System.Net;
using System.IO;
using System.Diagnostics.CodeAnalysis;

namespace ZenlaDex.Galvonix.AutoUpdate.AutoUpdateApplication
{
    /// <summary>
    /// This is a Utility class that allows downloading of http uris to a stream.
    /// This is used in various update actions. With the right stream type one can download to any
    /// target source, with no fixed impacts on the underlying file system.
    /// </summary>
    public class BinaryHttpDownloader
    {
        
        public BinaryHttpDownloader()
        {
        }

        /// <summary>
        /// Downloads the butes from the fullUrl to the specified stream.
        /// </summary>
        /// <param name="fullUrl">Absolute http path to the download location</param>
        /// <param name="streamToWrite">Data source to append the downloaded bytes to.</param>
        [SuppressMessage("Microsoft.Design", "CA1054:UriParametersShouldNotBeStrings", MessageId = "0#", Justification = "Specification of the Uri is easier with a string.")]
        public void Download(string fullUrl, Stream streamToWrite)
        {
            if (null == fullUrl || fullUrl.Length == 0)
                return;

            if (null == streamToWrite)
                return;

            HttpWebRequest request = MakeRequest(fullUrl);

            HttpWebResponse response = (HttpWebResponse)request.GetResponse();

            byte[] buffer = new byte[4096];
            using (Stream stream = response.GetResponseStream())
            {
                using (MemoryStream memory = new MemoryStream())
                {
                    int count = -1;
                    while ((count != 0) && (ContinueDownload))
                    {
                        count = stream.Read(buffer, 0, buffer.Length);
                        memory.Write(buffer, 0, count);
                        streamToWrite.Write(buffer, 0, count);
                    }
                }
            } 
        }

        private bool mContinueDownload = true;
        public bool ContinueDownload
        {
            get { return mContinueDownload; }
            set { mContinueDownload = value; }
        }

        private static HttpWebRequest MakeRequest(string fullUrl)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(fullUrl);
            request.Method = "GET";
            request.ContentType = "application/octet-stream";
            return request;
        }

    }
}
