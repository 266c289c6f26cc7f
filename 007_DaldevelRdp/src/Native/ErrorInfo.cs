namespace Daldevel.Rdp.Native
{
    /// <summary>
    /// A FreeRDP error code split into its class and type.
    /// </summary>
    public class ErrorInfo
    {
        public NativeRdp.ErrorClass Class { get; }

        public uint Type { get; }

        private ErrorInfo(NativeRdp.ErrorClass errorClass, uint type)
        {
            Class = errorClass;
            Type = type;
        }

        public static ErrorInfo FromErrorCode(uint code)
        {
            var errorClass = NativeRdp.GetErrorClass(code);

            return new ErrorInfo(errorClass < (uint)NativeRdp.ErrorClass.Unknown ? (NativeRdp.ErrorClass)errorClass : NativeRdp.ErrorClass.Unknown,
                NativeRdp.GetErrorType(code));
        }
    }
}
