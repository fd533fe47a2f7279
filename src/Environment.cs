/*
 * Gathers facts about the machine once (system and current drive, physical memory, Windows version
 * and service pack, default language, system-drive file system and free space, administrator
 * membership, and the local drives) and checks them against minimum requirements read from
 * application settings. The single instance is built lazily through UniqueInstance. Its
 * constructor runs Get_All_Environ_Info, which fills the cached fields, lists drives through
 * get_drive_info and logs a summary. CheckAll then combines the check_ methods over those stored
 * values, while the properties expose the raw values to other code.
 */
using System;
using System.IO;
using System.Text;
using System.Management;
using System.Security.Principal;

using Microsoft.Win32;
using System.Windows.Forms;
using DravaRio.Logging;
using Dravario.Win32;
using System.Collections.Generic;

namespace Dravario
{

    public class Environment
    {
        private static readonly Logger log = new Logger();
        private static Environment _UniqueInstance = null;

        /// <summary>
        /// Full 16-bit language IDs, matched exactly against the system default; they select
        /// OSLAN_CN and OSLAN_TW in Get_All_Environ_Info.
        /// </summary>
        private const int    GBK  = 0x0804;
        private const int    BIG5 = 0x0404;
        /// <summary>
        /// Compared only with the low byte of the language ID, so any ID ending in 0x09, such as
        /// 0x0409 or 0x0809, counts as English.
        /// </summary>
        private const int ANSI_MASK  = 0x09;

        /// <summary>
        /// Starts at zero and is changed only by NowDiskNumsPlus.
        /// </summary>
        private int          _NowDiskNums;
        private string       _SysDriveLetter;
        private string       _CurDriveLetter;
        private string       _CurrentPath;
        /// <summary>
        /// _TotalPhys and _AvailPhys hold whole megabytes, truncated by integer division.
        /// </summary>
        private int          _TotalPhys;
        private int          _AvailPhys;
        private string       _OsVersion;
        private string       _Os_Ver_Major;
        private string       _Os_Ver_SP;
        private OSLANGUAGE   _OsLanguage;
        /// <summary>
        /// Minimum requirements from application settings; they are compared directly with the
        /// megabyte figures, so they act as megabyte counts.
        /// </summary>
        private int          _DiskFreeSpaceRequired;
        private int          _TotalMemoryRequired;
        private int          _InitMemoryRequired;
        private string       _IniFilePath;
        private string       _FileSystem;
        private int          _DiskFreeSpace;        
        private bool         _bAdmin;
        private string       _DravarioDirectory;
        private string       _DravarioPath;
        /// <summary>
        /// Empty means not set; the DravarioSource property then falls back to the current
        /// directory.
        /// </summary>
        private string       _DravarioSource="";
        /// <summary>
        /// Keyed by bare drive letter such as "C", with no colon or backslash; filled by
        /// get_drive_info.
        /// </summary>
        private Dictionary<string, Label_Info> _DriveInfo;

        #region Business logics

        public string DravarioSource
        {
            // The fallback is read on every access, so it follows later changes of the process's
            // current directory.
            get {return _DravarioSource==""? Directory.GetCurrentDirectory(): _DravarioSource;} 
        }
        
        public void SetDravaRioSource(string DravaRioSource)
        {
            // A null or non-existent path is ignored and the previous source is kept.
            if (DravaRioSource!=null && Directory.Exists(DravaRioSource))
            {
                log.Debug("SetDravaRioSource="+DravaRioSource);
                _DravarioSource=DravaRioSource;
            }
        }

        /// <summary>
        /// Reached only through UniqueInstance. It splits the startup directory, then probes the
        /// system; any exception is logged and rethrown, so construction fails as a whole.
        /// </summary>
        Environment()
        {
            log.Debug("Environment.ctor()");
            string sourcePath = System.Environment.CurrentDirectory;
            // Assumes the path starts with a drive root, e.g. "D:\Tools\Dravario" gives "D:\" and
            // "Tools\Dravario".
            _DravarioDirectory = sourcePath.Substring(0, 3);
            _DravarioPath = sourcePath.Substring(3);
            try
            {
                Get_All_Environ_Info();
            }
            catch (Exception ex)
            {
                log.Error(ex);
                throw;
            }
        }

        void Get_All_Environ_Info()
        {
            log.Debug("Get_All_Environ_Info()");

            // Both drive values keep the trailing backslash, e.g. "C:\", the root form that
            // GetVolumeInformation, GetDiskFreeSpaceEx and check_sys_label are given.
            _SysDriveLetter = System.Environment.SystemDirectory.Substring(0,3);
            _CurDriveLetter = System.Environment.CurrentDirectory.Substring(0,3);
            _CurrentPath = System.Environment.CurrentDirectory;
            
            // A bare file name, not a full path.
            _IniFilePath = "DravarioConfig.INI";

            MEMORYSTATUS statex = new MEMORYSTATUS();
            Kernel.GlobalMemoryStatus(ref statex);
            // Bytes to whole megabytes: 2,147,483,648 / 1024 / 1024 = 2048.
            _TotalPhys = (statex.dwTotalPhys / 1024) / 1024;
            _AvailPhys = (statex.dwAvailPhys / 1024) / 1024;

            _OsVersion    = System.Environment.OSVersion.ToString(); 
            // OSVersion.ToString() has the form "Microsoft Windows NT 5.1.2600 Service Pack 3";
            // the 21-character prefix is skipped, so characters 21 to 23 give "5.1". A shorter
            // string makes Substring throw, which the constructor logs and rethrows.
            _Os_Ver_Major = _OsVersion.Substring(21, 3);

            object keyValue = null;
            // CSDVersion holds the service pack text, stored upper-cased, e.g. "SERVICE PACK 3";
            // when the value is absent GetValue returns null and the field becomes empty.
            RegistryKey rk = Registry.LocalMachine.OpenSubKey("Software\\Microsoft\\Windows NT\\CurrentVersion\\");
            keyValue = rk.GetValue("CSDVersion");
            rk.Close();
 
            if (keyValue == null)
                _Os_Ver_SP = "";
            else
                _Os_Ver_SP = keyValue.ToString().ToUpper();

            int lang = Kernel.GetSystemDefaultLangID();
            // Keeps the low 16 bits, the language ID itself; e.g. 0x0409 stays 0x0409 and is then
            // classified as English by its low byte.
            lang &= 0xffff;

            if (lang == GBK)
                _OsLanguage = OSLANGUAGE.OSLAN_CN;
            else if (lang == BIG5)
                _OsLanguage = OSLANGUAGE.OSLAN_TW;
            else if ((lang & 0xff) == ANSI_MASK)
                _OsLanguage = OSLANGUAGE.OSLAN_EN;
            else
                _OsLanguage = OSLANGUAGE.OSLAN_OTHER;


            // A missing setting yields null, which Convert.ToInt32 turns into 0, so that
            // requirement always passes; a non-numeric value throws FormatException and aborts
            // construction.
            _DiskFreeSpaceRequired = Convert.ToInt32(System.Configuration.ConfigurationManager.AppSettings["DiskFreeSpace"]);
            _TotalMemoryRequired = Convert.ToInt32(System.Configuration.ConfigurationManager.AppSettings["TotalMemory"]);
            _InitMemoryRequired = Convert.ToInt32(System.Configuration.ConfigurationManager.AppSettings["INITMemory"]);

            int volSN = 0; int maxNameLen = 0; int sysFlag = 0;
            StringBuilder volName = new StringBuilder(512);
            StringBuilder fileSystem = new StringBuilder(512);
            // Only the file system name is kept, e.g. "NTFS"; the volume name, serial number and
            // flags are not used.
            Kernel.GetVolumeInformation(_SysDriveLetter, volName, volName.Capacity, ref volSN, ref maxNameLen, ref sysFlag, fileSystem, fileSystem.Capacity);
            _FileSystem = fileSystem.ToString();

            UInt64 availToCaller = 0;
            UInt64 systemTotal = 0;

            UInt64 systemFree = 0;
            // The last value is total free bytes on the volume, not the amount available to this
            // user under quotas; it is converted to whole megabytes and cast to int.
            Kernel.GetDiskFreeSpaceEx(_SysDriveLetter, ref availToCaller, ref systemTotal, ref systemFree);
            _DiskFreeSpace = (int)(systemFree/1024/1024);


            WindowsIdentity id = WindowsIdentity.GetCurrent();
            WindowsPrincipal sp = new WindowsPrincipal(id);
            _bAdmin = sp.IsInRole(WindowsBuiltInRole.Administrator);

            // A fresh dictionary on each run, so the Add calls in get_drive_info cannot collide
            // with keys from an earlier run.
            this._DriveInfo = new Dictionary<string, Label_Info>(32);
            get_drive_info(ref _DriveInfo);

            // Runs last, after every field it prints has been assigned.
            ShowCheckedResult();
        }

        /// <summary>
        /// Only writes the gathered values to the debug log; it changes no state and can be called
        /// again after construction.
        /// </summary>
        public void ShowCheckedResult()
        {
            log.Debug("================================================");
            log.Debug("  FreeDiskSpace    : " + _DiskFreeSpace.ToString() + " MB");
            log.Debug("  FileSystem       : " + _FileSystem);
            log.Debug("  TotalPhysicalMem : " + _TotalPhys.ToString() + " MB");
            log.Debug("  AvailPhysicalMem : " + _AvailPhys.ToString() + " MB");
            log.Debug("  OsVersion        : " + _OsVersion);
            log.Debug("  Os_Ver_Major     : " + _Os_Ver_Major.ToString());
            log.Debug("  Os_Ver_SP        : " + _Os_Ver_SP.ToString());
            log.Debug("  OsLanguage       : " + _OsLanguage.ToString());
            log.Debug("  SysDriveLetter   : " + _SysDriveLetter);
            log.Debug("  IsAdmin          : " + _bAdmin.ToString());
            log.Debug("================================================");
        }

        public bool CheckAll()
        {
            // One slot per check; all eight run even after a failure so each failing check logs
            // its own message, then the results are ANDed together.
            bool[] checkResult = new bool[8];
            bool   myResult = true;
            
            // Every argument is a value cached at construction, so free memory and disk space are
            // not re-measured here.
            checkResult[0] = check_disk_space_available(_DiskFreeSpace, _DiskFreeSpaceRequired);
            checkResult[1] = check_disk_ntfs(_FileSystem);
            checkResult[2] = check_memory_total(_TotalPhys, _TotalMemoryRequired);
	        checkResult[3] = check_memory_free(_AvailPhys, _InitMemoryRequired);
	        checkResult[4] = check_os_ver(_OsVersion);
	        checkResult[5] = check_os_lang(_OsLanguage);
	        checkResult[6] = check_sys_label(_SysDriveLetter);
            checkResult[7] = check_is_admin(_bAdmin);

            for (int i = 0; i < checkResult.Length; i++)
                myResult &= checkResult[i];

            if (myResult)
                log.Debug("Everything is OK");
            else
                log.Debug("Something is Wrong");

            return myResult;
        }

        /// <summary>
        /// Equal values pass and only a strictly smaller current value fails, e.g. 500 MB free
        /// against 500 required is accepted; the two memory checks follow the same rule.
        /// </summary>
        public bool check_disk_space_available(int cur, int req) 
        {
            if(cur < req) {
		        log.Debug("硬盘空间不足");
		        return false;
	        }
            return true;
        }

        public bool check_disk_ntfs(string fmt) 
        {
	        // Case-insensitive, so "ntfs" passes and "FAT32" fails.
	        if (fmt.ToUpper() != "NTFS")
            {
		        log.Debug("系统盘不是NTFS分区格式");
		        return false;
	        }
    	    
	        return true;
        }

        public bool check_memory_total(int cur, int req) 
        {
	        if (cur < req)
            {
		        log.Debug("物理内存不足");
		        return false;
	        }
    	    
	        return true;
        }

        public bool check_memory_free(int cur, int req) 
        {
	        if (cur < req)
            {
		        log.Debug("当前可用内存不足");
		        return false;
            }
    	    
            return true;
        }

        public bool check_os_ver(string ver) 
        {
	        // Same offsets as in Get_All_Environ_Info: for "Microsoft Windows NT 5.1.2600 Service
	        // Pack 2", index 21 gives "5.1" and index 30 onward gives "Service Pack 2". The
	        // comparison is exact and case-sensitive, and a string shorter than 30 characters
	        // makes Substring throw.
	        string mainVer = ver.Substring(21, 3);
	        string spVer   = ver.Substring(30);

	        if (mainVer != "5.1" || (spVer != "Service Pack 2" && spVer != "Service Pack 3"))
            {
		        log.Debug("仅支持5.1版本即XP中的SP2和SP3版");
                return false;
	        }
                
	        return true;
        }

        public bool check_dot_net_framework(bool dot_net) { return dot_net; }

        public bool check_os_lang(OSLANGUAGE lang) 
        {
	        // Of the values Get_All_Environ_Info assigns, only OSLAN_OTHER is rejected.
	        if (lang == OSLANGUAGE.OSLAN_CN ||
                lang == OSLANGUAGE.OSLAN_TW ||
                lang == OSLANGUAGE.OSLAN_EN)
                return true;

            log.Debug("目前只支持中文简体、中文繁体、和英文");
            return false;
        }

        public bool check_sys_label(string label) 
        {
	        // Expects the trailing-backslash form, so "c:\" passes while "C:" or "D:\" fail.
	        if (label.ToUpper() != "C:\\") {
		        log.Debug("目前只支持操作系统位于C盘");
                return false;
	        }
            return true;
        }

        public bool check_run_on_sys_drive(string sys_label, string cur_label)
        {
            return false;
        }

        public bool check_is_admin(bool isAdmin) 
        {
	        if (!isAdmin)
            {
		        log.Debug("您没有管理员权限");
		        return false;
	        }
            return true;
        }

        #endregion Business logics

        #region Component Properties

        public int NowDiskNums
        {
            get { return _NowDiskNums; }
        }
        
        public void NowDiskNumsPlus()
        {
            _NowDiskNums++;
        }
        
        public string SysDriveLetter
        {
            get { return _SysDriveLetter; }
        }

        public string CurDriveLetter
        {
            get { return _CurDriveLetter; }
        }

        public string CurrentPath
        {
            get { return _CurrentPath; }
        }

        public int TotalPhys
        {
            get { return _TotalPhys; }
        }

        public int AvailPhys
        {
            get { return _AvailPhys; }
        }

        public string OsVersion
        {
            get { return _OsVersion; }
        }

        public string Os_Ver_Major
        {
            get { return _Os_Ver_Major; }
        }

        public string Os_Ver_SP
        {
            get { return _Os_Ver_SP; }
        }

        public OSLANGUAGE OsLanguage
        {
            get { return _OsLanguage; }
        }

        /// <summary>
        /// OSLAN_OTHER and any unlisted value keep the initial "en".
        /// </summary>
        public string GetLanaguageString()
        {
            string ret = "en";
            switch (_OsLanguage)
            {
                case OSLANGUAGE.OSLAN_CN:
                    {
                        ret="cn";
                        break;
                    }
                case OSLANGUAGE.OSLAN_TW:
                    {
                        ret="tw";
                        break;
                    }
                case OSLANGUAGE.OSLAN_EN:
                    {
                        ret="en";
                        break;
                    }
                case OSLANGUAGE.OSLAN_OTHER:
                default:
                    {
                        break;
                    }
            }
            return ret;
            
        }

        public int DiskFreeSpaceRequired
        {
            get { return _DiskFreeSpaceRequired; }
        }
        
        public int TotalMemoryRequired
        {
            get { return _TotalMemoryRequired; }
        }
        
        public int InitMemoryRequired
        {
            get { return _InitMemoryRequired; }
        }

        public string IniFilePath
        {
            get { return _IniFilePath; }
        }

        public string FileSystem
        {
            get { return _FileSystem; }
        }
        
        public int DiskFreeSpace
        {
            get { return _DiskFreeSpace; }
        }
                
        public bool bAdmin
        {
            get { return _bAdmin; }
        }



        /// <summary>
        /// Created on first read; if the constructor throws, the field stays null and the next read
        /// tries again.
        /// </summary>
        public static Environment UniqueInstance
        {
            get
            {
                if (_UniqueInstance == null)
                {
                    _UniqueInstance = new Environment();
                }
                return _UniqueInstance;
            }
        }


        public string DravarioDirectory
        {
            get { return _DravarioDirectory; }
        }

        public string DravarioPath
        {
            get { return _DravarioPath; }
        }

        

        /// <summary>
        /// Returns the dictionary itself, so a caller's changes are seen by every user of the
        /// instance.
        /// </summary>
        public Dictionary<string, Label_Info> DriveInfo
        {
            get { return _DriveInfo; }
        }


        /// <summary>
        /// True when the path is on the same drive as DravarioSource, comparing the first three
        /// characters case-insensitively; the path needs at least three characters.
        /// </summary>
        public bool IsMobileDisk(string path)
        {
            // Example: "e:\data\x" against source "E:\Dravario" compares "e:\" with "e:\" and
            // returns true; with no source set the current directory is used.
            string drive = path.Substring(0,3);
            
            if (drive.ToLower() == DravarioSource.Substring(0,3).ToLower())
                return true;

            return false;
        }

        #endregion Component Properties

        /// <summary>
        /// Reads the GetLogicalDrives bit mask, keeps removable, fixed and CD-ROM drives, and adds
        /// each to DriveInfo keyed by letter with its type and file system name. The three lists
        /// stay index-aligned, gaining one entry each per kept drive.
        /// </summary>
        public void get_drive_info(ref Dictionary<string, Label_Info> DriveInfo)
        {
            List<string> driveList = new List<string>(32);
            List<string> driveFormat = new List<string>(32);
            List<DRIVE_TYPE> driveType = new List<DRIVE_TYPE>(32);

            int iType;
            int driveMask = Kernel.GetLogicalDrives();
            ASCIIEncoding asciiEncoding = new ASCIIEncoding();
            byte[] asciiBytes = {65};
            StringBuilder NameBuf= new StringBuilder(64);            
            StringBuilder FileSystemBuf = new StringBuilder(64);
            int volSN=0,maxNameLen=0,sysFlag=0;

            Label_Info info = new Label_Info();
            // Bit x stands for drive letter 'A' + x, and starting at 2 skips A and B; e.g. mask
            // 0x1C sets bits 2, 3 and 4, giving C, D and E.
            for (int x = 2; x < 32; x++)
            {
                if ((driveMask & (1 << x)) != 0)
                {
                    asciiBytes[0] = (byte)(65 + x);                    
                    string DriveLetter = asciiEncoding.GetString(asciiBytes);
                    // GetDriveType is given the root form, e.g. "C:\"; drives of any other type
                    // are left out.
                    iType = Kernel.GetDriveType(DriveLetter + ":\\");

                    if (iType == (int)(DRIVE_TYPE.DRIVE_REMOVABLE) ||
                        iType == (int)(DRIVE_TYPE.DRIVE_FIXED) ||
                        iType == (int)(DRIVE_TYPE.DRIVE_CDROM))
                    {
                        driveList.Add(DriveLetter);
                        driveType.Add((DRIVE_TYPE)iType);
                        // Emptied first, so a failed query leaves no earlier drive's format behind.
                        FileSystemBuf.Length = 0;
                        // Only the file system name is recorded; the volume name, serial and flags
                        // are overwritten for each drive and not read.
                        Kernel.GetVolumeInformation(DriveLetter + ":\\", NameBuf, NameBuf.Capacity, ref volSN, ref maxNameLen, ref sysFlag, FileSystemBuf, FileSystemBuf.Capacity);
                        driveFormat.Add(FileSystemBuf.ToString());
                    }
                }
            }

            // init driveinfo
            for (int i = 0; i < driveList.Count; i++)
            {
                info.DriveType = driveType[i];
                info.Format = driveFormat[i];
                // Add throws ArgumentException if the letter is already a key, so the dictionary
                // passed in must not already hold these drives.
                DriveInfo.Add(driveList[i], info);
            }

            log.Debug("------------------------------------------------");
            foreach (string drive in DriveInfo.Keys)
            {
                log.Debug(string.Format("  {0}    {1}        {2}", drive, DriveInfo[drive].DriveType.ToString(), DriveInfo[drive].Format));
            }
            log.Debug("------------------------------------------------");
        }
    }
}
