/*
 * Plain identity records with no behaviour. Company, Location and Department each pair a numeric
 * id with a unique-id string and a name, and Role has an id and a name. AnnouncementsModel holds
 * only a message count, and several classes here declare no members.
 */
namespace Rocket.Prinefen.API.Models.Identity
{
    public class Name
    {
        /// <summary>
        /// The only constructor takes the user's unique id, so a Name always starts with one; the
        /// public setter still allows it to be replaced later.
        /// </summary>
        public Name(string userUniqueID)
        {
            UserUniqueID = userUniqueID;
        }

        public string UserUniqueID { get; set; }
    }

    public class Company
    {
        public int CompanyID { get; set; }
        public string CompanyUniqueID { get; set; }
        public string CompanyName { get; set; }
    }

    public class Location
    {
        public int LocationId { get; set; }
        public string LocationUniqueID { get; set; }
        public string LocationName { get; set; }
    }

    public class Department
    {
        public int DepartmentID { get; set; }
        public string DepartmentUniqueID { get; set; }
        public string DepartmentName { get; set; }
    }

    public class Role
    {
        public int RoleID { get; set; }
        public string RoleName { get; set; }
    }

    public class TimeZone
    {
    }

    public class AnnouncementsModel
    {
        public int TotalMessages { get; set; }
    }

    public class SecretQuestion
    {
    }

    public class SupportCase
    {
    }

    public class MFAChallenge
    {
    }

    public class LoginResult
    {
    }

    public class InvitationResult
    {
    }
}
