// Stand-in for nopCommerce's Nop.Core.NopException.
namespace Nop.Core;

/// <summary>
/// Exception of the application
/// </summary>
public partial class NopException : Exception
{
    public NopException(string message) : base(message)
    {
    }

    public NopException(string message, Exception innerException) : base(message, innerException)
    {
    }
}
