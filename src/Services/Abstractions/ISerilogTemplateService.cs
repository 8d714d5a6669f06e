/*
 * Supplies a log output template as a single string.
 */
namespace Melnoren.Logging.Services.Abstractions;

public interface ISerilogTemplateService
{
    string GetTemplate();
}
