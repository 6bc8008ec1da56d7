// A plain stand-in for Unity's Collections package (Unity.Collections) so these scripts run here:
// fixed-capacity UTF-8 strings, converted from and to string.
using System;
using System.Text;

namespace Unity.Collections
{
    public struct FixedString128Bytes
    {
        private readonly string value;
        public FixedString128Bytes(string source) { value = FixedString.Check(source, 125); }
        public static implicit operator FixedString128Bytes(string s) => new(s);
        public override string ToString() => value ?? "";
    }

    public struct FixedString512Bytes
    {
        private readonly string value;
        public FixedString512Bytes(string source) { value = FixedString.Check(source, 509); }
        public static implicit operator FixedString512Bytes(string s) => new(s);
        public override string ToString() => value ?? "";
    }

    internal static class FixedString
    {
        // The capacity is the size less the two bytes that hold the length.
        internal static string Check(string source, int capacity) => Encoding.UTF8.GetByteCount(source) <= capacity
            ? source
            : throw new ArgumentException($"'{source}' is longer than {capacity} bytes of UTF-8");
    }
}
