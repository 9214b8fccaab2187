/*
 * Names four processor architectures, each pinned to a fixed integer code.
 */
namespace UIHelpers.WIM
{
    public enum Architectures
    {
        /// <summary>
        /// Explicit values keep each code stable if members are reordered.
        /// </summary>
        X86 = 0,
        AMD64 = 1,
        IA64 = 2,
        ARM = 3
    }
}
