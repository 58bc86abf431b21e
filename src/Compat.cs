/*
 * Gives .NET Framework 4.8 the few newer .NET APIs the forms call, so their lines compile
 * unchanged: Math.Clamp, Application.SetHighDpiMode with HighDpiMode, and deconstructing a
 * KeyValuePair in a foreach.
 */
namespace KeyShield;

/// <summary>DPI modes named by ApplicationConfiguration.</summary>
public enum HighDpiMode
{
    SystemAware,
}

internal static class Compat
{
    extension(Math)
    {
        public static int Clamp(int value, int min, int max) => value < min ? min : value > max ? max : value;
    }

    extension(Application)
    {
        /// <summary>
        /// .NET Framework takes its DPI awareness from the manifest, not at run time, so this
        /// reports that no mode was applied.
        /// </summary>
        public static bool SetHighDpiMode(HighDpiMode mode) => false;
    }

    public static void Deconstruct<TKey, TValue>(this KeyValuePair<TKey, TValue> pair, out TKey key, out TValue value)
    {
        key = pair.Key;
        value = pair.Value;
    }
}
