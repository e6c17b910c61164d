/*
 * Same shape as StringIteratorBase, with copy assignment forwarding both pointers to Module1.avi.
 */
using Microsoft.VisualC;
using System.Runtime.CompilerServices;

namespace std {
[NativeCppClass][DebugInfoInPDB][Microsoft.VisualC.MiscellaneousBits(64)]
internal struct VectorIteratorBase{
	[SpecialName]
	public unsafe static void CopyAssign(VectorIteratorBase* a, VectorIteratorBase* b){
		Module1.avi(a, b);
	}
}
}
