using System.Text.Json.Serialization;

using MIROLOR.Sdk.Net.Domain.Api;
using MIROLOR.Sdk.Net.Domain.Radio;

namespace MIROLOR.Sdk.Net.Core.Api.Models;

[JsonSourceGenerationOptions(PropertyNamingPolicy = JsonKnownNamingPolicy.CamelCase, PropertyNameCaseInsensitive = true)]
[JsonSerializable(typeof(PostCallsignResponse))]
[JsonSerializable(typeof(List<Transceiver>))]
[JsonSerializable(typeof(List<CrossCoupleGroup>))]
[JsonSerializable(typeof(List<Station>))]
[JsonSerializable(typeof(SignInRequest))]
[JsonSerializable(typeof(SignInResponse))]
internal partial class ApiJsonContext : JsonSerializerContext
{
}
