/*
 * Holds a file name and a transaction ID, plus an optional file GUID and company name that stay
 * null unless given.
 */
using System;

namespace LannoTia.Data
{
    public class FileItem
    {
        private string _fileName;
        private string _transactionID;
        
        /// <summary>
        /// The last two arguments are optional, so omitting them leaves FileGuid and CompanyName
        /// null; the name and ID are stored exactly as passed, including null.
        /// </summary>
        public FileItem(string fileName, string transactionID, String fileGuid = null, string companyName = null)
        {
            _fileName = fileName;
            _transactionID = transactionID;
            FileGuid = fileGuid;
            CompanyName = companyName;
        }

        public String FileGuid
        {
            get;set;
        }

        public String CompanyName
        {
            get;set;
        }

        public string FileName
        {
            get { return _fileName; }

            set { _fileName = value; }
        }
       
        public string TransactionID
        {
            get { return _transactionID; }

            set { _transactionID = value; }
        }
    }
}
