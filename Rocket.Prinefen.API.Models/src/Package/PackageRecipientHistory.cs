/*
 * Holds one status entry for a recipient of a package, keyed by PackageID and RecipientID. It
 * stores the time together with both the status ID and its name.
 */
using System;

namespace Rocket.Prinefen.API.Models.Package
{
    public class PackageRecipientHistory
    {
        public string PackageID
        {
            get;
            set;
        }
        public int RecipientID
        {
            get;
            set;
        }
        public DateTime ActivityDateTime
        {
            get;
            set;
        }
        public int StatusID
        {
            get;
            set;
        }
        public string StatusName
        {
            get;
            set;
        }
    }
}
