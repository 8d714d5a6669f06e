/*
 * Read-only view of the current request that RequestEnricher copies onto log events; the enricher
 * reads the other members only after HasContext returns true.
 */
namespace Melnoren.Logging.Services.Abstractions;

using System;
using System.Collections.Generic;

internal interface IRequestContextService
{
    Dictionary<string, string> Headers { get; }
    string Path { get; }
    string? Query { get; }
    string Method { get; }
    string? ContentType { get; }
    long ContentLength { get; }
    object? Payload { get; }
    string? Host { get; }
    string? Ip { get; }
    string? UserAgent { get; }
    DateTime StartTime { get; }
    string? OriginalPath { get; }

    bool HasContext();
}
