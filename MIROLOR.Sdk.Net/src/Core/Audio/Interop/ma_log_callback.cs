
namespace MIROLOR.Sdk.Net.Core.Audio.Interop;

internal struct ma_log_callback
{
    /// <summary>
    /// The delegate passed in must stay referenced elsewhere for as long as native code can call
    /// this pointer.
    /// </summary>
    public IntPtr onLog; // Function pointer set with ma_log_register_callback(); len is the length of the log message in bytes, including the null terminator.
    public IntPtr pUserData;

    public void SetLogCallback(ma_log_callback_proc callback)
    {
        onLog = MarshalHelper.GetFunctionPointerForDelegate(callback);
    }
}
