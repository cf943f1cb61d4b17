/*
 * Error codes, as GL constants, that the GetError delegate returns.
 */
namespace Solteto.Backend.Platform.OpenGL.Enumeration;

public enum GLErrorCode
{
    /// <summary>
    /// NoError is zero, which GetError returns when no error is pending; any other value names the
    /// first recorded error.
    /// </summary>
    NoError                     = 0x0000,
    InvalidEnum                 = 0x0500,
    InvalidValue                = 0x0501,
    InvalidOperation            = 0x0502,
    StackOverflow               = 0x0503,
    StackUnderflow              = 0x0504,
    OutOfMemory                 = 0x0505,
    InvalidFramebufferOperation = 0x0506,
}
