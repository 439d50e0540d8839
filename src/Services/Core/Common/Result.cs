// ApiResult, ServiceResult and DefaultResult are names the files use for this one result type.
global using ApiResult = SeldaLor.Services.Core.Common.Result;
global using ServiceResult = SeldaLor.Services.Core.Common.Result;
global using DefaultResult = SeldaLor.Services.Core.Common.Result;

namespace SeldaLor.Services.Core.Common
{
    /// <summary>
    /// The outcome of an SDK call: ErrorCode 0 is success, and Tag carries what the call returns.
    /// </summary>
    public class Result
    {
        public bool ReturnValue => ErrorCode == 0;

        public int ErrorCode { get; set; }

        public string ErrorMessage { get; set; }

        public object Tag { get; set; }
    }

    internal static class ErrorHandler
    {
        /// <summary>
        /// 100: setup has not completed; 8192: a required value is missing; 0xFFFFFF: the request
        /// failed or was not confirmed. A backend refusal carries its HTTP status and message.
        /// </summary>
        public static Result MakeErrorResult(int code, string message = null)
        {
            return new Result
            {
                ErrorCode = code,
                ErrorMessage = message ?? (code == 100 ? "Setup has not completed." : code == 8192 ? "A required value is missing." : "The request failed.")
            };
        }
    }
}
