// Stand-in for the maker's package Melnoren.Helpers, which no registry serves. Only the members
// that Melnoren.Logging calls are here.
namespace Melnoren.Helpers;

public static class ObjectExtensions
{
    /// <summary>
    /// The DateTime the value holds, else DateTime.Now.
    /// </summary>
    public static DateTime GetDateTime(this object? value) =>
        value is DateTime dateTime ? dateTime : DateTime.Now;
}
