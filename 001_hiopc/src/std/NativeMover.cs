using System.Runtime.CompilerServices;
using Microsoft.VisualC;

namespace std
{
    /// <summary>
    /// Marks this as a native C++ type; MoveFrom passes both pointers unchanged to Module1.MoveAssign.
    /// </summary>
    [NativeCppClass]
    [DebugInfoInPDB]
    [MiscellaneousBits(64)]
    internal struct NativeMover
    {
        [SpecialName]
        public unsafe static void MoveFrom(NativeMover* destination, NativeMover* source)
        {
            Module1.MoveAssign(destination, source);
        }
    }
}
