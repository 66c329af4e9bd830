namespace System.Runtime.InteropServices.ComTypes
{
    // Not in the framework here; Utils.ConvertComStream passes the default flag to IStream.Stat.
    public enum STATFLAG { STATFLAG_DEFAULT = 0 }
}
