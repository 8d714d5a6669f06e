// Stand-in for the maker's package Melnoren.Models, which no registry serves. Only the members
// that Melnoren.Logging calls are here.
namespace Melnoren.Models;

public class MessageResponse
{
    public string Code { get; set; } = string.Empty;
    public string Message { get; set; } = string.Empty;
}
