/*
 * A 4-byte native string value whose copy and destroy operations forward to
 * Module1.StringConstruct and Module1.StringDestruct.
 */
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;

[StructLayout(LayoutKind.Sequential, Size = 4)]
[NativeCppClass]
internal struct String
{
    [SpecialName]
    public static unsafe void Copy(String* target, String* source)
    {
        Module1.StringConstruct(target, source);
    }

    [SpecialName]
    public static unsafe void Destroy(String* value)
    {
        Module1.StringDestruct(value);
    }
}
