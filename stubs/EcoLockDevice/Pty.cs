// Stands in for the lock (a device): the lock's USB serial port, played by a pseudo-terminal that
// is opened through libc.
using System.Runtime.InteropServices;

sealed class Pty : IDisposable
{
    private const int O_RDWR = 2, O_NOCTTY = 0x100, POLLIN = 1;

    [StructLayout(LayoutKind.Sequential)]
    private struct PollFd { public int Fd; public short Events; public short Revents; }

    [DllImport("libc", SetLastError = true)] private static extern int posix_openpt(int flags);
    [DllImport("libc", SetLastError = true)] private static extern int grantpt(int fd);
    [DllImport("libc", SetLastError = true)] private static extern int unlockpt(int fd);
    [DllImport("libc")] private static extern IntPtr ptsname(int fd);
    [DllImport("libc", SetLastError = true)] private static extern int open(string path, int flags);
    [DllImport("libc")] private static extern int close(int fd);
    [DllImport("libc", SetLastError = true)] private static extern nint read(int fd, byte[] buffer, nint count);
    [DllImport("libc", SetLastError = true)] private static extern nint write(int fd, byte[] buffer, nint count);
    [DllImport("libc", SetLastError = true)] private static extern int poll([In, Out] PollFd[] fds, nuint count, int timeout);
    [DllImport("libc")] private static extern int tcgetattr(int fd, byte[] termios);
    [DllImport("libc")] private static extern int tcsetattr(int fd, int when, byte[] termios);
    [DllImport("libc")] private static extern void cfmakeraw(byte[] termios);

    private readonly int _master;
    private readonly int _slave;

    public string SlaveName { get; }

    public Pty()
    {
        _master = posix_openpt(O_RDWR | O_NOCTTY);
        if (_master < 0 || grantpt(_master) != 0 || unlockpt(_master) != 0)
            throw new IOException("no pseudo-terminal: errno " + Marshal.GetLastWin32Error());
        SlaveName = Marshal.PtrToStringAnsi(ptsname(_master))!;
        // The lock keeps its own end open too, so the master never reads a hang-up while no
        // program has the port open; raw mode passes every byte through unchanged.
        _slave = open(SlaveName, O_RDWR | O_NOCTTY);
        var termios = new byte[256];
        tcgetattr(_slave, termios);
        cfmakeraw(termios);
        tcsetattr(_slave, 0, termios);
    }

    /// <summary>Returns what the program sent, or nothing when timeoutMs passed in silence.</summary>
    public byte[] Read(int timeoutMs)
    {
        var fds = new[] { new PollFd { Fd = _master, Events = POLLIN } };
        if (poll(fds, 1, timeoutMs) <= 0)
            return [];
        var buffer = new byte[4096];
        nint count = read(_master, buffer, buffer.Length);
        if (count > 0)
            return buffer[..(int)count];
        Thread.Sleep(timeoutMs);
        return [];
    }

    public void Write(byte[] data)
    {
        for (int offset = 0; offset < data.Length;)
        {
            nint count = write(_master, data[offset..], data.Length - offset);
            if (count <= 0)
                throw new IOException("write to pseudo-terminal failed: errno " + Marshal.GetLastWin32Error());
            offset += (int)count;
        }
    }

    public void Dispose()
    {
        close(_slave);
        close(_master);
    }
}
