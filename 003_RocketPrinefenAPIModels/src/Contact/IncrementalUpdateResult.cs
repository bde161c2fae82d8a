using System.Collections.Generic;
using Rocket.Prinefen.API.Models.Identity;

namespace Rocket.Prinefen.API.Models.Contact
{
    /// <summary>
    /// The trading partner users and locations changed since the last successful update
    /// </summary>
    public class IncrementalUpdateResult
    {
        public List<User> Users { get; set; }
        public List<Location> Locations { get; set; }
    }
}
