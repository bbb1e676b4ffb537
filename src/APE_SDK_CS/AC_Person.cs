/*
 * Fixed 3116-byte native person record whose two static set overloads pass raw pointers to native
 * code: one copies a record, the other initializes one.
 */
using System.Runtime.InteropServices;

namespace Ixdalin.APE.SDK
{
    [StructLayout(LayoutKind.Sequential, Size = 3116)]
    unsafe internal struct AC_Person
    {
        public static void set(AC_Person* lvalue, AC_Person* rvalue)
        {
            APENative.CopyPerson(lvalue, rvalue);
        }

        public static void set(AC_Person* lvalue)
        {
            APENative.InitPerson(lvalue);
        }
    }
}
