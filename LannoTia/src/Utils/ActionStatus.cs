/*
 * Defines the string values used to report how an action finished.
 */
using System;
using System.Security.Policy;
namespace LannoTia.Utils
{
    public class ActionStatus
    {

        public const String COMPLETED = "completed";  
        public const String CANCELLED = "cancelled";
        public const String ERROR = "error";


    }
}
