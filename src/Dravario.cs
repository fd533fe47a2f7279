/*
 * Reads and changes the screen's resolution, refresh rate and color depth through the Win32
 * display-settings API, and loads localized message strings from a resource manager. Each
 * DisplaySetting setter first fills a DEVMODE with the current mode through GetResolution(ref dm).
 * It then overwrites the requested members, flags them in dmFields and passes the structure to
 * ChangeDisplaySettings, counting only DISP_CHANGE_SUCCESSFUL as success. The readers return
 * Resolution objects, which are height/width pairs that cannot change after construction. Resource
 * fills part of its static string fields once, in its static constructor, and GetString looks up
 * any key on demand.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Runtime.InteropServices;
using System.Windows.Forms;

using DravaRio.Logging;
using System.Resources;
using System.ServiceModel;
using System.ServiceProcess;

namespace Dravario
{
    /// <summary>
    /// Holds a height/width pair that can only be set through the constructor; note that the
    /// constructor takes height first, the reverse of SetResolution's width-then-height order.
    /// </summary>
    public class Resolution
    {
        private int _Height;
        private int _Width;
        /// <summary>
        /// 高
        /// </summary>
        public int Height
        {
            get { return _Height; }
        }

        /// <summary>
        /// 宽
        /// </summary>
        public int Width
        {
            get { return _Width; }
        }

        /// <summary>
        /// 分辨率结构
        /// </summary>
        /// <param name="height">高</param>
        /// <param name="width">宽</param>
        public Resolution(int height, int width)
        {
            _Height = height;
            _Width = width;
        }
    }
    /// <summary>
    /// Static helpers around user32 display settings; every call passes a null device name, which
    /// the Win32 API takes to mean the current display device.
    /// </summary>
    public class DisplaySetting
    {
        /// <summary>
        /// Returns a DISP_CHANGE_* code: dwFlags 0 applies the mode at once, CDS_TEST only checks
        /// whether the mode is possible, and CDS_UPDATEREGISTRY also stores it.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        static extern int ChangeDisplaySettings([In] ref DEVMODE lpDevMode, int dwFlags);

        /// <summary>
        /// iModeNum -1 (ENUM_CURRENT_SETTINGS) reads the active mode, while 0, 1, 2 and so on list
        /// the supported modes; the call returns false once the index passes the last one.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        static extern bool EnumDisplaySettings(string lpszDeviceName, int iModeNum, ref DEVMODE lpDevMode);

        /// <summary>
        /// Returns the calling thread's last Win32 error code; the setters only write it to the
        /// debug log and never branch on it.
        /// </summary>
        [DllImport("kernel32", EntryPoint = "GetLastError")]
        public static extern int GetLastError();


        /// <summary>
        /// 改变分辨率和刷新率
        /// </summary>
        /// <param name="width">宽</param>
        /// <param name="height">高</param>
        /// <param name="displayFrequency">刷新率</param>
        /// <returns>成功返回true</returns>
        public static bool SetResolution(int width, int height, int displayFrequency)
        {
            // A new Logger is created on each call and used only for this call's diagnostics.
            Logger m_logger = new Logger();

            bool ret = false;
            long RetVal = 0;
            DEVMODE dm = new DEVMODE();
            dm.dmSize = (short)Marshal.SizeOf(typeof(DEVMODE));
            // Seeding dm with the current mode means the members not overwritten below keep their
            // current values; the bool result is ignored, so on failure dm keeps only what was set
            // before.
            GetResolution(ref dm);
            dm.dmPelsWidth = width;
            dm.dmPelsHeight = height;
            dm.dmDisplayFrequency = displayFrequency;
            // Only the flagged members are requested; dmBitsPerPel is not flagged, so the color
            // depth is not part of this request.
            dm.dmFields = DM.PELSWIDTH | DM.PELSHEIGHT | DM.DISPLAYFREQUENCY;
            m_logger.Debug(string.Format("ChangeDisplaySettings  LastError = {0}", GetLastError()));
            m_logger.Debug(string.Format("ChangeDisplaySettings  LastError = {0}", GetLastError()));
            try
            {
                m_logger.Debug(string.Format("ChangeDisplaySettings  LastError = {0}", GetLastError()));
                // Flags 0 switches the mode for the running session without writing it to the
                // registry.
                RetVal = ChangeDisplaySettings(ref dm, 0);
                m_logger.Debug(string.Format("ChangeDisplaySettings  LastError = {0}", GetLastError()));
                // ret is true only when the DISP_CHANGE code says the mode was applied.
                ret = RetVal == DisplaySetting.DISP_CHANGE_SUCCESSFUL;
            }
            catch (Exception ex)
            {
                // If an exception is thrown, ret stays false and RetVal keeps whatever value it
                // held at that moment.
                m_logger.Error(ex);
            }
            m_logger.Debug(string.Format("ChangeDisplaySettings ret = {0} RetVal = {1} LastError = {2}", ret, RetVal, GetLastError()));
            return ret;
        }

        /// <summary>
        /// 改变分辨率，刷新率和颜色位数
        /// </summary>
        /// <param name="width">宽</param>
        /// <param name="height">高</param>
        /// <param name="displayFrequency">刷新率</param>
        /// <param name="bitsPerPel">颜色位数</param>
        /// <returns>成功返回true</returns>
        public static bool SetResolution(int width, int height, int displayFrequency, int bitsPerPel)
        {
            // Unlike the other two overloads, this one neither logs nor catches, so exceptions
            // reach the caller.
            bool ret = false;
            long RetVal = 0;
            DEVMODE dm = new DEVMODE();
            dm.dmSize = (short)Marshal.SizeOf(typeof(DEVMODE));
            GetResolution(ref dm);
            dm.dmPelsWidth = width;
            dm.dmPelsHeight = height;
            dm.dmDisplayFrequency = displayFrequency;
            dm.dmBitsPerPel = bitsPerPel;
            // All four members are flagged, so width, height, refresh rate and color depth are all
            // requested together.
            dm.dmFields = DM.PELSWIDTH | DM.PELSHEIGHT | DM.DISPLAYFREQUENCY | DM.BITSPERPEL;
            // CDS_TEST asks whether the mode is supported without switching. For example, a
            // 1024x768, 75 Hz, 32-bit request that the driver cannot do returns a non-zero code,
            // and the screen is left untouched.
            RetVal = ChangeDisplaySettings(ref dm, DisplaySetting.CDS_TEST);
            if (RetVal == DisplaySetting.DISP_CHANGE_SUCCESSFUL)
            {
                // The real switch runs only after the test has passed, and ret reflects its own
                // return code.
                RetVal = ChangeDisplaySettings(ref dm, 0);
                ret = RetVal == DisplaySetting.DISP_CHANGE_SUCCESSFUL;
            }

            // ret is false either when the test was refused or when the real switch returned a
            // code other than success.
            return ret;
        }

        /// <summary>
        /// 修改分辨率
        /// </summary>
        /// <param name="width">宽</param>
        /// <param name="height">高</param>
        /// <returns>成功返回true</returns>
        public static bool SetResolution(int width, int height)
        {
            // Same flow as the three-argument overload, minus the refresh rate.
            Logger m_logger=new Logger();

            bool ret = false;
            long RetVal = 0;
            DEVMODE dm = new DEVMODE();
            dm.dmSize = (short)Marshal.SizeOf(typeof(DEVMODE));
            GetResolution(ref dm);
            dm.dmPelsWidth = width;
            dm.dmPelsHeight = height;
            // Only width and height are flagged, so the refresh rate and depth copied from the
            // current mode are not requested.
            dm.dmFields = DM.PELSWIDTH | DM.PELSHEIGHT;
            m_logger.Debug(string.Format("ChangeDisplaySettings  LastError = {0}", GetLastError()));
            m_logger.Debug(string.Format("ChangeDisplaySettings  LastError = {0}", GetLastError()));
            try
            {
                m_logger.Debug(string.Format("ChangeDisplaySettings  LastError = {0}", GetLastError()));
                RetVal = ChangeDisplaySettings(ref dm, 0);
                m_logger.Debug(string.Format("ChangeDisplaySettings  LastError = {0}", GetLastError()));
                ret = RetVal == DisplaySetting.DISP_CHANGE_SUCCESSFUL;
            }
            catch (Exception ex)
            {
                m_logger.Error(ex);
            }
            m_logger.Debug(string.Format("ChangeDisplaySettings ret = {0} RetVal = {1} LastError = {2}", ret, RetVal, GetLastError()));
            return ret;
        }

        /// <summary>
        /// 获取分辨率
        /// </summary>
        /// <returns>当前分辨率结构</returns>
        public static Resolution GetResolution()
        {
            DEVMODE dm = new DEVMODE();
            dm.dmSize = (short)Marshal.SizeOf(typeof(DEVMODE));
            // The return value is ignored; if the call fails, the returned Resolution holds
            // whatever dm contained before the call.
            EnumDisplaySettings(null, -1, ref dm);
            // The arguments are in height-then-width order to match the Resolution constructor.
            return new Resolution(dm.dmPelsHeight, dm.dmPelsWidth);
        }

        /// <summary>
        /// 获取分辨率
        /// </summary>
        /// <param name="dm">DEVMODE结构</param>
        /// <returns>成功返回True</returns>
        public static bool GetResolution(ref DEVMODE dm)
        {
            // dmSize is reset here because the API reads it to tell which DEVMODE layout the
            // caller passed, and a caller's dm may not have it set.
            dm.dmSize = (short)Marshal.SizeOf(typeof(DEVMODE));
            return EnumDisplaySettings(null, -1, ref dm);
        }

        /// <summary>
        /// 获取所有分辨率
        /// </summary>
        /// <returns>分辨率结构的列表,使用foreach遍历</returns>
        public static List<Resolution> GetAllResolution()
        {
            List<Resolution> ret = new List<Resolution>();
            DEVMODE dm = new DEVMODE();
            dm.dmSize = (short)Marshal.SizeOf(typeof(DEVMODE));
            // The same dm is reused at each index, and the loop stops at the first index where
            // EnumDisplaySettings returns false; if index 0 already fails, the list is empty.
            for (int i = 0; EnumDisplaySettings(null, i, ref dm); i++)
            {
                // Modes that differ only in refresh rate or depth give equal entries: 1024x768 at
                // 60 Hz and at 75 Hz adds two identical Resolution objects.
                ret.Add(new Resolution(dm.dmPelsHeight, dm.dmPelsWidth));
            }
            return ret;
        }

        /// <summary>
        /// Standard Win32 values for the ChangeDisplaySettings flags and return codes used above.
        /// </summary>
        public const int CDS_UPDATEREGISTRY = 1;
        public const int CDS_TEST = 0x00000002;
        public const int DISP_CHANGE_SUCCESSFUL = 0;
        /// <summary>
        /// Means a restart is needed before the mode takes effect; the setters count it as failure,
        /// since only DISP_CHANGE_SUCCESSFUL sets ret.
        /// </summary>
        public const int DISP_CHANGE_RESTART = 1;
        public const int DISP_CHANGE_FAILED = -1;
    }

    /// <summary>
    /// Exposes localized UI and message strings as static fields, plus a lookup by key.
    /// </summary>
    public class Resource
    {
        /// <summary>
        /// ResourceManager(typeof(Resource)) looks for resources named after this type's full name
        /// in its assembly, and each GetString(key) picks the current UI culture.
        /// </summary>
        private static System.Resources.ResourceManager res = 
            new ResourceManager(typeof(Resource));

        /// <summary>
        /// Public static fields that any code can overwrite; those not assigned in set_all_strings
        /// start as null.
        /// </summary>
        public static string msg_welcome_to_test_multi_language;
        public static string DravaRio;

        public static string init_msg_only_one_dravario_run;
        public static string init_msg_only_xp_sp2_sp3;
        public static string init_msg_only_lang_en_cn_tw;
        public static string init_msg_os_locate_on_c;
        public static string init_msg_sys_disk_space_not_enough;
        public static string init_msg_physical_mem_not_enough;
        public static string init_msg_init_mem_not_enough;
        public static string init_msg_admin_role_needed;
        public static string init_msg_sys_drv_ntfs_needed;
        public static string init_msg_virtual_thread_start_fail;
        public static string init_msg_virtual_file_system_fail;
        public static string init_msg_register_success;
        public static string init_msg_register_fail;
        public static string init_msg_register_firstly_ok;
        public static string init_msg_register_bad_sn;
        public static string init_msg_register_again_ok;
        public static string init_msg_register_used_by_others;
        public static string init_msg_register_get_sn_failed;
        public static string init_msg_invalid_sn;
        public static string init_msg_input_entire_regcode;

        public static string backup_msg_query_whether_to_exit;
        public static string backup_msg_need_to_start_dravario;
        public static string backup_msg_no_selected;
        public static string backup_msg_no_password_file_found;
        public static string backup_msg_choose_backup_path;
        public static string backup_msg_selected_path_invalid;
        public static string backup_msg_password_mismatch;
        public static string backup_msg_select_directory;
        public static string backup_msg_backup_ok;
        public static string backup_msg_restore_ok;
        public static string backup_msg_map_path_not_exist;
        public static string backup_msg_backup_fail;//10029=备份失败
        public static string backup_msg_restore_fail;//10030=还原失败
        public static string backup_msg_do_politely_when_backup;//10031=正在备份，请稍后……
        public static string backup_msg_do_politely_when_restore;//10032=正在还原，请稍后……

        public static string closeVE_msg_query_close_ve;

        public static string openVE_msg_noEnoughResurce_CreateDeskTop;

        public static string storeMgr_msg_need_restart_dravario;

        public static string update_msg_download_ok_query_update;
        public static string update_msg_update_ok_query_restart;

        public static string msg_addNewVE_name_null;
        public static string msg_addNewVE_name_format;
        public static string msg_addNewVE_name_length;
        public static string msg_addNewVE_pass_length;
        public static string msg_addNewVE_pass_same;
        public static string msg_addNewVE_pass_null;
        public static string msg_addNewVE_caption_length;
        public static string msg_addNewVE_path_null;
        public static string msg_addNewVE_path_foot;

        public static string msg_addNewVE_path_empty;
        public static string msg_addNewVE_path_exist;
        public static string msg_addNewVE_add_success;
        public static string msg_addNewVE_add_failed;

        public static string msg_changePassword_success;
        public static string msg_changePassword_failed;
        public static string msg_changePassword_wrong;

        public static string msg_loadVE_load_success;
        public static string msg_loadVE_load_failed;
        public static string msg_loadVE_load_null;

        public static string msg_path_Wrong;

        public static string msg_mainForm_noAdd;
        public static string msg_mainForm_noLoad;

        public static string msg_password_wrong;//密码错误请重新输入

        public static string msg_topForm_reset;//重置
        public static string msg_topForm_exit;//退出
        public static string msg_topForm_first;
        public static string msg_topForm_end;
        public static string msg_topForm_close;//10036 =关闭Dravario虚拟环境吗？

        public static string msg_VE_default;//默认的
        public static string msg_VE_double;//重复
        public static string msg_VE_delete;//删除
        public static string msg_VE_close;//卸载
        public static string msg_VE_init;//初始化
        public static string msg_VE_open;//打开

        public static string UI_VEForm_Disk;//磁盘
        public static string UI_MainForm_AddNew;//添加新环境
        public static string UI_MainForm_NetWork;//网络升级
        public static string UI_MainForm_Local;//本地升级
        public static string UI_MainForm_ShareFolder;//共享目录
        public static string UI_MainForm_Exit;//退出
        public static string UI_MainForm_Min;//最小化
        public static string UI_MainForm_Load;//挂载
        public static string UI_TopForm_Close;//关闭
        public static string UI_TopForm_Locked;//已锁定
        public static string UI_TopForm_NoLock;//未锁定
        public static string UI_TopForm_Reset;//重置
        public static string UI_TopForm_Main;//主菜单
        public static string UI_TopForm_Up;//向上
        public static string UI_TopForm_Down;//向下
        public static string UI_TopForm_Local;//本地环境
        public static string UI_VEForm_Init;//初始化
        public static string UI_VEForm_Deleted;//是否要删除
        public static string UI_VEForm_EditName;//编辑名字
        public static string UI_VEForm_Del;//删除
        public static string UI_VEForm_Close;//关闭
        public static string UI_VEForm_Initialization;//初始化
        public static string UI_VEForm_ChangePass;//重置密码
        public static string UI_VEForm_Default;//默认
        public static string UI_entertainment;//Entertainment 
        public static string UI_office;//Office
        public static string VersionNumber;
        public static string Built;
        public static string UI_About_Register;         //注册
        public static string UI_Restart_DravaRio;
        public static string msg_Activate_BindingDriver; //500=正在激活绑定驱动,请不要关闭软件
        public static string imdisk_msg_wrong_BuildVHD;
        public static string imdisk_msg_OK_BuildVHD;
        public static string imdisk_msg_OK_Unload;
        public static string imdisk_msg_wrong_Unload;
        public static string imdisk_msg_NoLoad_Service;
        public static string imdisk_msg_NoSelect_DirverLetter;
        public static string imdisk_msg_SureCreate_VHD;
        public static string imdisk_msg_NOFile;
        public static string imdisk_msg_NOFolder;
        public static string imdisk_msg_OK_Load;
        public static string imdisk_msg_NoSelectDelete_Info;
        public static string imdisk_msg_SureDelete_VHD;
        public static string imdisk_msg_OK_LoadFolder;
        public static string imdisk_msg_disk_space_not_enough;
        public static string imdisk_msg_SureUnload_VHD;
        public static string imdisk_State_VHD_UsAble;
        public static string imdisk_State_VHD_DisAble;
        public static string imdisk_Type_HardDisk;
        public static string imdisk_Type_ISO;
        public static string imdisk_Type_Folder;
        public static string imdisk_Type_UnKnow;


        /// <summary>
        /// A missing key makes ResourceManager.GetString return null, which is passed through as
        /// null, while any exception, such as a missing resource set, is turned into an empty
        /// string.
        /// </summary>
        public static string GetString(string key)
        {
            try
            {
                return Resource.res.GetString(key);
            }
            catch
            {
                return string.Empty;
            }
        }
        /// <summary>
        /// Runs once before the first use of any static member, and after the res initializer, so
        /// res is ready when set_all_strings reads from it.
        /// </summary>
        static Resource()
        {
            set_all_strings();
        }

        /// <summary>
        /// All lookups share one try block, so the first failing lookup skips every later
        /// assignment while keeping the earlier ones; since it is public, calling it again after
        /// changing the UI culture reloads these fields in that language.
        /// </summary>
        public static void set_all_strings()
        {
            try
            {
                // A key missing from the resources leaves the field null rather than empty.
                msg_welcome_to_test_multi_language = Resource.res.GetString("msg_welcome_to_test_multi_language");
                
                init_msg_only_one_dravario_run = Resource.res.GetString("init_msg_only_one_dravario_run");
                init_msg_only_xp_sp2_sp3 = Resource.res.GetString("init_msg_only_xp_sp2_sp3");
                init_msg_only_lang_en_cn_tw = Resource.res.GetString("init_msg_only_lang_en_cn_tw");
                init_msg_os_locate_on_c = Resource.res.GetString("init_msg_os_locate_on_c");
                init_msg_sys_disk_space_not_enough = Resource.res.GetString("init_msg_sys_disk_space_not_enough");
                init_msg_physical_mem_not_enough = Resource.res.GetString("init_msg_physical_mem_not_enough");
                init_msg_init_mem_not_enough = Resource.res.GetString("init_msg_init_mem_not_enough");

                init_msg_admin_role_needed = Resource.res.GetString("init_msg_admin_role_needed");
                init_msg_sys_drv_ntfs_needed = Resource.res.GetString("init_msg_sys_drv_ntfs_needed");
                init_msg_virtual_thread_start_fail = Resource.res.GetString("init_msg_virtual_thread_start_fail");
                init_msg_virtual_file_system_fail = Resource.res.GetString("init_msg_virtual_file_system_fail");

                // The backup messages are loaded last, so any failure in the earlier lookups
                // leaves them all at their previous values.
                backup_msg_query_whether_to_exit = Resource.res.GetString("backup_msg_query_whether_to_exit");
                backup_msg_need_to_start_dravario = Resource.res.GetString("backup_msg_need_to_start_dravario");
                backup_msg_no_selected = Resource.res.GetString("backup_msg_no_selected");
                backup_msg_no_password_file_found = Resource.res.GetString("backup_msg_no_password_file_found");
                backup_msg_choose_backup_path = Resource.res.GetString("backup_msg_choose_backup_path");
                backup_msg_selected_path_invalid = Resource.res.GetString("backup_msg_selected_path_invalid");
                backup_msg_password_mismatch = Resource.res.GetString("backup_msg_password_mismatch");
                backup_msg_select_directory = Resource.res.GetString("backup_msg_select_directory");
            }
            catch
            {
            }
        }
    }


}
