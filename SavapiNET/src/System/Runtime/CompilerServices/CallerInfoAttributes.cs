namespace System.Runtime.CompilerServices
{
    /// <summary>
    /// Supplies the name of the calling member to an optional parameter.
    /// </summary>
    internal sealed class CallerMemberNameAttribute : Attribute
    {
    }

    /// <summary>
    /// Supplies the source file path of the caller to an optional parameter.
    /// </summary>
    internal sealed class CallerFilePathAttribute : Attribute
    {
    }

    /// <summary>
    /// Supplies the source line number of the caller to an optional parameter.
    /// </summary>
    internal sealed class CallerLineNumberAttribute : Attribute
    {
    }
}
