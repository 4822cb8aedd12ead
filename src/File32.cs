/*
 * Wraps kernel32 file calls through P/Invoke to read and write files by raw Win32 handle. The
 * static helpers each open a file, move its bytes through a 1000-byte buffer, close the handle,
 * and return the bytes, the ASCII-decoded lines or a success flag. An instance instead keeps one
 * handle from its constructor in the public handle field, and Read, Write and Position all act on
 * that handle. The class has no finalizer, so only Close releases it.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;

internal class File32
{
    #region DLL Imports

    [DllImport("kernel32", SetLastError = true)]
    static extern bool CloseHandle(IntPtr hFile);

    [DllImport("kernel32", SetLastError = true)]
    static extern IntPtr CreateFile(string filename, uint desiredAccess, uint shareMode, uint attributes, uint creationDisposition, uint flagsAndAttributes, uint templateFile);

    [DllImport("kernel32", SetLastError = true)]
    static unsafe extern bool WriteFile(IntPtr hFile, void* lpBuffer, int nBytesToRead, int* nBytesRead, int overlapped);

    [DllImport("kernel32", SetLastError = true)]
    static unsafe extern bool ReadFile(IntPtr hFile, void* lpBuffer, int nBytesToRead, int* nBytesRead, int overlapped);

    [DllImport("Kernel32.dll", SetLastError = true, CharSet = CharSet.Auto)]
    private static unsafe extern UInt32 SetFilePointer([In] IntPtr hFile, [In] Int32 lDistanceToMove, [Optional] Int32* lpDistanceToMoveHigh, [In] EMoveMethod dwMoveMethod);

    #endregion

    #region Constants

    /// <summary>
    /// Passed straight to SetFilePointer as the point the distance is measured from: file start,
    /// current position or file end.
    /// </summary>
    public enum EMoveMethod : uint
    {
        Begin = 0,
        Current = 1,
        End = 2
    }

    private const uint GENERIC_READ = 0x80000000;
    private const uint GENERIC_WRITE = 0x40000000;
    private const uint CREATE_ALWAYS = 2;
    private const uint OPEN_EXISTING = 3;
    private const uint OPEN_ALWAYS = 4;
    private const uint FILE_FLAG_SEQUENTIAL_SCAN = 0x08000000;
    private const uint FILE_FLAG_RANDOM_ACCESS = 0x10000000;
    private const uint GENERIC_ALL = 0x10000000;
    private const uint FILE_SHARE_READ = 0x00000001;
    private const uint FILE_SHARE_WRITE = 0x00000002;
    private const uint FILE_SHARE_DELETE = 0x00000004;
    private static readonly IntPtr INVALID_HANDLE_VALUE = new IntPtr(-1);

    #endregion

    /// <summary>
    /// Holds whatever CreateFile returned in the constructor, which is INVALID_HANDLE_VALUE if the
    /// open failed.
    /// </summary>
    public IntPtr handle;

    #region Static members

    public static string[] ReadAllLines(string FileName)
    {
        // Read access to an existing file only, so a read-only file can be read and a missing
        // path is not created; a file that can't be opened throws.
        IntPtr tempHandle = CreateFile(FileName, File32.GENERIC_READ, File32.FILE_SHARE_READ | File32.FILE_SHARE_WRITE | File32.FILE_SHARE_DELETE, 0, File32.OPEN_EXISTING, File32.FILE_FLAG_RANDOM_ACCESS, 0);
        if (tempHandle == File32.INVALID_HANDLE_VALUE)
            throw new System.IO.IOException("Unable to open " + FileName);

        List<Byte> tempList = new List<Byte>();
        Byte[] buffer = new Byte[1000];

        int tempRead = 0;
        // Reading goes on only while a call fills the whole buffer, and a short read ends the
        // loop. A 2500-byte file reads 1000, 1000, then 500: two blocks are added here and 500
        // bytes after the loop. A 2000-byte file ends on a read of 0, so the resize adds nothing.
        while ((tempRead = File32.Read(tempHandle, buffer, 0, 1000)) == 1000)
        {
            // add the full buffer size.
            tempList.AddRange(buffer);
        }
        File32.CloseHandle(tempHandle);

        // resize the buffer to the last block.
        Array.Resize(ref buffer, tempRead);

        // add the last block.
        tempList.AddRange(buffer);

        // ASCII decoding turns any byte above 127 into '?'.
        String strTemp = Encoding.ASCII.GetString(tempList.ToArray());
        // Lines split only on Environment.NewLine, so a lone "\n" stays inside a line.
        // RemoveEmptyEntries drops blank lines, so the array can hold fewer lines than the file
        // has.
        return strTemp.Split(new string[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
    }

    public static Byte[] ReadAllBytes(string FileName)
    {
        // As in ReadAllLines: an existing file, opened for reading.
        IntPtr tempHandle = CreateFile(FileName, File32.GENERIC_READ, File32.FILE_SHARE_READ | File32.FILE_SHARE_WRITE | File32.FILE_SHARE_DELETE, 0, File32.OPEN_EXISTING, File32.FILE_FLAG_RANDOM_ACCESS, 0);
        if (tempHandle == File32.INVALID_HANDLE_VALUE)
            throw new System.IO.IOException("Unable to open " + FileName);

        List<Byte> tempList = new List<Byte>();
        Byte[] buffer = new Byte[1000];

        int tempRead = 0;
        // The buffer is reused for every read, so each full block must be copied into the list
        // before the next read overwrites it.
        while ((tempRead = File32.Read(tempHandle, buffer, 0, 1000)) == 1000)
        {
            // add the full buffer size.
            tempList.AddRange(buffer);
        }
        File32.CloseHandle(tempHandle);

        // resize the buffer to the last block.
        Array.Resize(ref buffer, tempRead);

        // add the last block.
        tempList.AddRange(buffer);

        return tempList.ToArray();
    }

    public static bool WriteAllBytes(string FileName, Byte[] TheDataBytes)
    {
        // CREATE_ALWAYS empties an existing file, so nothing of a longer old file stays behind.
        IntPtr tempHandle = CreateFile(FileName, File32.GENERIC_READ | File32.GENERIC_WRITE, File32.FILE_SHARE_READ | File32.FILE_SHARE_WRITE | File32.FILE_SHARE_DELETE, 0, File32.CREATE_ALWAYS, File32.FILE_FLAG_RANDOM_ACCESS, 0);

        // The whole array goes to one WriteFile call, and success means it reported every byte
        // written.
        int tempWritten = File32.Write(tempHandle, TheDataBytes, 0, TheDataBytes.Length);
        File32.CloseHandle(tempHandle);

        if (tempWritten == TheDataBytes.Length)
            return true;

        return false;
    }

    /// <summary>
    /// The fixed statement pins the buffer so the garbage collector cannot move it during the
    /// native call. p + offset is where the first byte lands, and the result is the count ReadFile
    /// reported in r, which stays 0 if nothing was read.
    /// </summary>
    private static int Read(IntPtr handle, byte[] buffer, int offset, int count)
    {
        int r = 0;
        unsafe
        {
            fixed (byte* p = buffer)
            {
                ReadFile(handle, p + offset, count, &r, 0);
            }
        }
        return r;
    }

    /// <summary>
    /// Pins the buffer the same way as Read and returns the byte count WriteFile reported.
    /// </summary>
    private static int Write(IntPtr handle, byte[] buffer, int offset, int count)
    {
        int r = 0;
        unsafe
        {
            fixed (byte* p = buffer)
            {
                WriteFile(handle, p + offset, count, &r, 0);
            }
        }
        return r;
    }
    #endregion

    #region Constructor

    /// <summary>
    /// OPEN_ALWAYS opens an existing file or creates an empty one. The share flags let other
    /// handles read, write or delete the file while this one is open.
    /// </summary>
    public File32(string file)
    {
        handle = File32.CreateFile(file, File32.GENERIC_READ | File32.GENERIC_WRITE, File32.FILE_SHARE_READ | File32.FILE_SHARE_WRITE | File32.FILE_SHARE_DELETE, 0, File32.OPEN_ALWAYS, File32.FILE_FLAG_RANDOM_ACCESS, 0);
    }

    #endregion

    #region Member Functions

    /// <summary>
    /// Reads from the handle's current position and advances it by the bytes read, so repeated
    /// calls continue through the file.
    /// </summary>
    public int Read(byte[] buffer, int offset, int count)
    {
        int r = 0;
        unsafe
        {
            fixed (byte* p = buffer)
            {
                File32.ReadFile(handle, p + offset, count, &r, 0);
            }
        }
        return r;
    }

    /// <summary>
    /// Writes at the current position and advances it, overwriting or extending the file.
    /// </summary>
    public int Write(byte[] buffer, int offset, int count)
    {
        int w = 0;
        unsafe
        {
            fixed (byte* p = buffer)
            {
                File32.WriteFile(handle, p + offset, count, &w, 0);
            }
        }
        return w;
    }

    /// <summary>
    /// Returns CloseHandle's result, and any exception becomes false.
    /// </summary>
    public bool Close()
    {
        try
        {
            return (File32.CloseHandle(handle));
        }
        catch
        {
        }
        return false;
    }

    #endregion

    #region Member Properties

    /// <summary>
    /// Only the low 32 bits of the file position pass through this property. For example, after
    /// writing 10 bytes from position 0, the getter returns 10.
    /// </summary>
    public unsafe int Position
    {
        set
        {
            // The high part is set to 0, so value is taken as an offset from the start of the
            // file.
            int tempPosH = 0;
            File32.SetFilePointer(this.handle, value, &tempPosH, EMoveMethod.Begin);
        }
        get
        {
            // Moving 0 bytes from Current leaves the position unchanged and returns it.
            return ((int)File32.SetFilePointer(this.handle, 0, null, EMoveMethod.Current));
        }
    }
    #endregion
}
