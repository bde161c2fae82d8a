/*
 * Records one file transfer in a package: its start and end times, the activity and transfer IDs
 * and the direction. IsLastFileInActivity marks the final file of that activity.
 */
using System;

namespace Rocket.Prinefen.API.Models.Package
{
    public class PackageItemTransfer
    {
        public string PackageID { get; set; }
        public string FileName { get; set; }
        public DateTime StartTime { get; set; }
        public DateTime EndTime { get; set; }
        public string ActivityID { get; set; }
        public int TransferID { get; set; }
        public bool IsLastFileInActivity { get; set; }
        public ItemTransferDirection Direction { get; set; }
    }
}
