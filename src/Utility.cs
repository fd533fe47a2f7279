/*
 * Collects static Windows helpers. One group starts processes, either directly or by passing a
 * command line through the RunProcess environment variable to VosLocalPro.exe and RunProcess.exe
 * on a named desktop; it also deletes junctions and files through native exports, copies trees
 * with xcopy and writes desktop.ini files. A second group describes virtual disks: it maps image
 * extensions to file-system, drive and image types, checks that each image or folder exists, and
 * hands out substitute drive letters from a fixed priority order that skips letters already in
 * use. A third group finds the physical disk holding the DravarioSource directory, through a
 * native disk-number lookup, and reads its serial from WMI. Shared state is small: one static
 * logger, a letter-to-index table filled on first use, and the AppExit event. The RunProcess
 * variable is process-wide, so each launcher sets it just before starting the helper and removes
 * it afterwards.
 */
using System;
using System.Threading;
using System.IO;
using System.Text;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Diagnostics;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Imaging;
using System.ServiceProcess;
using System.Management;

using DravaRio.Logging;
using Dravario.Win32;

namespace Dravario
{
    /// <summary>
    /// Every member is static, so callers use the class directly and there is no per-instance
    /// state; the only shared state is the static fields below.
    /// </summary>
    public class Utility
    {
        /// <summary>
        /// Resolves to cmd.exe inside the Windows system folder reported by the framework, so the
        /// path does not depend on the current directory or on PATH.
        /// </summary>
        public static readonly string CmdPath = 
            System.IO.Path.Combine(
                System.Environment.GetFolderPath(System.Environment.SpecialFolder.System),
                "cmd.exe");

        /// <summary>
        /// One logger is shared by all methods; the WMI serial lookup logs through the static
        /// Logger methods instead.
        /// </summary>
        private static readonly Logger log = new Logger();
        /// <summary>
        /// Maps a drive letter to its zero-based index. The capacity of 32 only presizes the
        /// dictionary. GetCurrentDriveNum fills it on first use and reuses it after that.
        /// </summary>
        private static readonly Dictionary<char, int> drives = new Dictionary<char, int>(32);

        /// <summary>
        /// An auto-reset event that starts unsignaled: each Set releases a single waiter, and the
        /// event then returns to unsignaled by itself.
        /// </summary>
        public static readonly AutoResetEvent AppExit = new AutoResetEvent(false);
        /// <summary>
        /// The control code GetdiskAndPartitionNumber sends to a volume handle to get back a
        /// STORAGE_DEVICE_NUMBER (disk number and partition number).
        /// </summary>
        const int IOCTL_STORAGE_GET_DEVICE_NUMBER = 0x002D1080;

        /// <summary>
        /// The native junction and delete exports return an int status, and the public wrappers
        /// below return it unchanged. Strings are marshaled as UTF-16 pointers under the cdecl
        /// convention.
        /// </summary>
        [DllImport("dravario_util.dll", EntryPoint = "CreateJunction", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
        private static extern
            int _CreateJunction([MarshalAs(UnmanagedType.LPWStr)] string src,
                   [MarshalAs(UnmanagedType.LPWStr)] string dst);
        [DllImport("dravario_util.dll", EntryPoint = "DeleteJunction", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
        private static extern
            int _DeleteJunction([MarshalAs(UnmanagedType.LPWStr)] string tar);
        [DllImport("dravario_util.dll", EntryPoint = "MyDeleteFile", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
        private static extern
            int _MyDeleteFile([MarshalAs(UnmanagedType.LPWStr)] string tar);

        /// <summary>
        /// The three StringBuilders are passed as writable buffers, so the native code fills them
        /// in place and each one's capacity sets how much it may write.
        /// </summary>
        [DllImport("dravario_util.dll", EntryPoint = "GetUSBPIDVID", SetLastError = true)]
        private static extern int _GetUSBPIDVID(StringBuilder driveLetter, StringBuilder PID, StringBuilder VID);

        [DllImport("dravario_util.dll", EntryPoint = "GetExplorerID", SetLastError = true)]
        private static extern int _GetExplorerID(IntPtr hDesktop);

        /// <summary>
        /// Fills the two ref values with the disk and partition numbers of a drive letter. Both WMI
        /// serial lookups ignore the bool result, so on failure the numbers stay as the caller set
        /// them.
        /// </summary>
        [DllImport("diskid32.dll", EntryPoint = "GetDiskAndPartitionNumbers", CallingConvention = CallingConvention.Cdecl)]
        public static extern bool GetDiskAndPartitionNumbers(char driveLetter,
            ref int diskNumberPtr,
            ref int partitionNumberPtr);

        /// <summary>
        /// The handle comes back as an int. GetdiskAndPartitionNumber treats -1 as the failure
        /// value and returns early on it.
        /// </summary>
        [DllImport("kernel32", EntryPoint = "CreateFile")]
        public static extern int CreateFile(
            string lpFileName,
            int dwDesiredAccess,
            int dwShareMode,
            IntPtr lpSecurityAttributes,
            int dwCreationDisposition,
            int dwFlagsAndAttributes,
            IntPtr hTemplateFile
            );

        /// <summary>
        /// Returns nonzero on success. The result lands in the caller's unmanaged output buffer,
        /// and lpBytesReturned receives its size.
        /// </summary>
        [DllImport("kernel32", EntryPoint = "DeviceIoControl")]
        public static extern int DeviceIoControl(
            IntPtr hDevice,
            int dwIoControlCode,
            IntPtr lpInBuffer,
            int nInBufferSize,
            IntPtr lpOutBuffer,
            int nOutBufferSize,
            ref int lpBytesReturned,
            IntPtr lpOverlapped
            );

        [DllImport("kernel32", EntryPoint = "CloseHandle")]
        public static extern int CloseHandle(IntPtr hObject);


        /// <summary>
        /// Starts a process from a ProcessStartInfo and returns the Process object so callers can
        /// wait on it or close it. Null arguments or a null workDirectory leave the framework
        /// defaults in place.
        /// </summary>
        public static Process CreateProcess(string commandline, string arguments, string workDirectory, bool Hide)
        {
            log.DebugFormat("CreateProcess({0:S},{1:S},{2:S},{3:S})", commandline, arguments, workDirectory, Hide);
            ProcessStartInfo psi = new ProcessStartInfo();
            psi.FileName = commandline;

            if (arguments != null)
            {
                psi.Arguments = arguments;
            }

            if (workDirectory != null)
            {
                psi.WorkingDirectory = workDirectory;
            }

            // CreateNoWindow only takes effect when UseShellExecute is false, so both must be set
            // for a hidden launch; when Hide is false, shell execution keeps its framework
            // default.
            if (Hide)
            {
                psi.UseShellExecute = false;
                psi.CreateNoWindow = true;
            }

            return Process.Start(psi);
        }

        /// <summary>
        /// Returns true when this process's own session appears in the enumeration under a station
        /// name other than "console" (compared in lower case), for example a remote session. It
        /// returns false when the session is the console or is not listed at all.
        /// </summary>
        public static bool CheckTheWTS()
        {
            Dravario.Win32.WTS.WTS_SESSION_INFO[] infos = Win32.WTS.SessionEnumeration();

            /* the active session not equal console */
            for (int i = 0; i < infos.Length; i++)
            {
                // The session id is read again on every iteration; the first matching non-console
                // entry ends the search.
                if (((infos[i].SessionID == System.Diagnostics.Process.GetCurrentProcess().SessionId) && (infos[i].pWinStationName.ToLower() != "console")))
                {
                    return true;
                }
            }

            return false;
        }


        /// <summary>
        /// 创建一个关闭虚拟机的ini文件  此函数已经过时
        /// </summary>
        /// <returns></returns>
        public static int CreateCloseIni()
        {
            // Writes three lines as UTF-16: the "[boot]" header, a "param=" line pointing at
            // CloseVE.exe in the bin directory, and an empty line. Any exception, such as a
            // missing vos directory, maps to -1; success returns 0.
            try
            {
                string IniName = @"processname.ini";
                string IniPath = System.IO.Path.Combine(DravaRioDir.GetDravaRioDir("vos"), IniName);
                string section = "[boot]";
                string key1 = "param=" + System.IO.Path.Combine(DravaRioDir.GetDravaRioDir("bin"), "CloseVE.exe");
                string key2 = "";
                string[] SetIni = { section, key1, key2 };
                System.IO.File.WriteAllLines(IniPath, SetIni, System.Text.Encoding.Unicode);
            }
            catch (System.Exception)
            {
                return -1;
            }
            return 0;
        }

        public static int GetExplorerID(IntPtr hDesktop)
        {
            return _GetExplorerID(hDesktop);
        }
        /// <summary>
        /// CreateJunction, DeleteJunction and MyDeleteFile pass their strings straight to the
        /// native exports and return the native status without interpreting it.
        /// </summary>
        public static int CreateJunction(string src, string dst)
        {
            return _CreateJunction(src, dst);
        }

        public static int DeleteJunction(string tar)
        {
            return _DeleteJunction(tar);
        }

        public static int MyDeleteFile(string tar)
        {
            return _MyDeleteFile(tar);
        }

        public static int GetUSBPIDVID(StringBuilder driveLetter, StringBuilder PID, StringBuilder VID)
        {
            return _GetUSBPIDVID(driveLetter, PID, VID);
        }
		/// <summary>
		/// Captures the full primary screen at its own resolution and then stretches it into a
		/// width-by-height bitmap, so the aspect ratio is not kept (1920x1080 saved at 320x240 is
		/// squeezed horizontally). Only errors from saving are caught and logged; the method
		/// returns 0 even when the save fails.
		/// </summary>
		public static int CaptureScreen(String filename, int width, int height)
        {
            // http://stackoverflow.com/questions/1163761/capture-screenshot-of-active-window-or-desktop-programmatically-with-c
            Rectangle bounds = Screen.PrimaryScreen.Bounds;
            using (Bitmap bitmap = new Bitmap(bounds.Width, bounds.Height))
            {
                using (Graphics g = Graphics.FromImage(bitmap))
                {
                    // The copy starts at the primary screen's top-left corner, which is (0,0) in
                    // screen coordinates, and covers exactly its bounds.
                    g.CopyFromScreen(0, 0, 0, 0, bounds.Size);
                }
                // The Bitmap(Image, width, height) constructor does the scaling. Both bitmaps are
                // disposed by the using blocks whether or not the save succeeds.
                using (Bitmap bitmap2 = new Bitmap(bitmap, width, height))
                {
                    try
                    {
                        bitmap2.Save(filename, ImageFormat.Jpeg);
                    }
                    catch (Exception e)
                    {
                        log.Error(e);
                    }
                }
            }
            return 0;
        }

        /// <summary>
        /// Removes every double quote so the format strings in CopyFiles can wrap the path in
        /// exactly one pair. For example, "C:\a b" with quotes becomes C:\a b and is then re-quoted
        /// as "C:\a b". Null passes through as null.
        /// </summary>
        private static string StripQuotes(string value)
        {
            return value == null ? null : value.Replace("\"", "");
        }

        /// <summary>
        /// Copies a tree with xcopy and blocks until xcopy exits, with no timeout. When filterFiles
        /// has entries they are written to filter.txt and passed with /exclude, and the file is
        /// deleted afterwards.
        /// </summary>
        public static void CopyFiles(string source, string target, ArrayList filterFiles, bool isCoverage)
        {
            // 执行xcopy命令复制目标Virtual机下的C托管盘
            bool isExcludeFromList = false;
            // A relative name, so the file is created in this process's current directory. xcopy
            // is started with an empty working directory, so it inherits that same directory and
            // finds filter.txt there.
            string filterFile = "filter.txt";

            // The switches: /i treats the target as a directory, /e copies subdirectories
            // including empty ones, /q is quiet, /R overwrites read-only files, /h includes hidden
            // and system files, /C continues past errors, and /D copies only newer files. The
            // coverage form adds /y to overwrite without asking.
            string strFormatCoverage = "\"{0}\" \"{1}\" /i /e /q /y /R /h /C /D ";
            // Same switches, but /-y makes xcopy prompt before overwriting; because the window is
            // hidden, no one can see the prompt.
            string strFormatUncoverage = "\"{0}\" \"{1}\" /i /e /q /-y /R /H /C /D ";
            // xcopy treats each line of the exclude file as text to match against source paths,
            // not as a regular expression.
            string strCommandlineCoverage = "/exclude:filter.txt";

            /*initial*/
            string strCommandline = "xcopy";
            //create the excluded file from internal list
            if (filterFiles.Count > 0)
            {
                isExcludeFromList = true;

                // The StreamWriter overwrites any existing filter.txt, so only the current list is
                // excluded.
                StreamWriter sw = new StreamWriter(filterFile);
                foreach (string regexp in filterFiles)
                {
                    sw.WriteLine(regexp);
                }
                sw.Close();
            }

            if (!isExcludeFromList)
            {
                // Without a list, a single space is appended instead of the /exclude switch, so
                // the command line still parses.
                strCommandlineCoverage = " ";
            }


            if (isCoverage)
            {
                string arg = string.Format(strFormatCoverage, StripQuotes(source), StripQuotes(target));
                Process proc = CreateProcess(strCommandline, arg + strCommandlineCoverage, "", true);
                proc.WaitForExit();
            }
            else
            {
                string arg = string.Format(strFormatUncoverage, StripQuotes(source), StripQuotes(target));
                Process proc = CreateProcess(strCommandline, arg + strCommandlineCoverage, "", true);
                proc.WaitForExit();
            }
            // This runs whether or not a list was written this time, so a filter.txt already
            // present in the current directory is removed too.
            if (File.Exists(filterFile))
            {
                // delete the excluded file
                File.Delete(filterFile);
            }
        }



        /// <summary>
        /// Logs the name, then calls the native delete; the native status is discarded, so callers
        /// cannot tell whether the delete succeeded.
        /// </summary>
        public static void DeleteFile(string FileName)
        {
            log.DebugFormat("DeleteFile({0:S})", FileName);
            MyDeleteFile(FileName);
        }

        /// <summary>
        /// 根据传入的文件路径返回路径下所有的目录
        /// </summary>
        /// <param name="dir"></param>
        /// <param name="dir_name_list"></param>
        private static void get_all_dirs(DirectoryInfo dir, ref List<string> dir_name_list, bool attr)
        {
            //路径名为paba的子目录
            DirectoryInfo[] dirs = null;
            // Walks the tree in two passes per level: first it adds all direct children, then it
            // recurses into each one. For a root with children a and b, the list reads a, b, then
            // a's subtree, then b's subtree. When attr is true, only reparse points are added.
            try
            {
                // A directory that cannot be listed, for example because access is denied, is
                // treated as having no children, so one failure does not stop the rest of the
                // walk.
                dirs = dir.GetDirectories();
            }
            catch
            {
                dirs = new DirectoryInfo[0];
            }

            foreach (DirectoryInfo di in dirs)
            {
                bool isJunction = (di.Attributes & FileAttributes.ReparsePoint) == FileAttributes.ReparsePoint;
                // attr true adds only reparse points (junctions); attr false adds every
                // subdirectory.
                if ((attr && isJunction != false) || (!attr))
                    dir_name_list.Add(di.FullName);
            }
            // Children are listed before their subtrees are walked. Directories named "share" (any
            // case) and junctions are still listed but never descended into, so the walk stays
            // inside the tree.
            foreach (DirectoryInfo di in dirs)
            {
                if (di.Name.ToLower() != "share" && (di.Attributes & FileAttributes.ReparsePoint) == 0)
                    get_all_dirs(di, ref dir_name_list,attr);
            }
        }

        /// <summary>
        /// Returns -1 when dir_path does not exist. Otherwise it deletes every junction found under
        /// it and returns the bitwise OR of all native results. The result is 0 only if each delete
        /// returned 0, and it is also 0 when no junction is found.
        /// </summary>
        public static int ClearAllJunctions(string dir_path)
        {
            int iRet = -1;
            int ret = 0;
            if (!Directory.Exists(dir_path))
            {
                return iRet;
            }

            DirectoryInfo dir = new DirectoryInfo(dir_path);

            // Filled only with junction paths, because get_all_dirs is called with attr set to
            // true.
            List<string> dir_name_list = new List<string>();

            //调用查看所有paba目录下的子目录的函数
            get_all_dirs(dir, ref dir_name_list, true);
            //目录名逆序
            dir_name_list.Reverse();
            // Reversing the list means junctions found later in the walk (those lower in the tree)
            // are deleted before the ones listed earlier.
            int i = 0;
            int rc = 0;

            for (; i < dir_name_list.Count; i++)
            {
                rc = DeleteJunction(dir_name_list[i]);
                log.DebugFormat("DeleteJunction({0}) returns {1}", dir_name_list[i], rc.ToString());
                // OR-ing the codes keeps any nonzero bit. For example, results 0, 2 and 0 give 2.
                ret |= rc;
            }
            // Since -1 has all bits set, the AND leaves ret unchanged, so the method returns the
            // combined code as it is.
            iRet &= ret;
            return iRet;
        }

        

        /// <summary>
        /// Returns the size of the virtual screen, which spans all monitors, packed into a Point: X
        /// holds the width and Y the height, not a position.
        /// </summary>
        public static Point GetScreen()
        {
            Point point = new Point();
            Rectangle rectFull = SystemInformation.VirtualScreen;
            point.X = rectFull.Width;
            point.Y = rectFull.Height;
            return point;
        }

        /// <summary>
        /// Divides width by height over the whole virtual screen. 1920x1080 gives about 1.78
        /// (true), 1280x1024 gives 1.25 (false), and two 1280x1024 monitors side by side give
        /// 2560/1024 = 2.5 (true).
        /// </summary>
        public static bool IsWidescreen()
        {
            Point point = GetScreen();
            float nAspectRatio = (float)point.X / point.Y;
            if (nAspectRatio > 1.5)
            {
                return true;
            }
            return false;

        }
        /// <summary>
        /// 直接更改文件夹的图标，注意网上的更改方式是错误的．
        /// 正确的更改方式是将desktop.ini写到文件夹中．也就是IconInTargetPath中对应的path中．
        /// </summary>
        /// <param name="FilePath" : 更改目标的path></param>
        /// <param name="IconInTargetPath" ： 更改目标中desktop.ini创建的path></param>
        /// <param name="IconFile"></param>
        /// <param name="IconIndex"></param>
        public static void ChangeDriverICON(string FilePath, string IconIniPath, string IconFile, int IconIndex)
        {
            // Creates the target folder if needed, marks it System, and writes desktop.ini into
            // IconIniPath rather than into FilePath. IconIniPath itself is not created here.
            if (!Directory.Exists(FilePath))
            {
                Directory.CreateDirectory(FilePath);
            }

            string FileName = Path.Combine(IconIniPath, "desktop.ini");
            // SetAttributes replaces the folder's existing attributes (such as ReadOnly or Hidden)
            // with System alone.
            File.SetAttributes(FilePath, FileAttributes.System);
            if (File.Exists(FileName))
            {
                // An earlier desktop.ini is left ReadOnly, Hidden and System by this method, and
                // File.Delete fails on a read-only file, so its attributes are cleared first.
                File.SetAttributes(FileName, FileAttributes.Normal);
                File.Delete(FileName);
            }
            string IniContent = "[.ShellClassInfo]\r\n" + "IconFile=" + IconFile + "\r\n" + "IconIndex=" + IconIndex.ToString();
            // The writer opens in append mode, but the old file has just been deleted, so the file
            // ends up holding only the new content. The text is written in the writer's default
            // UTF-8 encoding.
            StreamWriter sw = new StreamWriter(FileName, true);
            sw.Write(IniContent);
            sw.Close();
            // ReadOnly, Hidden and System together keep the file out of normal folder views and
            // stop it from being edited by accident.
            File.SetAttributes(FileName, FileAttributes.ReadOnly | FileAttributes.Hidden | FileAttributes.System);
        }

        /// <summary>
        /// Same sequence as ChangeDriverICON, but desktop.ini is written inside FilePath itself,
        /// the same folder that is marked System.
        /// </summary>
        public static void ChangeICON(string FilePath, string IconFile, int IconIndex)
        {
            if (!Directory.Exists(FilePath))
            {
                Directory.CreateDirectory(FilePath);
            }

            string FileName = Path.Combine(FilePath, "desktop.ini");
            // The folder's attributes are replaced with System alone before desktop.ini is
            // written.
            File.SetAttributes(FilePath, FileAttributes.System);
            if (File.Exists(FileName))
            {
                // Clearing the attributes first lets File.Delete remove the read-only ini left by
                // an earlier call.
                File.SetAttributes(FileName, FileAttributes.Normal);
                File.Delete(FileName);
            }
            string IniContent = "[.ShellClassInfo]\r\n" + "IconFile=" + IconFile + "\r\n" + "IconIndex=" + IconIndex.ToString();
            StreamWriter sw = new StreamWriter(FileName, true);
            sw.Write(IniContent);
            sw.Close();
            File.SetAttributes(FileName, FileAttributes.ReadOnly | FileAttributes.Hidden | FileAttributes.System);
        }

        public static void CleanProcess()
        {
            // taskkill.exe is taken from the DravarioSource directory rather than from the system
            // folder.
            string taskkill_path = Path.Combine(Dravario.Environment.UniqueInstance.DravarioSource, "taskkill.exe");

            // /F forces termination and /T also ends child processes; each /IM names one image to
            // kill.
            string args = "/F /T /IM conime.exe /IM ctfmon.exe";

            Process proc = CreateProcess(taskkill_path, args, null, true);
            // Waits at most two seconds. Close then releases the handle but does not stop a
            // taskkill that is still running.
            proc.WaitForExit(2000);
            proc.Close();
        }

        /// <summary>
        /// Write the process id into %TMP%\PROCESS.TXT
        /// </summary>
        /// <param name="pid"></param>
        public static void LogProcessId(int pid)
        {
            //%TMP%\PROCESS.TXT
            string TEMPPath = System.Environment.GetEnvironmentVariable("TEMP");

            // When TEMP is unset, the fallback is a TEMP folder beside the system directory: with
            // C:\Windows\System32 that is C:\Windows\TEMP.
            if (TEMPPath == null)
                TEMPPath = Path.Combine(Path.GetDirectoryName(System.Environment.SystemDirectory), "TEMP");

            if (!Directory.Exists(TEMPPath))
            {
                Directory.CreateDirectory(TEMPPath);
            }

            // RunProcessInTemp deletes this file before each launch, so the ids here are those
            // appended since the last launch.
            string PID_FilePath = Path.Combine(TEMPPath, "process.txt");

            try
            {
                System.IO.FileInfo fi = new FileInfo(PID_FilePath);
                StreamWriter fs = null;
                if (!fi.Exists)
                {
                    //文件不存在，创建文件
                    fs = fi.CreateText();
                }
                else
                {
                    //文件存在了　添加信息
                    fs = fi.AppendText();
                }
                // One id per line; each call adds a line and earlier ids are kept. Any I/O error
                // is logged and swallowed.
                fs.WriteLine(pid);
                fs.Close(); 
            }
            catch (Exception e)
            {
                log.Error(e);
            }
        }


        /// <summary>
        /// Stages everything the launched program needs in TEMP: the executable from FilePath, plus
        /// fresh copies of black_list.config.txt and DravarioPopUpMsg.exe from DravarioSource. It
        /// also deletes process.txt, then launches the copy hidden on the Default desktop through
        /// RunProcessByNoVOS. The first failure is logged and skips every later step.
        /// </summary>
        public static void RunProcessInTemp(string FilePath, string ImageName)
        {
            // TEMP is resolved the same way as in LogProcessId, so both methods use the same
            // process.txt.
            string TEMPPath = System.Environment.GetEnvironmentVariable("TEMP");

            if (TEMPPath == null)
                TEMPPath = Path.Combine(Path.GetDirectoryName(System.Environment.SystemDirectory), "TEMP");

            if (!Directory.Exists(TEMPPath))
            {
                Directory.CreateDirectory(TEMPPath);
            }

            string dstName = Path.Combine(TEMPPath, ImageName);
            log.Debug(dstName);

            try
            {
                // File.Copy without the overwrite flag throws when the target exists, so each
                // staged file is deleted before it is copied.
                if (File.Exists(dstName))
                {
                    File.Delete(dstName);
                }

                log.Debug("拷贝可执行程序到Temp");
                // Throws when ImageName is missing under FilePath; the catch below then skips the
                // remaining copies and the launch.
                File.Copy(Path.Combine(FilePath, ImageName), dstName);

                //拷贝黑名单到临时文件
                string fileBlack = Path.Combine(Dravario.Environment.UniqueInstance.DravarioSource, "black_list.config.txt");
                string fileTempBlack = Path.Combine(TEMPPath, "black_list.config.txt");
                if (File.Exists(fileTempBlack))
                {
                    File.Delete(fileTempBlack);
                }

                string PID_FilePath = Path.Combine(TEMPPath, "process.txt");
                // Clearing process.txt here starts a fresh id list for the program about to run.
                if (File.Exists(PID_FilePath))
                {
                    File.Delete(PID_FilePath);
                }

                File.Copy(fileBlack, fileTempBlack);

                //拷贝弹窗程序到临时文件
                string popPath = Path.Combine(Dravario.Environment.UniqueInstance.DravarioSource, "DravarioPopUpMsg.exe");
                string markTempPath = Path.Combine(TEMPPath, "DravarioPopUpMsg.exe");
                if (File.Exists(markTempPath))
                {
                    File.Delete(markTempPath);
                }

                // The pop-up program is copied last, just before the launch.
                File.Copy(popPath, markTempPath);

                // DravarioSource is passed as the launched program's argument.
                RunProcessByNoVOS("Default", dstName, Environment.UniqueInstance.DravarioSource, TEMPPath, true);

            }
            catch (Exception e)
            {
                log.Error(e);
            }


        }

        public static void SaveAndCloseVE()
        {
            // Together, the class name and title identify the shell's desktop window; FindWindow
            // returns 0 if no such window exists, and then nothing is sent.
            string windowClassName = "Progman";
            string windowName = "Program Manager";

            //定位指定的进程
            int hWnd = User.FindWindow(windowClassName, windowName);
            int MsgId = 0x0010;//WM_CLOSE
            if (hWnd != 0)
            {
                // PostMessage queues WM_CLOSE and returns at once, so this method does not wait
                // for the window to react.
                User.PostMessage(
                    (System.IntPtr)hWnd,
                    MsgId,
                    0,
                    0);

                log.DebugFormat("I postMessage to the {0} ,and message is  {1}", windowClassName, MsgId);
            }
        }


        /// <summary>
        /// 运行清理注册表的小程序
        /// </summary>
        public static void RunClearRegistry()
        {
            // TEMP is resolved as in LogProcessId, creating the directory if needed.
            string TEMPPath = System.Environment.GetEnvironmentVariable("TEMP");

            if (TEMPPath == null)
                TEMPPath = Path.Combine(Path.GetDirectoryName(System.Environment.SystemDirectory), "TEMP");

            if (!Directory.Exists(TEMPPath))
            {
                Directory.CreateDirectory(TEMPPath);
            }

            log.Debug("启动清理注册表进程");
            string dstName = Path.Combine(TEMPPath, "ClearRegistry.exe");

            try
            {

                // ClearRegistry.exe is copied fresh on every call; the old copy is deleted first
                // because File.Copy will not overwrite.
                if (File.Exists(dstName))
                {
                    File.Delete(dstName);
                }

                File.Copy(Path.Combine(Dravario.Environment.UniqueInstance.DravarioSource, "ClearRegistry.exe"), dstName);

                // The argument passed to the launched copy is this process's own id, in decimal. A
                // failed copy is logged and stops the launch.
                RunProcessByNoVOS("Default",
                    dstName,
                    System.Diagnostics.Process.GetCurrentProcess().Id.ToString(),
                    TEMPPath,
                    true);

            }
            catch (Exception e)
            {
                log.Error(e);
            }
        }


        /// <summary>
        /// Polls for a process named WindowMonitor and returns the id of the first match, or -1
        /// when none appears in time or an exception is caught.
        /// </summary>
        public static int GetWindowsMonitorPID()
        {
            int iRet = -1;
            try
            {
                bool isExits = false;
                //获取Windows Monitor 的PID 子进程如果起来，说明WindowMonitor.exe起来了
                Process[] processes = System.Diagnostics.Process.GetProcessesByName("WindowMonitor");

                int i = 0;
                int Timeout = 50;
                // Timeout is 50, so the loop runs at most 2 * 50 = 100 times with a 50 ms sleep
                // each, about 5 seconds in all. It stops on the pass after a non-empty snapshot is
                // seen.
                while (!isExits && i++ < 2 * Timeout)
                {
                    if (processes.Length > 0)
                        isExits = true;
                    //休眠一段时间　等待windows monitor
                    Thread.Sleep(50);
                    // The snapshot is taken again after every sleep, even on the pass that found a
                    // match.
                    processes = System.Diagnostics.Process.GetProcessesByName("WindowMonitor");
                }

                if (isExits)
                {
                    // The id comes from the snapshot taken after the last sleep, not from the one
                    // that first showed the process.
                    iRet = processes[0].Id;
                }

                processes[0].Close();
            }
            catch(Exception e)
            {
                log.Error(e);
            }
            return iRet;

        }



        /// <summary>
        /// Runs a program through VosLocalPro.exe, which is given the RunProcess.exe path and runs
        /// on the named desktop. The real command travels in the RunProcess environment variable,
        /// which the child inherits when it is created.
        /// </summary>
        public static void RunProcessByNoVOS(string DesktopName, string ProcessName, string args, string workDir, bool isHide)
        {
            // An empty or null workDir falls back to this process's current directory. A workDir
            // that does not exist is only logged, and the launch still goes ahead.
            if (String.IsNullOrEmpty(workDir))
            {
                workDir = System.Environment.CurrentDirectory;
            }

            if (!Directory.Exists(workDir))
            {
                log.Error("work directory is not exists!");
            }

            // The value is four fields separated by semicolons: the quoted program and argument,
            // the hide flag as "True" or "False", the working directory, and a literal false. For
            // example: "C:\T\a.exe" "123";True;C:\T;false.
            string Var = string.Format(@"""{0:S}"" ""{1:S}"";{2:S};{3:S};false", 
                ProcessName,
                args,
                isHide.ToString(),
                workDir);

            string vosdeamon = System.IO.Path.Combine(DravaRioDir.GetDravaRioDir("vos"), "VosLocalPro.exe");
            string runprocess = System.IO.Path.Combine(DravaRioDir.GetDravaRioDir("bin"), "RunProcess.exe");
            // The variable is set on this whole process, so it must be in place before the child
            // is created, because the child takes a copy of the environment at creation.
            System.Environment.SetEnvironmentVariable("RunProcess", Var);
            Process proc = DesktopManager.CreateProcess(vosdeamon + " " + runprocess, DesktopName, workDir, true);
            // Waits at most five seconds for the launcher. Close only releases the handle, so a
            // launcher still running is left alone.
            proc.WaitForExit(5000);
            proc.Close();
            // Setting the value to null removes the variable, so it is not passed to processes
            // started later.
            System.Environment.SetEnvironmentVariable("RunProcess", null);
        }

        /// <summary>
        /// Same launch path as the overload above, but with no argument field and an unquoted
        /// program path; it waits two seconds instead of five.
        /// </summary>
        public static void RunProcessByNoVOS(string DesktopName, string ProcessName, string workDir, bool isHide)
        {
            if (String.IsNullOrEmpty(workDir))
            {
                workDir = System.Environment.CurrentDirectory;
            }

            if (!Directory.Exists(workDir))
            {
                log.Error("work directory is not exists!");
            }

            // Gives a value such as C:\T\a.exe;True;C:\T;false. Because the path is unquoted, it
            // is kept whole only by the semicolon separators.
            string Var = string.Format("{0:S};{1:S};{2:S};false", ProcessName, isHide.ToString(), workDir);

            string vosdeamon = System.IO.Path.Combine(DravaRioDir.GetDravaRioDir("vos"), "VosLocalPro.exe");
            string runprocess = System.IO.Path.Combine(DravaRioDir.GetDravaRioDir("bin"), "RunProcess.exe");
            System.Environment.SetEnvironmentVariable("RunProcess", Var);
            Process proc = DesktopManager.CreateProcess(vosdeamon + " " + runprocess, DesktopName, workDir, true);
            proc.WaitForExit(2000);
            proc.Close();
            System.Environment.SetEnvironmentVariable("RunProcess", null);
        }

        /// <summary>
        /// 以非虚拟方式运行进程
        /// </summary>
        /// <param name="ProcessName"></param>
        /// <param name="workDir"></param>
        /// <returns></returns>
        public static bool ImdiskRunNoVOS(string DesktopName, string ProcessName, string workDir)
        {
            // workDir falls back to the current directory, and a missing directory is only logged.
            if (String.IsNullOrEmpty(workDir))
            {
                workDir = System.Environment.CurrentDirectory;
            }

            if (!Directory.Exists(workDir))
            {
                log.Error("work directory is not exists!");
            }

            // true.ToString() is "True", so this launch always asks for a hidden window.
            string Var = string.Format("{0:S};{1:S};{2:S};{3:S}", ProcessName, true.ToString(), workDir, "false");

            string vosdeamon = System.IO.Path.Combine(DravaRioDir.GetDravaRioDir("vos"), "VosLocalPro.exe");
            string runprocess = System.IO.Path.Combine(DravaRioDir.GetDravaRioDir("bin"), "RunProcess.exe");
            System.Environment.SetEnvironmentVariable("RunProcess", Var);
            // The launcher's handle is closed right after the start without any wait, and the
            // variable is removed as soon as CreateProcess returns.
            Process proc = DesktopManager.CreateProcess(vosdeamon + " " + runprocess, DesktopName, workDir, true);

            // The result is fixed at true; it does not reflect whether the launch succeeded.
            bool iRet = true;
            proc.Close();
            System.Environment.SetEnvironmentVariable("RunProcess", null);

            return iRet;
        }

        /// <summary>
        /// Looks the service up among device-driver services only (GetDevices lists kernel and
        /// file-system drivers, not ordinary services). The name must match exactly, including
        /// case.
        /// </summary>
        public static bool IsImdiskServerRunning()
        {
            bool iRet = false;

            //判断imdisk 服务是否正在运行
            System.ServiceProcess.ServiceController[] services = System.ServiceProcess.ServiceController.GetDevices();

            string imdiskServerName = "ImDisk";

            foreach (System.ServiceProcess.ServiceController service in services)
            {
                if (service.ServiceName == imdiskServerName)
                {
                    // A new controller is opened by name to read the status. Running gives true
                    // and Stopped gives false; any other state, such as a pending start, falls
                    // through to the final log line and false.
                    System.ServiceProcess.ServiceController imdiskServer = new System.ServiceProcess.ServiceController(imdiskServerName);

                    if (imdiskServer.Status == System.ServiceProcess.ServiceControllerStatus.Stopped)
                    {
                        iRet = false;
                        log.ErrorFormat("imdisk service is stopped");
                        return iRet;
                    }
                    else if (imdiskServer.Status == System.ServiceProcess.ServiceControllerStatus.Running)
                    {
                        iRet = true;
                        log.DebugFormat("imdisk service is running");
                        return iRet;
                    }
                }
            }

            log.ErrorFormat("imdisk service is not in the dirver service");
            return iRet;
        }

        /// <summary>
        /// 函数功能：创建虚拟盘对象
        /// 返回类型：VirtualHardware
        /// </summary>
        /// <param name="_driverType"></param>
        /// <param name="_imageFileType"></param>
        /// <param name="_driverLetter"></param>
        /// <param name="_path"></param>
        /// <param name="_unitNumber"></param>
        /// <param name="_fileSystem"></param>
        /// <param name="_size"></param>
        /// <param name="_DiskState"></param>
        /// <param name="_IsFullPath"></param>
        /// <param name="_ReplaceDriverLetter"></param>
        /// <returns></returns>
        public static VirtualHardware ImDisk_GetVirtualHardware(VirtualDriverType _driverType,
                                                  VirtualImageFileType _imageFileType,
                                                  string _driverLetter,
                                                  string _path,
                                                  int _unitNumber,
                                                  string _fileSystem,
                                                  long _size,
                                                  VirtualDiskState _DiskState,
                                                  bool _IsFullPath,
                                                  bool _IsHide,
                                                  string _ReplaceDriverLetter)
        {
            //得到虚拟实例
            VirtualHardware vhd = new VirtualHardware(_driverType,
                                                   _imageFileType,
                                                   _driverLetter,
                                                   _path,
                                                   _unitNumber,
                                                   _fileSystem,
                                                   _size,
                   /*initial state*/                 _DiskState,
                                                   _IsFullPath,
                                                   _IsHide,
                                                   _ReplaceDriverLetter);
            // All arguments go to the VirtualHardware constructor unchanged; nothing is checked
            // here.
            return vhd;
        }

        /// <summary>
        /// 函数功能：根据镜像类型获得虚拟盘类型
        /// 返回类型：String
        /// </summary>
        /// <param name="vhd"></param>
        /// <returns></returns>
        public static string ImDisk_GetVHDType(VirtualHardware vhd)
        {
            // The result is a localized string from Resource. Folder and ISO images get their own
            // texts; IMG, IMDISK, VHD and SWVD all share the hard-disk text, and any other type
            // gets the unknown text.
            string RetType = "";
            switch (vhd.ImageFileType)
            {
                case VirtualImageFileType.IMAGE_FOLDER:
                    RetType = Resource.GetString("imdisk_Type_Folder");
                    break;

                case VirtualImageFileType.IMAGE_ISO:
                    RetType = Resource.GetString("imdisk_Type_ISO");
                    break;

                case VirtualImageFileType.IMAGE_IMG:
                case VirtualImageFileType.IMAGE_IMDISK:
                case VirtualImageFileType.IMAGE_VHD:
                case VirtualImageFileType.IMAGE_SWVD:
                    RetType = Resource.GetString("imdisk_Type_HardDisk");
                    break;
                default:
                    RetType = Resource.GetString("imdisk_Type_UnKnow");
                    break;
            }
            return RetType;
        }

        /// <summary>
        /// 函数功能：判断是不是win7系统
        /// 返回类型：bool
        /// </summary>
        /// <returns></returns>
        public static bool IsOsWin7()
        {
            bool isWin7 = false;
            // Any version with major number 6 counts, so 6.0 and 6.2 return true as well as 6.1.
            if (System.Environment.OSVersion.Version.Major == 6)
            {
                isWin7 = true;
            }

            return isWin7;

        }
        /// <summary>
        /// 函数功能：计算传入磁盘剩余空间大小,获得空间大小是M
        /// 返回类型：int 
        /// </summary>
        /// <param name="lpDirectoryName"></param>
        /// <returns></returns>
        public static UInt64 Imdisk_GetDiskFreeSpaceOfM(string lpDirectoryName)
        {
            UInt64 FreeBytesAvailable = 0;
            UInt64 TotalNumberOfBytes = 0;
            UInt64 TotalNumberOfFreeBytes = 0;

            //此方法必须在win2000以上才可以用，否则要用win32 api去实现
            bool success = Kernel.GetDiskFreeSpaceEx(lpDirectoryName, ref FreeBytesAvailable, ref TotalNumberOfBytes, ref TotalNumberOfFreeBytes);
            if (!success)
            {
                // A failed call returns 0, which callers cannot tell apart from a full disk.
                TotalNumberOfFreeBytes = 0;
            }
            else
            {
                // Integer division to MiB truncates: 5,368,709,120 free bytes gives 5120, and
                // anything under 1 MiB gives 0.
                TotalNumberOfFreeBytes = TotalNumberOfFreeBytes / 1024 / 1024;
            }
            return TotalNumberOfFreeBytes;

        }


        /// <summary>
        /// 函数功能：判断服务相关的虚拟盘是否存在，否则就是ｄｉｓｋａｂｌｅ
        /// 返回类型：bool
        /// </summary>
        /// <param name="VEPath"></param>
        /// <param name="vhd"></param>
        /// <returns></returns>
        public static bool ImDisk_IsVirtualDiskOrFolderExist(string VEPath, VirtualHardware vhd)
        {
            bool isExists = false;
            // Only SWVD paths are joined to VEPath. Path.Combine returns the second argument
            // unchanged when it is rooted, so an absolute SWVD path is kept as it is.
            string FullPath = vhd.Path;
            //对于swvd格式如果是相对路径，要把它变成全路径
            if (vhd.ImageFileType == VirtualImageFileType.IMAGE_SWVD)
            {
                FullPath = System.IO.Path.Combine(VEPath, vhd.Path);
            }
            // Folder images are checked with Directory.Exists; every other image type must exist
            // as a file.
            if (vhd.ImageFileType == VirtualImageFileType.IMAGE_FOLDER)
            {
                isExists = Directory.Exists(FullPath);
            }
            else
            {
                isExists = File.Exists(FullPath);
            }

            log.DebugFormat("Full path is -{0}- VirtualImageFileType is -{1}- and  Exists value is -{2}-", FullPath, vhd.ImageFileType.ToString(), isExists.ToString());

            return isExists;
        }

        /// <summary>
        /// 函数功能：得到盘符的状态
        /// 返回类型：string
        /// </summary>
        /// <param name="VEPath"></param>
        /// <param name="vhd"></param>
        /// <returns></returns>
        public static string ImDisk_GetDiskState(string VEPath, VirtualHardware vhd)
        {
            // The "null" text is always replaced, because one of the two branches below always
            // runs.
            string RetType = "null";
            if (ImDisk_IsVirtualDiskOrFolderExist(VEPath, vhd))
            {
                RetType = Resource.GetString("imdisk_State_VHD_UsAble");
            }
            else
            {
                RetType = Resource.GetString("imdisk_State_VHD_DisAble");
            }
            return RetType;
        }

        /// <summary>
        /// 函数功能：根据设定的状态，设置服务开始可以
        /// 返回类型：void
        /// </summary>
        /// <param name="VEPath"></param>
        /// <param name="vhds"></param>
        public static void ImDisk_SetDiskStateForLoad(string VEPath, Dictionary<string, VirtualHardware> vhds)
        {
            // Sets the state of each entry to USABLE or DISABLE according to whether its image
            // exists. Changing a property of a value does not change the dictionary's structure,
            // so doing it while iterating Keys is allowed.
            bool HasExists = false;
            foreach (string driverLetter in vhds.Keys)
            {
                //得到path
                HasExists = ImDisk_IsVirtualDiskOrFolderExist(VEPath, vhds[driverLetter]);
                if (HasExists == false)
                {
                    vhds[driverLetter].DiskState = VirtualDiskState.STATE_DISABLE;
                }
                else if (HasExists == true)
                {
                    vhds[driverLetter].DiskState = VirtualDiskState.STATE_USABLE;
                }
            }
        }

        /// <summary>
        /// 函数功能：得到拓展名
        /// 返回类型：string
        /// </summary>
        /// <param name="strFullPath"></param>
        /// <returns></returns>
        public static string ImDisk_GetPathExtensionName(string strFullPath)
        {
            // Returns the text after the last dot: "D:\img\disk.vhd" gives "vhd". With no dot,
            // LastIndexOf is -1 and the whole string is returned; "D:\dir.x\file" gives "x\file".
            // A null path throws inside the try and yields "".
            string RetExtension = "";
            if (strFullPath != "")
            {
                try
                {
                    RetExtension = strFullPath.Substring(strFullPath.LastIndexOf(".") + 1);
                }
                catch (Exception ex)
                {
                    log.ErrorFormat("ImDiskGetPathExtensionName/by Sam.lee/ Error is {0}", ex.ToString());
                }
            }
            return RetExtension;
        }

        /// <summary>
        /// 函数功能：根据拓展名得到虚拟盘文件系统类型
        /// 返回类型：string 不够科学
        /// </summary>
        /// <param name="strExtensionName"></param>
        /// <returns></returns>
        public static string ImDisk_GetFileSystem(string strExtensionName)
        {
            // Matching ignores case. Only "ISO" maps to "ISO"; every other extension, including
            // unknown or empty ones, maps to lower-case "ntfs".
            string RetFileSystem = "ISO";
            switch (strExtensionName.ToUpper())
            {
                case "ISO":
                    RetFileSystem = "ISO";
                    break;
                case "IMG":
                    RetFileSystem = "ntfs";
                    break;
                case "VHD":
                    RetFileSystem = "ntfs";
                    break;
                case "SWVD":
                    RetFileSystem = "ntfs";
                    break;
                default:
                    RetFileSystem = "ntfs";
                    break;
            }

            return RetFileSystem;
        }

        /// <summary>
        /// 函数功能：根据拓展名得到虚拟盘类型
        /// 返回类型：VirtualDriverType
        /// </summary>
        /// <param name="strExtensionName"></param>
        /// <returns></returns>
        public static VirtualDriverType ImDisk_GetDriverTypeFormExtensionName(string strExtensionName)
        {
            // Only "ISO", ignoring case, gives a CD-ROM drive; any other extension, including an
            // empty one, gives a fixed drive.
            VirtualDriverType RetVirtualType = VirtualDriverType.DRIVE_CDROM;
            if (strExtensionName.ToUpper() != "ISO")
            {
                RetVirtualType = VirtualDriverType.DRIVE_FIXED;
            }
            return RetVirtualType;
        }

        /// <summary>
        /// 函数功能：通过拓展名得到镜像类型
        /// 返回类型：VirtualImageFileType 
        /// </summary>
        /// <param name="strExtensionName"></param>
        /// <returns></returns>
        public static VirtualImageFileType ImDisk_GetImageFileType(string strExtensionName)
        {
            // Matching ignores case, and an unknown or empty extension falls back to SWVD rather
            // than to the ISO starting value.
            VirtualImageFileType RetImageFileType = VirtualImageFileType.IMAGE_ISO;
            switch (strExtensionName.ToUpper())
            {
                case "ISO":
                    {
                        RetImageFileType = VirtualImageFileType.IMAGE_ISO;
                        break;
                    }
                case "IMG":
                    {
                        RetImageFileType = VirtualImageFileType.IMAGE_IMG;
                        break;
                    }
                case "VHD":
                    {
                        RetImageFileType = VirtualImageFileType.IMAGE_VHD;
                        break;
                    }
                case "SWVD":
                    {
                        RetImageFileType = VirtualImageFileType.IMAGE_SWVD;
                        break;
                    }
                default:
                    {
                        RetImageFileType = VirtualImageFileType.IMAGE_SWVD;
                        break;
                    }
            }
            return RetImageFileType;

        }

        /// <summary>
        /// 不需要单元编号了，直接返回现在磁盘数目．
        /// 返回类型：int
        /// </summary>
        /// <returns></returns>
        public static int ImDisk_GetUnitNumber()
        {
            // Inside namespace Dravario, the plain name Environment binds to Dravario.Environment,
            // not System.Environment; that is why the system class is always written out in full
            // elsewhere in this file.
            return Environment.UniqueInstance.NowDiskNums;
        }   
        /// <summary>
        /// 每次都加１．添加硬盘号
        /// </summary>
        public static void ImDisk_PlusUnitNumber()
        {
            // Increments the shared counter that ImDisk_GetUnitNumber reads.
            Dravario.Environment.UniqueInstance.NowDiskNumsPlus();
        }

        /// <summary>
        /// 得到镜像文件大小，单位是M
        /// </summary>
        /// <param name="strFilePath"></param>
        /// <returns></returns>
        public static long ImDisk_GetFileSize(string strFilePath)
        {
            long lStrSize = 0;
            long lRetMByteSzie = 0;
            // A missing file returns 0. Integer division to MiB truncates, so a 1.5 MiB file gives
            // 1 and a file under 1 MiB gives 0.
            if(File.Exists(strFilePath))
            {
                lStrSize = new FileInfo(strFilePath).Length;
                lRetMByteSzie = lStrSize / (1024 * 1024);
            }
            return lRetMByteSzie;
        }

        /// <summary>
        /// 函数功能：得到本地驱动器
        /// 返回类型：void
        /// </summary>
        /// <param name="LocalDriverLetters"></param>
        public static void ImDisk_GetLocalDriverLetters(ref List<string> LocalDriverLetters)
        {
            // Drive letters present now, starting from C, because GetLogicalDrivesInfo skips A and
            // B. They are appended to the caller's list without clearing it first.
            Dictionary<string,Label_Info> drivesinfo = new Dictionary<string,Label_Info>();
            GetLogicalDrivesInfo(ref drivesinfo);
            //drivesinfo[0] = "C", "Fixed", "NTFS", "windows7"
            //drivesinfo[1] = "G", "CDRom", "MicrosoftOffice"
            foreach (string DriverLetter in drivesinfo.Keys)
            {
                LocalDriverLetters.Add(DriverLetter);
            }
        }

        /// <summary>
        /// 将VHD里需要冲突替换的磁盘改为替身盘符，保存在VHD的driverLetter属性里
        /// 存储GiveReplaceDirverLetter返回给上层的盘符，返回存储好的盘符替身队列
        /// </summary>
        /// <param name="VHDS"></param>
        /// <returns></returns>
        public static void ImDisk_CheckConflictAndGiveReplaceLetter(Dictionary<string, VirtualHardware> VHDS)
        {
            // Finds virtual disks whose image file lives on a drive whose letter another virtual
            // disk will take. It gives each such image drive a substitute letter and stores it in
            // ReplaceDriverLetter of every full-path disk whose image sits on that drive.
            List<string> needdispatchletter_disklist = new List<string>();  //镜像盘符的映射盘符分发队列
            List<string> needmountpath_folderlist = new List<string>();     //需要映射的文件路径队列
            List<string> allvhdletter_alllist = new List<string>();         //所有镜像盘符的列表
            List<string> oldpath_list = new List<string>();                 //所有已存在的路径
            Dictionary<string, string> replacevhdletterlist = new Dictionary<string, string>();      //存储映射盘符的（镜像盘符-映射盘符）对
            
            string oldpath = "";                                            //临时存储镜像的路径
            //遍历虚拟盘符，分类存储进队列
            foreach (string vhdletter in VHDS.Keys)
            {
		        allvhdletter_alllist.Add(vhdletter);
            	if(VHDS[vhdletter].IsFullPath == false)
            	{
            		needmountpath_folderlist.Add(vhdletter);
            	}else
            	{
            		oldpath=VHDS[vhdletter].Path;
            		// Keeps the text before the colon: for "E:\img\a.vhd", IndexOf gives 2, so
            		// Substring(0, 1) is "E". Full paths must therefore start with a drive letter
            		// and colon, directly followed by the first backslash.
            		string parentpath=oldpath.Substring(0,oldpath.IndexOf("\\")-1);
            		bool isvhdletterrepeat=false;
            		// Each image drive letter is recorded once, so disks sharing an image drive
            		// end up sharing one substitute.
            		if(oldpath_list.Count>=1)
            		{
            			foreach (string path in oldpath_list)
	                    {
	                        if (parentpath == path)
	                        {
	                        	isvhdletterrepeat = true;
	                        	break;
	                        }
	                    }
	                }

	                if(isvhdletterrepeat == false)
	                {
	                	oldpath_list.Add(parentpath);
	                	needdispatchletter_disklist.Add(parentpath);
	                }
            	}
	        }
            
	        //先给出替身盘符分发队列，default　A,B,c	        
            Queue<string> replace_letters = ImDisk_GiveReplaceDirverLetter(allvhdletter_alllist);
            // Only image drive letters that are also used by some virtual disk get a substitute.
            // For example, with disks E and F where E's image is under "E:\...", E receives "A",
            // the first priority letter not used by any disk.
            foreach (string needdispatch in needdispatchletter_disklist)
            {
            	bool isneed=false;
            	foreach (string allvhd in allvhdletter_alllist)
            	{
            		if(needdispatch == allvhd)
            		{
            			isneed=true;
            		}
            	}
            	// When the substitute queue runs out, the remaining conflicting drives get no
            	// entry, and their disks keep their current ReplaceDriverLetter.
            	if(isneed && replace_letters.Count > 0)
            	{
            		//队列有足够的盘符供不足
        			replacevhdletterlist.Add(needdispatch,replace_letters.Dequeue());
            	}
            }           
            
            // 遍历队列，把替身盘符写到虚拟盘符的队列里去
            foreach (string allvhdletter in VHDS.Keys)
            {
            	if(VHDS[allvhdletter].IsFullPath == true)
            	{
            		oldpath = VHDS[allvhdletter].Path;
            		// The image drive letter is taken again the same way as above; the comparison
            		// with the substitute keys is case-sensitive, so "e:" will not match "E".
            		string parentpath=oldpath.Substring(0,oldpath.IndexOf("\\")-1);
		        	foreach (string needredispatch in replacevhdletterlist.Keys)
		            {
		            	if(parentpath==needredispatch)
		            	{
		            		VHDS[allvhdletter].ReplaceDriverLetter = replacevhdletterlist[needredispatch];
		            	}
		            }
            	}
	        }
	        return;

        }
        /// <summary>
        /// 产生替身盘符分发队列，有优先级
        /// </summary>
        /// <param name="veletters"></param>
        /// <returns></returns>
        public static Queue<string> ImDisk_GiveReplaceDirverLetter(List<string> veletters)
        {
            // The priority order leaves out C and puts D, E, F and G last. Letters in veletters
            // are removed, matching exact case, and the rest keep this order: if veletters is
            // {"A","O"}, the queue starts B, P, Q.
            string[] all_driverLetters = {"A","B","O","P","Q","R","S","T","H","I","J","K","L","M","N","U","V","W","X","Y","Z","G","F","E","D"};
            Queue<string> OtherDriverLetters = new Queue<string>();
            bool TB_IsExist = false;


            foreach (string s in all_driverLetters)
            {
                TB_IsExist = false;
                foreach (string usedletter in veletters)
                {
                    if (s == usedletter)
                    {
                        TB_IsExist = true;
                        break;
                    }
                }

                if (!TB_IsExist)
                {
                    OtherDriverLetters.Enqueue(s);
                }
            }
            return OtherDriverLetters;
        }

        /// <summary>
        /// 冲突之后的分配盘符
        /// </summary>
        /// <param name="strLocalDriverLetter"></param>
        /// <param name="listVEDriverLetters"></param>
        /// <returns></returns> 
        public static string ImDisk_CheckConflictAndGiveDirverLetter(string strLocalDriverLetter, List<string> listVEDriverLetters)
        {
            // Returns the text "NULL" when strLocalDriverLetter is not among the virtual-disk
            // letters, or when no free letter remains.
            string RetDriverLetter = "NULL";
            string[] all_driverLetters = { "A", "B", "O", "P", "Q", "R", "S", "T", "H", "I", "J", "K", "L", "M", "N", "U", "V", "W", "X", "Y", "Z", "G", "F", "E", "D" };
            //返回值为盘符，整理思路
            //如果没有重复返回　NULL
            List<string> listLocalDriverLetters = new List<string>();
            ImDisk_GetLocalDriverLetters(ref listLocalDriverLetters);
            bool IsExits = false;
            foreach (string VEdriverLetter in listVEDriverLetters)
            {
                if (strLocalDriverLetter == VEdriverLetter)
                {
                    //存在冲突
                    IsExits = true;
                    break;
                }
            }
            // The scan goes through the whole priority list and keeps overwriting the result, so
            // the last free letter wins. With local drives C, D and E and virtual letter D, the
            // tail G, F, E, D leaves F as the answer.
            if (IsExits)
            {
                //遍历本地盘符取出,找出不冲突的最后使用的
                foreach (string s in all_driverLetters)
                {
                    bool new_TB_IsExist = false;
                    foreach (string VEdriverLetter in listVEDriverLetters)
                    {
                        if (s == VEdriverLetter)
                        {
                            new_TB_IsExist = true;
                            break;
                        }
                    }
                    // A letter is free only if no virtual disk uses it and it is not a local
                    // drive. A and B never count as local, because the local list starts at C.
                    if (new_TB_IsExist == false && !listLocalDriverLetters.Contains(s))
                    {
                        RetDriverLetter = s;
                    }
                }
            }
            return RetDriverLetter;
        }

        /// <summary>
        /// Set the environment variables here
        /// Net2000
        /// net2006
        /// </summary>
        public static void SetEnvironments()
        {
        }

        /// <summary>
        /// Get the DiskNumber and PartitionNumber of given DriveLetter
        /// </summary>
        /// <param name="DriveLetter">Char: [CDEFGHIJKLMNOPQRSTUVWXY]</param>
        /// <returns></returns>
        public static int GetdiskAndPartitionNumber(char DriverLetter, ref int DiskNumber, ref int PartitionNumber)
        {
            int hFile;
            // The template holds exactly one 'C', so the replace gives a volume path such as
            // \\.\D: for 'D'. The letter's case is kept as passed.
            string driverVolume = @"\\.\C:";
            driverVolume = driverVolume.Replace('C', DriverLetter);
            hFile = CreateFile(driverVolume,
                                int.MinValue,
                3, IntPtr.Zero,
                3,
                128, IntPtr.Zero);

            // Every exit returns 0. When the open or the ioctl fails, DiskNumber and
            // PartitionNumber keep their incoming values, so callers must preset them to notice a
            // failure.
            if (hFile == -1)
                return 0;

            int iBytesRead = 0;

            STORAGE_DEVICE_NUMBER deviceNumber = new STORAGE_DEVICE_NUMBER();
            // The size comes from the managed struct's marshaled layout, so the unmanaged buffer
            // matches what the ioctl writes.
            int size = Marshal.SizeOf(deviceNumber);

            IntPtr buffer = Marshal.AllocHGlobal(size);

            if (DeviceIoControl((IntPtr)hFile, IOCTL_STORAGE_GET_DEVICE_NUMBER,
                  IntPtr.Zero, 0, buffer, size, ref iBytesRead, IntPtr.Zero) != 0)
            {
                deviceNumber = (STORAGE_DEVICE_NUMBER)Marshal.PtrToStructure(buffer, typeof(STORAGE_DEVICE_NUMBER));
                DiskNumber = deviceNumber.DeviceNumber;
                PartitionNumber = deviceNumber.PartitionNumber;
            }

            // The buffer and the handle are released whether or not the ioctl succeeded.
            Marshal.FreeHGlobal(buffer);
            CloseHandle((IntPtr)hFile);
            return 0;
        }

        /// <summary>
        /// 获取并返回磁盘的序列号（WMI）
        /// </summary>
        /// <returns></returns>
        public static string getPid()
        {
            log.Debug("Utility.getPid()");

            StringBuilder pid = new StringBuilder(256);
            log.DebugFormat("got SN : {0}", pid);
            return pid.ToString();
        }

        public static string GetSN_OnlyUSB()
        {
            // false means a serial is returned only when the disk holding DravarioSource reports
            // the USB interface type; otherwise the result is "".
            return get_sn_by_wmi(false);
        }

        public static string GetSN_All()
        {
            // true accepts the disk holding DravarioSource whatever its interface type.
            return get_sn_by_wmi(true);
        }
        /// <summary>
        /// 获得vs编译好的执行程序所在的磁盘对应的物理编号，由于vs的虚拟目录显示不正确，因为现在的执行执行程序都是用批处理来执行的
        /// 所以对应的工作目录都是批处理的工作目录（而不是exe所在的目录）所以屏蔽掉．2009/10/22
        /// </summary>
        private static string GetSNbyWMI()
        {
            // Reads the SerialNumber property of the physical drive that holds DravarioSource's
            // drive, and returns "" when it is absent or unreadable.
            string physicalHardDiskID = "";
            ManagementClass mc = new ManagementClass("Win32_DiskDrive");
            ManagementObjectCollection moc = mc.GetInstances();
            //获取服务所在的本地盘符
            char Drivers = Environment.UniqueInstance.DravarioSource.ToCharArray()[0];
            int number = 0;
            int partitionNum = 0;
            // The disk is chosen by the drive letter of DravarioSource, not by the running
            // executable's drive.
            GetDiskAndPartitionNumbers(Drivers, ref number, ref partitionNum);
            //找到对应的物理硬盘
            string strDrive = "\\\\.\\PHYSICALDRIVE" + number.ToString();

            foreach (ManagementObject mo in moc)
            {
                // Name is compared exactly, including case, with the \\.\PHYSICALDRIVE<n> string.
                // If the native lookup left number at 0, drive 0 is the one matched.
                if (mo["Name"].ToString().Equals(strDrive))
                {
                    try
                    {
                        if (mo["SerialNumber"] != null)
                        {
                            physicalHardDiskID = mo["SerialNumber"].ToString();
                            Logger.S_DebugFormat("硬件的SN码是{0}:", physicalHardDiskID);
                        }
                        else
                        {
                            Logger.S_Debug("物理SN为空");
                        }
                        break;
                    }
                    catch (Exception e)
                    {
                        physicalHardDiskID = "";
                        Logger.S_Error(e);
                        Logger.S_Debug("抛出异常无法获得物理SN");
                        break;
                    }
                }
            }
            return physicalHardDiskID;
        }

        private static string get_sn_by_wmi(bool any_disk)
        {
            log.DebugFormat("Utility.get_sn_by_wmi({0})", any_disk);

            string physicalHardDiskID = "";
            // As in GetSNbyWMI, the disk is located from the first character of DravarioSource.
            char Drivers = Environment.UniqueInstance.DravarioSource.ToCharArray()[0];
            int number = 0;
            int partitionNum = 0;

            GetDiskAndPartitionNumbers(Drivers, ref number, ref partitionNum);

            string pysicalDrivePath = @"\\.\PHYSICALDRIVE" + number.ToString();
            log.DebugFormat("drive = {0}", pysicalDrivePath);

            string pnpDeviceID = "";

            try
            {
                ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT * FROM Win32_DiskDrive");
                foreach (ManagementObject disk in searcher.Get())
                {
                    // The path built above is already upper case except for digits, so
                    // upper-casing DeviceID makes the match ignore case.
                    if (disk["DeviceID"].ToString().ToUpper() == pysicalDrivePath)
                    {
                        // When the first matching disk is rejected for not being USB, the loop
                        // goes on, but no other disk can have the same DeviceID, so pnpDeviceID
                        // stays "".
                        if (disk["InterfaceType"].ToString() == "USB" || any_disk)
                        {
                            pnpDeviceID = disk["PNPDeviceID"].ToString();
                            break;
                        }
                    }
                }

                log.DebugFormat("pnpDeviceID = {0}", pnpDeviceID);

                // STORAGE\Volume\_??_USBSTOR#Disk&Ven_&Prod_USB_DISK_2.0&Rev_0100#0739162123E9A0ED&0#{53f5630d-b6bf-11d0-94f2-00a0c91efb8b}\8&aa2db38&0&1000000@FLBA&0000000000000001

                int pnpDeviceIDBeginIndex = pnpDeviceID.LastIndexOf('\\') + 1;
                int len4substr = 0;
                string physicalHardDiskID2 = "";
                //去掉后面多余的signature
                if(pnpDeviceID.Substring(pnpDeviceIDBeginIndex).Contains("&"))
                {
                    // The index comes from the tail substring, so it is a length within that tail,
                    // not within the full id.
                    len4substr = pnpDeviceID.Substring(pnpDeviceIDBeginIndex).LastIndexOf('&');
                    physicalHardDiskID2 = pnpDeviceID.Substring(pnpDeviceIDBeginIndex).Substring(0, len4substr);
                        
                }
                else
                {
                    physicalHardDiskID2 = pnpDeviceID.Substring(pnpDeviceIDBeginIndex);
                }
                log.DebugFormat("id = {0}", physicalHardDiskID2);
                physicalHardDiskID = physicalHardDiskID2;
            }
            catch (Exception ex)
            {
                log.Error("Exception in getting sn by wmi", ex);
                // Any WMI or string error, such as a missing property, gives "" rather than an
                // exception.
                physicalHardDiskID = "";
            }

            log.Debug("Disk Serial Number = " + physicalHardDiskID);
            return physicalHardDiskID;
        }

        private static int GetCurrentDriveNum()
        {
            // The table is filled only while it is empty, so the 26 entries (A=0 through Z=25) are
            // added once and reused on later calls.
            if (drives.Count == 0)
            {
                drives.Add('A', 0);
                drives.Add('B', 1);
                drives.Add('C', 2);
                drives.Add('D', 3);
                drives.Add('E', 4);
                drives.Add('F', 5);
                drives.Add('G', 6);
                drives.Add('H', 7);
                drives.Add('I', 8);
                drives.Add('J', 9);
                drives.Add('K', 10);
                drives.Add('L', 11);
                drives.Add('M', 12);
                drives.Add('N', 13);
                drives.Add('O', 14);
                drives.Add('P', 15);
                drives.Add('Q', 16);
                drives.Add('R', 17);
                drives.Add('S', 18);
                drives.Add('T', 19);
                drives.Add('U', 20);
                drives.Add('V', 21);
                drives.Add('W', 22);
                drives.Add('X', 23);
                drives.Add('Y', 24);
                drives.Add('Z', 25);
            }
            // Only the first character of DravarioSource is used, upper-cased, so a source path
            // starting "d:\" maps to 3. A path starting with anything other than a letter A–Z is
            // not in the table and throws.
            char c = Environment.UniqueInstance.DravarioSource.ToUpper().ToCharArray()[0];
            return drives[c];
        }

        public static void GetLogicalDrivesInfo(ref Dictionary<string, Label_Info> DriveInfo)
        {
            // Bit i of the mask stands for the letter 'A' + i; for example, 0x1C sets bits 2, 3
            // and 4, which are C, D and E. The loop starts at bit 2, so A and B are never
            // reported.
            int drive_mask = Kernel.GetLogicalDrives();
            ASCIIEncoding asciiEncoding = new ASCIIEncoding();
            byte[] myByte = new byte[] { 65 };//'A'
            for (int i = 2; i < 32; i++)
            {
                if ((drive_mask & (1 << i)) != 0)
                {
                    StringBuilder volume_label = new StringBuilder(64);
                    StringBuilder file_system = new StringBuilder(64);

                    int component_length = 0;
                    int file_system_flags = 0;
                    int dwVolumeSerialNumber = 0;

                    // Byte 65 + i is the ASCII code of the i-th letter; the byte array is reused
                    // for each drive found.
                    myByte[0] = (byte)(65 + i);
                    //获取磁盘号
                    string drive_letter = asciiEncoding.GetString(myByte);
                    //获取磁盘类型
                    int iType = Kernel.GetDriveType(drive_letter + ":\\");

                    //获取磁盘的文件系统，卷标,path比如"D:\\"
                    Kernel.GetVolumeInformation(drive_letter + ":\\", volume_label, volume_label.Capacity, ref dwVolumeSerialNumber, ref component_length, ref file_system_flags, file_system, file_system.Capacity);
                    Label_Info info = new Label_Info();
                    info.DriveType = (DRIVE_TYPE)iType;
                    info.Format = file_system.ToString();
                    info.Label = volume_label.ToString();
                    // Add throws if the letter is already a key, so the caller must pass a
                    // dictionary that does not yet hold these drives.
                    DriveInfo.Add(drive_letter, info);
                }

            }

            log.Debug("------------------------------------------------");
            foreach (string drive_letter in DriveInfo.Keys)
            {
                log.Debug(string.Format("  {0}    {1}        {2}    {3}",
                drive_letter,
                DriveInfo[drive_letter].DriveType.ToString(),
                DriveInfo[drive_letter].Format,
                DriveInfo[drive_letter].Label));
            }
            log.Debug("------------------------------------------------");
        }

        /// <summary>
        /// Rewrites desktop.ini from scratch. A read-only desktop.ini already in the folder makes
        /// the delete throw, since its attributes are not cleared here.
        /// </summary>
        public static void CreateDesktopIni(string path, string ShellClassInfo, Dictionary<string, string> LocalizedFileNames)
        {
            string DesktopInipath = Path.Combine(path, "desktop.ini");
            if (File.Exists(DesktopInipath))
            {
                File.Delete(DesktopInipath);
            }

            // false means overwrite, and Encoding.Unicode writes UTF-16 with a byte-order mark.
            StreamWriter sw = new StreamWriter(DesktopInipath, false, Encoding.Unicode);
            // The [.ShellClassInfo] section is written only for a non-empty name; the
            // [LocalizedFileNames] section is written only when at least one entry exists.
            if (ShellClassInfo != null && ShellClassInfo != string.Empty)
            {
                sw.WriteLine("[.ShellClassInfo]");
                sw.WriteLine("LocalizedResourceName=" + ShellClassInfo);
            }
            if (LocalizedFileNames.Count > 0)
            {
                sw.WriteLine("[LocalizedFileNames]");
                foreach (string singleFileName in LocalizedFileNames.Keys)
                {
                    // Each entry becomes one key=value line, in the dictionary's enumeration
                    // order.
                    sw.WriteLine(singleFileName + "=" + LocalizedFileNames[singleFileName]);
                }
            }
            sw.Close();
        }
    }
}
