/*
 * Three status values: ok, closed, or error.
 */
namespace MIROLOR.Sdk.Net.Domain.Audio;

/// <summary>
/// Ok is 0 and Closed is 1, while Error is set explicitly to -1.
/// </summary>
internal enum SourceStatus { Ok, Closed, Error = -1 }
