/*
 * Pairs an audio backend identifier with its display name as an immutable value.
 */
namespace MIROLOR.Sdk.Net.Domain.Audio;
public sealed record AudioBackendInfo(AudioBackend Id, string Name);
