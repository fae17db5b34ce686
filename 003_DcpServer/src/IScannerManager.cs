using System;
using System.Collections.Generic;
using System.ServiceModel;

namespace DcpServer
{
    /// <summary>
    /// Scanner management interface definition.
    /// </summary>
    [ServiceContract]
    public interface IScannerManager
    {
        /// <summary>
        /// Retrive a list of installed driver.
        /// </summary>
        [OperationContract]
        String[] GetInstalledDriver();

        /// <summary>
        /// Get the information of scanner by index.
        /// </summary>
        /// <param name="index">Scanner index.</param>
        /// <returns>The information about the scanner.</returns>
        [OperationContract]
        ScannerInfo GetScanner(int index);

        /// <summary>
        /// Get the information of scanner by Id.
        /// </summary>
        /// <param name="scannerId">Scanner Id.</param>
        /// <returns>The information about the scanner.</returns>
        [OperationContract]
        ScannerInfo GetScannerById(Guid scannerId);

        /// <summary>
        /// Get the information of scanner by address.
        /// </summary>
        /// <param name="address">Scanner address.</param>
        /// <returns>The information about the scanner.</returns>
        [OperationContract]
        ScannerInfo GetScannerByAddress(String address);

        /// <summary>
        /// Get the information of scanner.
        /// </summary>
        /// <param name="addresses">Scanner addresses.</param>
        /// <returns>The information about the scanner.</returns>
        [OperationContract]
        ScannerInfo GetScannerByAddressList(String[] addresses);

        /// <summary>
        /// Create a scanner information object.
        /// </summary>
        /// <returns>The information about the scanner.</returns>
        [OperationContract]
        ScannerInfo Create();

        /// <summary>
        /// Remove the information about a scanner.
        /// </summary>
        /// <param name="scannerInfo">The information about the scanner.</param>
        [FaultContract(typeof(DcpsServiceError))]
        [OperationContract]
        void Remove(ScannerInfo scannerInfo);

        /// <summary>
        /// Get the status of scanner.
        /// </summary>
        /// <param name="scannerId">Scanner id.</param>
        /// <returns>Retrive a catalog of status as key-value pair.</returns>
        [OperationContract]
        Dictionary<String, String> GetScannerStatus(Guid scannerId);

        /// <summary>
        /// Connect to a scanner.
        /// </summary>
        /// <param name="scannerInfo">The information about the scanner to connect to.</param>
        /// <returns>Information about the real scanner connected.</returns>
        [OperationContract]
        ScannerInfo Connect(ScannerInfo scannerInfo);

        /// <summary>
        /// Get the count of scanners.
        /// </summary>
        [OperationContract]
        int GetScannerCount();

        /// <summary>
        /// Save the information about scanner.
        /// </summary>
        /// <param name="scannerInfo">Information about scanner.</param>
        [FaultContract(typeof(int))]
        [OperationContract]
        void Save(ScannerInfo scannerInfo);
    }
}
