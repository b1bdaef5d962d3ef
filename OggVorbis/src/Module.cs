/*
 * Declares native entry points for C runtime file and memory calls, Win32 events and waits,
 * DirectSound device creation and Ogg Vorbis decoding, plus one managed seek helper. PreserveSig
 * hands each native return value back unchanged, so callers must check status codes themselves
 * rather than expect exceptions.
 */
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using System.Security;

unsafe class Module
{
    /// <summary>
    /// SuppressUnmanagedCodeSecurity skips the per-call security stack walk on every native call
    /// declared below.
    /// </summary>
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    public static extern int ftell(_iobuf* p0);
    
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    public static extern int fclose(_iobuf* p0);
    
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    public static extern uint fread(void* p0, uint p1, uint p2, _iobuf* p3);
    
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    public static extern double ov_time_total(OggVorbis_File* p0, int p1);
    
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    public static extern int SetEvent(void* p0);
    
    /// <summary>
    /// Opens a Vorbis stream over an already opened C file; p2 and p3 pass initial bytes and their
    /// count, and a nonzero result means the open failed.
    /// </summary>
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    public static extern int ov_open(_iobuf* p0, OggVorbis_File* p1, sbyte* p2, int p3);
    
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    public static extern int ov_clear(OggVorbis_File* p0);
    
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    public static extern int ov_time_seek(OggVorbis_File* p0, double p1);
    
    /// <summary>
    /// Decodes PCM into p1 up to p2 bytes; p3 to p5 select endianness, word size and signedness,
    /// and p6 receives the current logical bitstream.
    /// </summary>
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    public static extern int ov_read(OggVorbis_File* p0, sbyte* p1, int p2, int p3, int p4, int p5, int* p6);
    
    /// <summary>
    /// Waits on p0 handles from the array p1, where p2 selects waiting for all handles and p3 is
    /// the timeout in milliseconds.
    /// </summary>
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    public static extern uint WaitForMultipleObjects(uint p0, void** p1, int p2, uint p3);
    
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    public static extern int DirectSoundCreate8(_GUID* p0, IDirectSound8** p1, IUnknown* p2);
    
    /// <summary>
    /// The @ prefix lets the C# keyword new serve as the method name.
    /// </summary>
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    public static extern void* @new(uint p0);
    
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    public static extern int fseek(_iobuf* p0, int p1, int p2);
    
    /// <summary>
    /// p1 selects manual reset, p2 the initial signaled state and p3 an optional event name.
    /// </summary>
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    public static extern void* CreateEventA(_SECURITY_ATTRIBUTES* p0, int p1, int p2, sbyte* p3);
    
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    public static extern int CloseHandle(void* p0);
    
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    public static extern void delete(void* p0);
    
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    public static extern void free(void* p0);
    
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    public static extern void* realloc(void* p0, uint p1);
    
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    public static extern void* malloc(uint p0);
    
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    public static extern vorbis_info* ov_info(OggVorbis_File* p0, int p1);
    
    /// <summary>
    /// Returns -1 for a null file instead of passing it to fseek. The offset cast keeps only the
    /// low 32 bits, so 4294967296 arrives as 0.
    /// </summary>
    public static int fseek_wrap(_iobuf* f, long off, int whence)
    {
        return f == null ? -1 : fseek(f, (int)off, whence);
        
    }
    
}
