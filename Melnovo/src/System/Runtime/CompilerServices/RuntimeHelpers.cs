/*
 * Supplies the array slicing that C# range expressions such as arr[1..3] rely on, copying the
 * selected elements into a new array.
 */
namespace System.Runtime.CompilerServices {
    internal static class RuntimeHelpers {
        public static T[] GetSubArray<T>(T[] array, Range range) {
            if (array == null) {
                throw new ArgumentNullException();
            }
            (int offset, int length) = range.GetOffsetAndLength(array.Length);
            // Otherwise, e.g. a string[] passed as object[], the copy is made with the array's
            // real element type so it keeps that type.
            if (default(T) != null || typeof(T[]) == array.GetType()) {
                if (length == 0) {
                    return Array.Empty<T>();
                }
                T[] subArray = new T[length];
                Array.Copy(array, offset, subArray, 0, length);
                return subArray;
            }
            T[] elementTypedSubArray = (T[])Array.CreateInstance(array.GetType().GetElementType(), length);
            Array.Copy(array, offset, elementTypedSubArray, 0, length);
            return elementTypedSubArray;
        }
    }
}
