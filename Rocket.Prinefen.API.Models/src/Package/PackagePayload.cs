/*
 * Describes one file or folder in a package: name, size, path, type, status and the recipient it
 * belongs to. FileId is bound from "FileID". IsFolder, FileGuid and CreatedByCompanyName have no
 * mapping attribute.
 */
using Rocket.Prinefen.API.Models.Annotations;

namespace Rocket.Prinefen.API.Models.Package
{
    public class PackagePayload
    {

        [MappingPropertyName("FileName")]
        public string FileName
        {
            get;
            set;
        }

        /// <summary>
        /// Package.TotalSizeInBytes truncates this value to a whole number and multiplies it by
        /// 1024, so there it counts as kilobytes.
        /// </summary>
        [MappingPropertyName("FileSize")]
        public double FileSize
        {
            get;
            set;
        }

        [MappingPropertyName("FilePath")]
        public string FilePath
        {
            get;
            set;
        }

        public bool IsFolder
        {
            get;
            set;
        }

        [MappingPropertyName("FileID")]
        public int FileId
        {
            get;
            set;
        }

        [MappingPropertyName("FileType")]
        public string FileType
        {
            get;
            set;
        }
        [MappingPropertyName("StatusId")]
        public int StatusID { get; set; }

        [MappingPropertyName("RecipientID")]
        public int RecipientID { get; set; }
        public string FileGuid
        {
            get;
            set;
        }

        public string CreatedByCompanyName { get; set; }
    }
}
