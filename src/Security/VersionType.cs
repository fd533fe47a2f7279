/*
 * Declares five version kinds with explicit integer values 0 through 4.
 */
using Dravario.LicenseService;
using System.ServiceModel;
using System.Management;

namespace Dravario.Security
{
    public enum VersionType
    {
        Free = 0,
        Personal = 1,
        OEM = 2,
        Enterprise = 3,
        DravaRioHome = 4
    }


}
