/*
 * Hands an assembly name and a class name to a shared helper and returns the object it creates as
 * an IFileTransferClient.
 */
using Rocket.Prinefen.Common.Utilities;
using Rocket.Prinefen.ELSANIA.Types.Interfaces;

namespace SollaNo.Client
{
    public class FileTransferClientFactory
    {

        public static IFileTransferClient CreateFTC(string assembly, string className)
        {
            return CommonMethods.CreateObject<IFileTransferClient>(assembly, className);
        }
    }
}
