/*
 * Holds a tube's data file open through the Win32 CreateFile call so that, while the handle lives,
 * other opens asking for write access are refused. The handle is stored on the tube. Both methods
 * take the tube's HandleGuardLock, so lock and unlock calls on one tube never interleave.
 */
using System;
using System.Runtime.InteropServices;
using Microsoft.Win32.SafeHandles;

namespace EldaTec
{
    /// <summary>
    /// 用于对Tube的管道文件进行锁定处理
    /// </summary>
    public class CTG_LockTube
    {
        /// <summary>
        /// Standard Win32 access, share, creation and flag values for CreateFile; only some of them
        /// are passed below.
        /// </summary>
        private const short FILE_ATTRIBUTE_NORMAL = 0X80;
        private const short INVALID_HANDLE_VALUE = -1;
        private const uint GENERIC_READ = 0X80000000;
        private const uint GENERIC_WRITE = 0X40000000;
        private const uint FILE_SHARE_READ = 0X00000001;
        private const uint FILE_FLAG_BACKUP_SEMANTICS = 0X02000000;
        private const uint FILE_FLAG_NO_BUFFERING = 0X20000000;
        private const uint CREATE_NEW = 1;
        private const uint CREATE_ALWAYS = 2;
        private const uint OPEN_EXISTING = 3;
        private const uint OPEN_ALWAYS = 4;

        /// <summary>
        /// SetLastError keeps the Win32 error code available after a failed call.
        /// </summary>
        [DllImportAttribute("kernel32.dll", EntryPoint = "CreateFile", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern SafeFileHandle CreateFile(string lpFileName,
                                                        uint dwDesiredAccess,
                                                        uint dwShareMode,
                                                        IntPtr lpSecurityAttributes,
                                                        uint dwCreationDisposition,
                                                        uint dwFlagsAndAttributes,
                                                        IntPtr hTemplateFile);

        /// <summary>
        /// 对Tube管道所对应的FCS文件进行锁定
        /// </summary>
        /// <param name="tube">ITube接口</param>
        /// <param name="FileName">Tube管道对应的FCS文件绝对路径名</param>
        public static void LockTubeFile(ITube tube, string FileName)
        {
            if (tube != null)
            {
                lock (tube.HandleGuardLock)
                {
                    // A tube that already holds a handle is treated as locked, so repeat calls
                    // keep the first handle and open nothing.
                    if (tube.HandleValue != null)
                    {
                        return;
                    }

                    // Opens an existing file only, with read access, sharing limited to reading,
                    // and no buffering.
                    tube.HandleValue = CreateFile(FileName,
                                                  GENERIC_READ,
                                                  FILE_SHARE_READ, 
                                                  IntPtr.Zero,
                                                  OPEN_EXISTING,
                                                  FILE_FLAG_NO_BUFFERING,
                                                  IntPtr.Zero);
                    // A file that is missing or open for writing elsewhere gives an invalid
                    // handle: none is kept, so a later call tries again.
                    if (tube.HandleValue.IsInvalid)
                    {
                        tube.HandleValue.Dispose();
                        tube.HandleValue = null;
                    }
                }
            }
        }

        /// <summary>
        /// 对Tube管道所对应的FCS文件解锁
        /// </summary>
        /// <param name="tube"></param>
        public static void UnlockTubeFile(ITube tube)
        {
            if (tube != null)
            {
                lock (tube.HandleGuardLock)
                {
                    // Closing the handle and setting HandleValue to null releases the file and
                    // lets a later LockTubeFile open it again; with no handle this does nothing.
                    if (tube.HandleValue != null)
                    {
                        tube.HandleValue.Close();
                        tube.HandleValue.Dispose();
                        tube.HandleValue = null;
                    }
                }
            }
        }
    }

}
