/*
 * Enumerates cloud action states; None is first, so it is the default zero value.
 */
namespace SyteNix
{
    public enum eCloudActionRequired
    {
        None,
        ProcessDownloadedDataPending,
        ProcessingDownloadedData,
        DownloadedDataReady,
        NotifyClientUpdateRequired,
        ConflictResolution,
    }
}
