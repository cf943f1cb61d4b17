using System.Reflection;

using Solteto.Logging;

namespace Solteto.Backend;

/// <summary>
/// Helpers for <see cref="Assembly"/>
/// </summary>
public static class LyAssembly
{
    private static readonly Logger Logger = LoggerFactory.GetLogger();

    /// <summary>
    /// <see cref="Assembly.Load(string)"/>
    /// </summary>
    public static Assembly Load(string name)
    {
        Assembly assembly = Assembly.Load(name);
        Logger.Debug("Successfully loaded assembly: {}", assembly);
        return assembly;
    }
    
}
