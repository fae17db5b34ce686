/*
 * Exposes the capture service to callers in other application domains; deriving from
 * MarshalByRefObject lets instances be called by reference. Each call forwards to the
 * DocumentCaptureServiceManager singleton. Scanner lookups by id, by address or by address list
 * come back as indented UTF-8 XML written by DataContractSerializer. When a lookup throws, a
 * ScannerInfo holding Guid.Empty is serialized in its place.
 */
namespace DcpServer
{
    using DocumentCapture.Core;
    using System.Runtime.Serialization;
    using System.Xml;
    using System;
    using System.IO;
    using System.Text;

    public class JobConnector : MarshalByRefObject, IJobConnector
    {
        public const string ChannleName = "JobConnnectorPort";

        public int ExecuteJob( Guid scannerId, Guid jobId, string deviceUri, string jobParameter)
        {  
            try
            {
                return DocumentCaptureServiceManager.Instance.PublishJob(scannerId, jobId, deviceUri, jobParameter);
            }
            catch { }
            // Returns -1 when publishing throws, so callers see a failure as a number instead of
            // an exception.
            return -1;

        }

        public string GetScannerById(Guid scannerId)
        {
            ScannerInfo info = null;
            try
            {
                info = DocumentCaptureServiceManager.Instance.ScannerManager.GetScanner(scannerId);
            }
            catch
            {
                // An empty-id ScannerInfo lets a caller spot a failed lookup from the serialized
                // Id, without a fault crossing the boundary.
                info = new ScannerInfo(Guid.Empty);
            }
            return SerializedData(info);
        }

        public string GetScannerByAddress(string address)
        {
            ScannerInfo info = null;
            try
            {
                info = DocumentCaptureServiceManager.Instance.ScannerManager.GetScanner(address);
            }
            catch
            {
                info = new ScannerInfo(Guid.Empty);
            }
            string data = SerializedData(info);
            return data;
        }

        public string GetScannerByAddressList(string[] addresses)
        {
            ScannerInfo info = null;
            try
            {
                info = DocumentCaptureServiceManager.Instance.ScannerManager.GetScanner(addresses);
            }
            catch
            {
                info = new ScannerInfo(Guid.Empty);
            }
            string data = SerializedData(info);
            return data;
        }

        private string SerializedData(ScannerInfo si)
        {
            try
            {
                byte[] result = null;
                using (MemoryStream ms = new MemoryStream())
                {
                    // UTF8Encoding(false) writes no byte-order mark, so the decoded string starts
                    // directly with the XML instead of a U+FEFF character.
                    StreamWriter sw = new StreamWriter(ms, new UTF8Encoding(false));
                    DataContractSerializer dcs = new DataContractSerializer(typeof(ScannerInfo));

                    XmlTextWriter xw = new XmlTextWriter(sw);
                    xw.Formatting = Formatting.Indented;
                    dcs.WriteObject(xw, si);
                    // Flushing moves the writer's buffered text into the MemoryStream before
                    // ToArray copies it; without the flush the result can be empty or cut short.
                    sw.Flush();


                    result = ms.ToArray();

                }
                return Encoding.UTF8.GetString(result);
            }
            catch
            {
            }
            // A serialization failure yields an empty string, not null.
            return string.Empty;
            
        }

        /// <summary>
        /// Unlike the other members, this one catches no exceptions, so failures from OnScanEnd
        /// reach the caller.
        /// </summary>
        public void OnScanFinished(Guid scannerId, Guid ticketId)
        {
            DocumentCaptureServiceManager.Instance.OnScanEnd(scannerId, ticketId);
        }
    }
}
