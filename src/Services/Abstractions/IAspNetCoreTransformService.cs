/*
 * Rewrites a MessageResponse for a request; the result filter sends its return value, even null.
 */
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc.Filters;
using Melnoren.Models;

namespace Melnoren.Logging.Services.Abstractions;

public interface IAspNetCoreTransformService
{
    Task<MessageResponse?> TransformAsync(FilterContext context, MessageResponse response);
}
