/*
 * Wraps advapi32, ntdll and kernel32 registry and token calls in static helpers that return Win32
 * error codes and do not throw. LoadHive and UnLoadHive both work under HKEY_USERS. DeleteRegLink
 * opens a key with REG_OPTION_OPEN_LINK, removes it through NtDeleteKey and turns the NT status
 * back into a Win32 code. SetProcessToken turns on the backup and restore privileges for the
 * current process token. Windows requires those privileges for RegLoadKey and RegUnLoadKey, so
 * SetProcessToken has to run before hive loading or unloading can succeed. Failures are written to
 * the shared static logger.
 */
using System;
using System.Text;
using DravaRio.Logging;
using System.Runtime.InteropServices;

namespace Dravario
{
    /// <summary>
    /// 该类定义一系列的操作Regestry使用的方法
    /// </summary>
    public class RegManagerUseAPI
    {

        /// <summary>
        /// One logger is shared by every static method of the class.
        /// </summary>
        private static readonly Logger log = new Logger();
        /// <summary>
        /// Predefined root key handles, passed as hKey to the imports. The methods here only close
        /// handles they opened themselves and never close these roots.
        /// </summary>
        public static UIntPtr HKEY_CLASSES_ROOT = (UIntPtr)(0x80000000);
        public static UIntPtr HKEY_CURRENT_USER = (UIntPtr)(0x80000001);
        public static UIntPtr HKEY_LOCAL_MACHINE = (UIntPtr)(0x80000002);
        public static UIntPtr HKEY_USERS = (UIntPtr)(0x80000003);
        /// <summary>
        /// Value types, dispositions, options, notify filters and privilege flags share one flat
        /// list, and their numbers overlap across groups: REG_MULTI_SZ and REG_LEGAL_OPTION are
        /// both 7, for example. Pass a constant only where its own group is expected.
        /// </summary>
        public const int REG_BINARY = 3;
        public const int REG_CREATED_NEW_KEY = 1;
        public const int REG_DWORD = 4;
        public const int REG_DWORD_BIG_ENDIAN = 5;
        public const int REG_DWORD_LITTLE_ENDIAN = 4;
        public const int REG_EXPAND_SZ = 2;
        public const int REG_FULL_RESOURCE_DESCRIPTOR = 9;
        public const int REG_LEGAL_CHANGE_FILTER = 15;
        public const int REG_LEGAL_OPTION = 7;
        public const int REG_LINK = 6;
        public const int REG_MULTI_SZ = 7;
        public const int REG_NONE = 0;
        public const int REG_NOTIFY_CHANGE_ATTRIBUTES = 2;
        public const int REG_NOTIFY_CHANGE_LAST_SET = 4;
        public const int REG_NOTIFY_CHANGE_NAME = 1;
        public const int REG_NOTIFY_CHANGE_SECURITY = 8;
        public const int REG_OPENED_EXISTING_KEY = 2;
        public const int REG_OPTION_BACKUP_RESTORE = 4;
        public const int REG_OPTION_CREATE_LINK = 2;
        public const int REG_OPTION_NON_VOLATILE = 0;
        public const int REG_OPTION_OPEN_LINK = 8;
        public const int REG_OPTION_RESERVED = 0;
        public const int SE_PRIVILEGE_ENABLED = 2;
        public const int ERROR_NOT_ALL_ASSIGNED = 1300;
        public const int REG_OPTION_VOLATILE = 1;
        public const int REG_REFRESH_HIVE = 2;
        public const int REG_RESOURCE_LIST = 8;
        public const int REG_RESOURCE_REQUIREMENTS_LIST = 10;
        public const int REG_SZ = 1;
        public const int REG_WHOLE_HIVE_VOLATILE = 1;
        public const int TOKEN_QUERY = 8;
        public const int TOKEN_ADJUST_PRIVILEGES = 32;
        public const int READ_CONTROL = 0x00020000;
        public const int STANDARD_RIGHTS_ALL = 0x001F0000;
        public const int STANDARD_RIGHTS_EXECUTE = (READ_CONTROL);
        public const int STANDARD_RIGHTS_READ = (READ_CONTROL);
        public const int STANDARD_RIGHTS_REQUIRED = 0x000F0000;
        public const int STANDARD_RIGHTS_WRITE = (READ_CONTROL);
        public const int SYNCHRONIZE = 0x00100000;
        /// <summary>
        /// A const may refer to consts declared further down, because C# resolves const
        /// dependencies regardless of order. STANDARD_RIGHTS_ALL contains the SYNCHRONIZE bit, and
        /// the mask clears it: 0x1F0000 | 0x3F = 0x1F003F, and with bit 0x100000 removed the result
        /// is 0xF003F.
        /// </summary>
        public const int KEY_ALL_ACCESS = ((STANDARD_RIGHTS_ALL | KEY_QUERY_VALUE | KEY_SET_VALUE
                    | KEY_CREATE_SUB_KEY | KEY_ENUMERATE_SUB_KEYS | KEY_NOTIFY | KEY_CREATE_LINK) & (~SYNCHRONIZE));
        public const int KEY_CREATE_LINK = 0x0020;
        public const int KEY_CREATE_SUB_KEY = 0x0004;
        public const int KEY_ENUMERATE_SUB_KEYS = 0x0008;
        public const int KEY_EVENT = 0x0001;
        /// <summary>
        /// Equals KEY_READ, which is 0x20000 | 0x1 | 0x8 | 0x10 = 0x20019. Clearing SYNCHRONIZE
        /// changes nothing here.
        /// </summary>
        public const int KEY_EXECUTE = ((KEY_READ) & (~SYNCHRONIZE));
        public const int KEY_NOTIFY = 0x0010;
        public const int KEY_QUERY_VALUE = 0x0001;
        public const int KEY_READ = ((STANDARD_RIGHTS_READ | KEY_QUERY_VALUE | KEY_ENUMERATE_SUB_KEYS | KEY_NOTIFY) & (~SYNCHRONIZE));
        public const int KEY_SET_VALUE = 0x0002;
        /// <summary>
        /// 0x20000 | 0x2 | 0x4 = 0x20006.
        /// </summary>
        public const int KEY_WRITE = ((STANDARD_RIGHTS_WRITE | KEY_SET_VALUE | KEY_CREATE_SUB_KEY) & ~SYNCHRONIZE);
        /// <summary>
        /// Imports that give no CharSet marshal strings as ANSI and bind to the ANSI entry points.
        /// Only RegSetValueEx passes UTF-16 text.
        /// </summary>
        [DllImport("advapi32")]
        public static extern int RegCloseKey(UIntPtr hKey);

        [DllImport("advapi32")]
        public static extern int RegCreateKey(UIntPtr hKey, String lpSubKey, ref UIntPtr phkResult);

        [DllImport("advapi32")]
        public static extern int RegCreateKeyEx(UIntPtr hkey, string subkey, int Reserved, String lpClass, int
                   dwOptions, int samDesired, IntPtr lpSecurityAttributes, ref UIntPtr phkResult, ref int lpdwDisposition);

        [DllImport("advapi32")]
        public static extern int RegLoadKey(UIntPtr hKey, String lpSubKey, String lpFile);

        [DllImport("advapi32")]
        public static extern int RegSetValue(UIntPtr hKey, String lpSubKey, int dwType, String lpData, int cbData);

        /// <summary>
        /// The value name is sent as UTF-16. lpData goes through as a raw pointer, so the caller
        /// owns the buffer and must give cbData as its byte length in the encoding that dwType
        /// expects.
        /// </summary>
        [DllImport("advapi32", CharSet = CharSet.Unicode)]
        public static extern int RegSetValueEx(UIntPtr hKey, String lpValueName, int Reserved, int dwType,
                IntPtr lpData, int cbData);

        [DllImport("advapi32")]
        public static extern int RegUnLoadKey(UIntPtr hKey, String lpSubKey);

        /// <summary>
        /// Deletes the key behind an open handle and returns an NTSTATUS, not a Win32 code. That
        /// lets it remove a link key that was opened as the link itself.
        /// </summary>
        [DllImport("ntdll.dll")]
        public static extern uint NtDeleteKey(UIntPtr key);

        [DllImport("ntdll.dll")]
        public static extern int RtlNtStatusToDosError(uint status);

        [DllImport("advapi32")]
        public static extern int RegOpenKey(UIntPtr hKey, String lpSubKey, ref UIntPtr phkResult);


        [DllImport("advapi32")]
        public static extern int RegOpenKeyEx(UIntPtr hKey, String lpSubKey, int ulOptions, int samDesired, ref
                UIntPtr phkResult);

        /// <summary>
        /// cbName is the capacity of lpName. A nonzero return stops an enumeration loop once
        /// dwIndex passes the last subkey.
        /// </summary>
        [DllImport("advapi32")]
        public static extern int RegEnumKey(UIntPtr hKey, int dwIndex, StringBuilder lpName, int cbName);

        /// <summary>
        /// lpcbValueName and lpcbData are in/out sizes that the call overwrites. Reset them to the
        /// buffer capacities before each call.
        /// </summary>
        [DllImport("advapi32")]
        public static extern int RegEnumValue(UIntPtr hKey, int dwIndex, StringBuilder lpValueName, ref int lpcbValueName,
        ref int lpReserved, ref int lpType, byte[] lpData, ref int lpcbData);

        [DllImport("advapi32")]
        public static extern int RegDeleteKey(UIntPtr hkey, string lpsubkey);

        [DllImport("advapi32")]
        public static extern int RegDeleteValue(UIntPtr hKey, String lpValueName);

        public static int CreateRegLink(string subKey, string target)
        {
            return 0;
        }

        /// <summary>
        /// REG_OPTION_OPEN_LINK opens the link key itself rather than its target, so only the link
        /// is removed. RegCreateKeyEx creates the key if it is absent, and that new key is then
        /// deleted. The result is a Win32 error code, where 0 means success.
        /// </summary>
        public static int DeleteRegLink(string subKey)
        {
            int disposition = 0;
            UIntPtr hkResult = UIntPtr.Zero;
            int ret = RegCreateKeyEx(HKEY_USERS, subKey, 0, null,
                REG_OPTION_OPEN_LINK, KEY_ALL_ACCESS,
                IntPtr.Zero, ref hkResult, ref disposition);
            // When the open or create fails, no handle came back, so the error is returned with
            // nothing to close.
            if (ret != 0)
            {
                return ret;
            }
            // The key has to be deleted while its handle is still open. The handle is closed
            // afterwards, and a success status maps to 0.
            uint status = NtDeleteKey(hkResult);
            RegCloseKey(hkResult);
            return RtlNtStatusToDosError(status);
        }


        /// <summary>
        /// Does the same steps as the overload above, but relative to a caller-supplied root
        /// instead of HKEY_USERS.
        /// </summary>
        public static int DeleteRegLink(UIntPtr hkRoot, string subKey)
        {
            int disposition = 0;
            UIntPtr hkResult = UIntPtr.Zero;
            int ret = RegCreateKeyEx(hkRoot, subKey, 0, null,
                REG_OPTION_OPEN_LINK, KEY_ALL_ACCESS,
                IntPtr.Zero, ref hkResult, ref disposition);
            if (ret != 0)
            {
                return ret;
            }
            uint status = NtDeleteKey(hkResult);
            RegCloseKey(hkResult);
            return RtlNtStatusToDosError(status);
        }

        /// <summary>
        /// Mounts the hive file at hivePath as the key subKey under HKEY_USERS and returns
        /// RegLoadKey's Win32 code. It needs the privileges that SetProcessToken turns on.
        /// </summary>
        public static int LoadHive(string subKey, string hivePath)
        {

            log.Debug("RegManagerUseAPI   LoadHive.  SubKey : " + subKey+"hivepath : "+hivePath);
            return RegLoadKey(HKEY_USERS, subKey, hivePath);
        }

        /// <summary>
        /// Removes a hive mounted by LoadHive from HKEY_USERS and returns the Win32 code. It needs
        /// the same privileges as loading.
        /// </summary>
        public static int UnLoadHive(string subKey)
        {
            return RegUnLoadKey(HKEY_USERS, subKey);
        }

        /// <summary>
        /// Token and privilege imports used only by SetProcessToken and SetPrivilege.
        /// </summary>
        [DllImport("advapi32.dll")]
        public static extern int OpenProcessToken(UIntPtr ProcessHandle, int DesiredAccess, ref UIntPtr TokenHandle);

        [DllImport("kernel32.dll")]
        public static extern UIntPtr GetCurrentProcess();

        [DllImport("advapi32.dll")]
        public static extern bool LookupPrivilegeValue(string lpSystemName, string lpName, ref LUID lpLuid);

        [DllImport("advapi32.dll")]
        public static extern bool AdjustTokenPrivileges(UIntPtr TokenHandle, bool DisableAllPrivileges, ref TOKEN_PRIVILEGES NewState, int BufferLength, IntPtr PreviousState, ref int ReturnLength);

        [DllImport("kernel32.dll")]
        public static extern int GetLastError();

        [DllImport("kernel32.dll")]
        public static extern int CloseHandle(UIntPtr hObject);

        /// <summary>
        /// A 64-bit locally unique identifier split into two 32-bit halves. Field order must match
        /// the native layout for marshaling.
        /// </summary>
        public struct LUID
        {
            public int LowPart;
            public int HighPart;
        };

        public struct LUID_AND_ATTRIBUTES
        {
            public LUID pLuid;
            public int Attributes;
        }

        /// <summary>
        /// ByValArray with SizeConst 1 puts exactly one entry inline. PrivilegeCount must therefore
        /// be 1 and Privileges must hold one element. Marshal.SizeOf gives 4 + (8 + 4) = 16 bytes.
        /// </summary>
        public struct TOKEN_PRIVILEGES
        {
            public int PrivilegeCount;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1)]
            public LUID_AND_ATTRIBUTES[] Privileges;
        }

        /// <summary>
        /// Each privilege is requested on its own, so a failed backup request does not skip the
        /// restore request. Neither result is returned; they only reach the log.
        /// </summary>
        public static void SetProcessToken()
        {
                UIntPtr tokenhandle = UIntPtr.Zero;

                // 8 + 32 = 40. Adding the two works like OR because their bits do not overlap.
                // GetCurrentProcess returns a pseudo-handle, which needs no closing.
                OpenProcessToken(GetCurrentProcess(), TOKEN_QUERY + TOKEN_ADJUST_PRIVILEGES, ref tokenhandle);
                Boolean flag = SetPrivilege(tokenhandle, "SeBackupPrivilege", true);
                log.Debug("SetPrivililege SeBackupPrivilege " + flag.ToString());
                if (!flag)
                {
                    log.Error("SetPrivililege  SeBackupPrivilege Error " + GetLastError().ToString());
                }
                flag = SetPrivilege(tokenhandle, "SeRestorePrivilege", true);
                log.Debug("SetPrivililege SeRestorePrivilege " + flag.ToString());

                if (!flag)
                {
                    log.Error("SetPrivililege  SeRestorePrivilege Error " + GetLastError().ToString());
                }
                // Releases the token handle only after both adjustments have been made.
                CloseHandle(tokenhandle);
        }

        /// <summary>
        /// Returns false when the name lookup fails, when the adjustment call fails, or when the
        /// token does not hold the privilege. Passing false for bEnablePrivilege sets Attributes to
        /// 0, which disables the privilege.
        /// </summary>
        private static bool SetPrivilege(UIntPtr hToken, string lpszPrivilege, bool bEnablePrivilege)
        {
            TOKEN_PRIVILEGES tp = new TOKEN_PRIVILEGES();
            LUID luid = new LUID();

            // A null system name looks the privilege up on the local machine.
            if (!LookupPrivilegeValue(null, lpszPrivilege, ref luid))
            {
                log.Error("LookupPrivilegeValue in SetPrivilege" + GetLastError().ToString());
                return false;
            }
            tp.PrivilegeCount = 1;
            tp.Privileges = new LUID_AND_ATTRIBUTES[1];
            tp.Privileges[0] = new LUID_AND_ATTRIBUTES();
            tp.Privileges[0].pLuid = luid;

            if (bEnablePrivilege)
            {
                tp.Privileges[0].Attributes = SE_PRIVILEGE_ENABLED;
            }
            else
            {
                tp.Privileges[0].Attributes = 0;
            }
            int returnlen = 0;
            // Passing false for DisableAllPrivileges changes only the one listed privilege. A null
            // PreviousState means the old state is not returned.
            if (!AdjustTokenPrivileges(hToken, false, ref tp, Marshal.SizeOf(tp), IntPtr.Zero, ref returnlen))
            {
                log.Error("AdjustTokenPrivileges in SetPrivilege" + GetLastError().ToString());
                return false;
            }
            // AdjustTokenPrivileges also succeeds when the token lacks the privilege. In that case
            // the last error is ERROR_NOT_ALL_ASSIGNED (1300), so success has to be checked here
            // as well.
            int error = GetLastError();
            if (error == ERROR_NOT_ALL_ASSIGNED)
            {
                return false;
            }
            return true;
        }
    }
}
