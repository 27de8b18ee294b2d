using System.Runtime.CompilerServices;
using Microsoft.VisualC;

namespace std
{
    /// <summary>
    /// Marks this as a native C++ type; CopyFrom passes both pointers unchanged to Module1.CopyAssign.
    /// </summary>
    [NativeCppClass]
    [DebugInfoInPDB]
    [MiscellaneousBits(64)]
    internal struct NativeAssigner
    {
        [SpecialName]
        public unsafe static void CopyFrom(NativeAssigner* destination, NativeAssigner* source)
        {
            Module1.CopyAssign(destination, source);
        }
    }
}
