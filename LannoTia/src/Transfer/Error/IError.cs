/*
 * Contract for a transfer error that can rework a package list asynchronously, report whether it
 * is resolved and give its message.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Rocket.Prinefen.API.Models.Package;

namespace LannoTia.Transfer.Error
{
    public interface IError
    {
        Task<List<Package>> resolvePackages(List<Package> packages);

        bool IsErrorResolved();

        string getErrorMessage();
    }
}
