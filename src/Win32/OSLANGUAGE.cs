/*
 * Language groups, numbered 0 for OSLAN_CN through 3 for OSLAN_OTHER in declared order.
 */
namespace Dravario.Win32
{
    public enum OSLANGUAGE
    {
        OSLAN_CN,
        OSLAN_TW,
        OSLAN_EN,
        OSLAN_OTHER
    }
}
