// Stand-in: a managed COM IStream over a file or bytes, as the Windows host hands one to the
// parsers of 003_OpenXmlTools. Only Read and Stat are called; the other members are not supported.
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;

namespace Stubs
{
    public class ComStream : IStream
    {
        private readonly Stream mStream;

        public ComStream(string path) : this(File.ReadAllBytes(path)) { }

        public ComStream(byte[] bytes)
        {
            mStream = new MemoryStream(bytes, false);
        }

        public void Read(byte[] pv, int cb, IntPtr pcbRead)
        {
            int total = 0, n;
            while (total < cb && (n = mStream.Read(pv, total, cb - total)) > 0)
                total += n;
            if (pcbRead != IntPtr.Zero)
                Marshal.WriteInt32(pcbRead, total);
        }

        public void Stat(out STATSTG pstatstg, int grfStatFlag)
        {
            pstatstg = new STATSTG { cbSize = mStream.Length, type = 2 };
        }

        /// <summary>
        /// These members throw NotSupportedException in this stub, whereas a full IStream carries
        /// them out, so any caller that writes or seeks fails here.
        /// </summary>
        public void Write(byte[] pv, int cb, IntPtr pcbWritten) { throw new NotSupportedException(); }
        public void Seek(long dlibMove, int dwOrigin, IntPtr plibNewPosition) { throw new NotSupportedException(); }
        public void SetSize(long libNewSize) { throw new NotSupportedException(); }
        public void CopyTo(IStream pstm, long cb, IntPtr pcbRead, IntPtr pcbWritten) { throw new NotSupportedException(); }
        public void Commit(int grfCommitFlags) { throw new NotSupportedException(); }
        public void Revert() { throw new NotSupportedException(); }
        public void LockRegion(long libOffset, long cb, int dwLockType) { throw new NotSupportedException(); }
        public void UnlockRegion(long libOffset, long cb, int dwLockType) { throw new NotSupportedException(); }
        public void Clone(out IStream ppstm) { throw new NotSupportedException(); }
    }
}
