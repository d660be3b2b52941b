/*
 * Numeric kinds of a Variable's value; each kind also comes as a pointer to it.
 */
namespace Core
{
    internal enum DataType
    {
        Byte,
        Sbyte,
        Short,
        UShort,
        Int,
        UInt,
        Long,
        ULong,
        Float,
        Double,
        BytePtr,
        SbytePtr,
        ShortPtr,
        UShortPtr,
        IntPtr,
        UIntPtr,
        LongPtr,
        ULongPtr,
        FloatPtr,
        DoublePtr
    }
}
