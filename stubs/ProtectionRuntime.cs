/*
 * Stand-in for the protection runtime that a protector puts into the assembly to hide its strings,
 * methods and exception types. This build ships none of them: it decodes nothing, holds no hidden
 * text and maps no index to a method, so every hidden member stays hidden.
 */
using System.Reflection;

namespace LicenseForge.Core;

public static class ProtectedStrings
{
    /// <summary>This build ships no protected string table, so every id reads as null.</summary>
    public static string Read(Assembly assembly, int id) => null!;
}

public static class ProtectedMethods
{
    /// <summary>This build ships no protected method bodies.</summary>
    public static Delegate GetDelegate(Assembly assembly, int index)
        => throw new NotSupportedException($"Protected method {index} is not part of this build.");
}

public static class ExceptionMethods
{
    /// <summary>The real type behind each index is hidden; one general type carries the message.</summary>
    public static Exception Create(Assembly assembly, int index, string message) => new InvalidOperationException(message);
}

[AttributeUsage(AttributeTargets.All)]
public sealed class ProtectedMethodAttribute : Attribute
{
    public bool Rename { get; set; }
}

public static class Source
{
    public static readonly string Exe = "";
    public static readonly string Sr = "";
    public static readonly string Ru = "";
}
