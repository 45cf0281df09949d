/*
 * Downloads a URL into a file in the user's temp directory and reports progress through two
 * events. The response is fetched synchronously with a 10-second timeout, and BarMax_Event
 * receives the content length. The body is then copied on a thread-pool thread, which raises
 * BarUpdate_Event with the running byte total after each chunk. The method returns before the copy
 * ends, and both events need handlers because they are invoked without a null check.
 */
using System;
using System.IO;
using System.Net;
using System.Threading;

namespace dorriRio
{
    public class HttpClass
    {
        public delegate void BarMax(long Data);
        public event BarMax BarMax_Event;

        public delegate void BarUpdate(UInt64 Data); 
        public event BarUpdate BarUpdate_Event;

        public void Http_BarUpdate_Event(UInt64 i)
        {

        }
        public void HttpDownloadFile(string loadpath,string localpath)
        {
            try
            {
                string EnviPath = Environment.GetEnvironmentVariable("temp") + "\\";
                WebRequest webRequest = WebRequest.Create(loadpath);
                webRequest.Timeout = 10000;
                WebResponse webResponse = webRequest.GetResponse();
                // ContentLength is -1 when the server sends no length, and that value is passed on
                // unchanged.
                Int64 totalBytes = webResponse.ContentLength;
                this.BarMax_Event(totalBytes);
                ThreadPool.QueueUserWorkItem(
                    delegate
                    {
                        using (Stream responseStream = webResponse.GetResponseStream())
                        using (Stream fileStream = new FileStream(EnviPath + localpath, FileMode.Create))
                        {
                            byte[] buffer = new byte[1024];
                            Int64 currentBytes = 0;
                            int count = responseStream.Read(buffer, 0, buffer.Length);
                            // Read returns 0 at the end of the stream. For 2500 bytes read in full
                            // chunks, the reported totals are 1024, 2048 and 2500.
                            while (count > 0)
                            {
                                fileStream.Write(buffer, 0, count);
                                currentBytes = currentBytes + count;
                                this.BarUpdate_Event((UInt64)currentBytes);
                                count = responseStream.Read(buffer, 0, buffer.Length);
                            }
                        }
                    });
            }
            catch (Exception)
            {
                throw;
            }
        }
    }
}
