/*
 * Declares three command kinds with fixed integer values 0 to 2.
 */
namespace Dravario
{
    public enum CommandType
    {
        MethodCall = 0,
        Return = 1,
        Error = 2
    }
}
