/*
 * Extends User with recipient data: type and ID, department, group, community name and flags for
 * external, OEM and already-added partners. The constructor creates the CommonCommunities,
 * Communities and RecipientUsers lists, so they are non-null until reassigned. RecipientUsers
 * holds further Recipient objects, so recipients can nest into a tree.
 */
using Rocket.Prinefen.API.Models.Admin;
using Rocket.Prinefen.API.Models.Identity;
using System.Collections.Generic;

namespace Rocket.Prinefen.API.Models.Package
{
    public class Recipient : User
    {
        public Recipient()
        {
            CommonCommunities = new List<Community>();
            Communities = new List<Community>();
            RecipientUsers = new List<Recipient>();
        }

        [Annotations.MappingPropertyName("RecipientTypeID")]
        public int RecipientTypeID { get; set; }
        [Annotations.MappingPropertyName("RecipientID")]
        public int RecipientID { get; set; }

        /// <summary>
        /// CommonCommunities and Communities are separate lists, and nothing in this class keeps
        /// either one in step with the other.
        /// </summary>
        public List<Community> CommonCommunities { get; set; }

        public bool CanAdd { get; set; }

        public string Conflicts { get; set; }

        [Annotations.MappingPropertyName("DepartmentName")]
        public string DepartmentName { get; set; }

        [Annotations.MappingPropertyName("FullName")]
        public string FullName { get; set; }

        public bool IsExternal { get; set; }

        [Annotations.MappingPropertyName("IsTPalreadyAdded")]
        public bool IsTPalreadyAdded { get; set; }

        [Annotations.MappingPropertyName("IsOEM")]
        public bool IsOEM { get; set; }

        [Annotations.MappingPropertyName("GroupName")]
        public string GroupName { get; set; }

        /// <summary>
        /// CommunityName is bound from "VirtualNetworkName", the same naming Package uses for
        /// CommunityID ("VirtualNetworkID").
        /// </summary>
        [Annotations.MappingPropertyName("VirtualNetworkName")]
        public string CommunityName { get; set; }

        /// <summary>
        /// The lower-case id is a separate value from RecipientID, and neither is set from the
        /// other.
        /// </summary>
        public int id { get; set; }

        public int LocationTypeID { get; set; }

        public List<Community> Communities { get; set; }

        public string Notes { get; set; }

        public List<Recipient> RecipientUsers { get; set; }
    }
}
