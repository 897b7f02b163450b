namespace brireria.Core.Device.Model.Protocol
{
    /// <summary>
    /// Result of a device or HTTPS call. IsSuccess is stored, not derived from Code: an error may
    /// carry code 0 (a success without data). Message is the readable text; OriginalMessage and
    /// OriginalData are the raw gateway message and data (JSON), passed through unchanged.
    /// </summary>
    public class ResultData<T>
    {
        public bool IsSuccess { get; set; }

        public int Code { get; set; }

        public string? Message { get; set; }

        public T? Data { get; set; }

        public string? OriginalMessage { get; set; }

        public string? OriginalData { get; set; }

        /// <summary>
        /// Serial number of the device the call was for.
        /// </summary>
        public string? Sn { get; set; }

        public static ResultData<T> Success(T? data, string? message = null, string? originalData = null, string? sn = null)
        {
            return Create(0, data, message, originalData, sn);
        }

        public static ResultData<T> Error(int code, string? message, string? originalData = null, string? sn = null)
        {
            var result = Create(code, default, message, originalData, sn);
            result.IsSuccess = false;
            return result;
        }

        /// <summary>
        /// Succeeds when the code is 0.
        /// </summary>
        public static ResultData<T> Create(int code, T? data, string? message, string? originalData, string? sn)
        {
            return new ResultData<T>
            {
                IsSuccess = code == 0,
                Code = code,
                Data = data,
                Message = message,
                OriginalMessage = message,
                OriginalData = originalData,
                Sn = sn
            };
        }
    }
}
