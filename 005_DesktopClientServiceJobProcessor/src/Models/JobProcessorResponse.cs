/*
 * Result of a job processor call: a result code that must be present in the JSON, plus dynamic
 * data that may carry a message.
 */
using DesktopClient.Service.JobProcessor.Exceptions;
using Newtonsoft.Json;

namespace DesktopClient.Service.JobProcessor.Models;

public class JobProcessorResponse
{
    [JsonProperty("result", Required = Required.Always)]
    public ResultCode Result { get; init; }

    [JsonProperty("data")]
    public dynamic Data { get; init; }
    
    [JsonIgnore]
    public string ErrorMessage => Data.message == null ? string.Empty : (string)Data.message; 

    /// <summary>
    /// The error code and codes from invalidArgument up to, but excluding, sendingFailed (101–102)
    /// throw with true. sendingFailed (103) throws with false. ok and any other value return. For
    /// example, 102 throws (message, true).
    /// </summary>
    public void EnsureSuccessResult()
    {
        string message = Data.message == null ? string.Empty : (string)Data.message;
        switch (Result)
        {
            case ResultCode.error:
            case >= ResultCode.invalidArgument and < ResultCode.sendingFailed:
                throw new JobProcessorException(message, true);
            case not ResultCode.sendingFailed:
                return;
        }
                
        throw new JobProcessorException(message , false);
    }

    /// <summary>
    /// Stricter than EnsureSuccessResult: only ok counts, so an unlisted code returns false here
    /// but does not throw there.
    /// </summary>
    public bool IsSuccess() => Result == ResultCode.ok;

    public enum ResultCode
    {
        ok,
        error,
        invalidArgument = 101,
        invalidJob = 102,
        sendingFailed = 103,
    }
}
