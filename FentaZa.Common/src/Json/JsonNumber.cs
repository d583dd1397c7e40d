using System;
using System.Linq;

namespace FentaZa.Common.Json
{
    /// <summary>
    /// Represents a number in JSON.
    /// </summary>
    [Serializable]
    [System.Diagnostics.DebuggerDisplay("{_value}")]
    public sealed class JsonNumber : JsonTypeSkeleton,
        IJsonNumber,
        IEquatable<IJsonNumber>,
        IEquatable<double>,
        IComparable<IJsonNumber>,
        IComparable<double>,
        IFormattable
    {
        /// <summary>
        /// Only the constructor sets this, so an instance never changes. Every integer overload
        /// goes through double, so long and ulong values above 2^53 lose precision:
        /// 9007199254740993 is stored as 9007199254740992.
        /// </summary>
        private double _value;

        /// <summary>
        /// Creates a new number.
        /// </summary>
        /// <param name="value">The value to create a number with.</param>
        public JsonNumber(byte value) : this((double)value) { }

        /// <summary>
        /// Creates a new number.
        /// </summary>
        /// <param name="value">The value to create a number with.</param>
        [CLSCompliant(false)]
        public JsonNumber(sbyte value) : this((double)value) { }

        /// <summary>
        /// Creates a new number.
        /// </summary>
        /// <param name="value">The value to create a number with.</param>
        public JsonNumber(short value) : this((double)value) { }

        /// <summary>
        /// Creates a new number.
        /// </summary>
        /// <param name="value">The value to create a number with.</param>
        [CLSCompliant(false)]
        public JsonNumber(ushort value) : this((double)value) { }

        /// <summary>
        /// Creates a new number.
        /// </summary>
        /// <param name="value">The value to create a number with.</param>
        public JsonNumber(int value) : this((double)value) { }

        /// <summary>
        /// Creates a new number.
        /// </summary>
        /// <param name="value">The value to create a number with.</param>
        [CLSCompliant(false)]
        public JsonNumber(uint value) : this((double)value) { }

        /// <summary>
        /// Creates a new number.
        /// </summary>
        /// <param name="value">The value to create a number with.</param>
        public JsonNumber(long value) : this((double)value) { }

        /// <summary>
        /// Creates a new number.
        /// </summary>
        /// <param name="value">The value to create a number with.</param>
        [CLSCompliant(false)]
        public JsonNumber(ulong value) : this((double)value) { }

        /// <summary>
        /// Creates a new number.
        /// </summary>
        /// <param name="value">The value to create a number with.</param>
        public JsonNumber(double value)
            : base(JsonTypeCode.Number)
        {
            // JSON has no literal for NaN or infinity. Rejecting them here means every instance
            // can be written as a valid JSON number.
            if (Double.IsInfinity(value) || Double.IsNegativeInfinity(value) || Double.IsNaN(value))
                throw new ArgumentOutOfRangeException("value");

            _value = value;
        }

        /// <summary>
        /// Writes a number to the specified writer.
        /// </summary>
        /// <param name="writer">The writer to write this value to.</param>
        public override void Write(IJsonWriter writer)
        {
            if (writer == null)
                throw new ArgumentNullException("writer");

            // The invariant-culture text always uses a period as the decimal separator. For
            // example, 1.5 writes "1.5" even when the current culture uses a comma.
            writer.WriteValue(ToString());
        }

        /// <summary>
        /// Returns a string that represents the current number.
        /// </summary>
        /// <returns>A string representation of this number.</returns>
        public override string ToString()
        {
            return Value.ToString("R", System.Globalization.CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Returns a string representation of the current number using the specified format information.
        /// </summary>
        /// <param name="format">The format to use.</param>
        /// <param name="formatProvider">The format provider to use.</param>
        /// <returns>A string representation of this number.</returns>
        public string ToString(string format, IFormatProvider formatProvider)
        {
            // Unlike ToString(), this uses the caller's provider, so its output may contain a
            // comma separator and does not belong in JSON text.
            return Value.ToString(format, formatProvider);
        }

        /// <summary>
        /// Gets whether this number is equal to another object.
        /// </summary>
        /// <param name="obj">The other object to compare this one to.</param>
        /// <returns>True if this number is equal to the other object, false otherwise.</returns>
        public override bool Equals(object obj)
        {
            if (obj == null)
                return false;

            // This requires an exact type match. Another IJsonNumber implementation with the same
            // value is unequal here, though Equals(IJsonNumber) would call it equal.
            if (!(obj.GetType() == GetType()))
                return false;

            return Equals((JsonNumber)obj);
        }

        /// <summary>
        /// Gets whether this number is equal to another.
        /// </summary>
        /// <param name="other">The other number to compare this one to.</param>
        /// <returns>True if the two numbers are equivalent; otherwise the method returns false.</returns>
        public bool Equals(JsonNumber other)
        {
            // other != null goes through the overloaded operator. That reaches the static Equals,
            // which compares references first, so this does not recurse.
            return other != null && Value == other.Value;
        }

        /// <summary>
        /// Gets whether this number is equal to another.
        /// </summary>
        /// <param name="other">The other number to compare this one to.</param>
        /// <returns>True if the two numbers are equivalent; otherwise the method returns false.</returns>
        public bool Equals(IJsonNumber other)
        {
            return other != null && Value == other.Value;
        }

        /// <summary>
        /// Indicates whether the current number instance is equal to the specified number.
        /// </summary>
        /// <param name="other">The number to compare with this instance.</param>
        /// <returns>True if the two values are equal; otherwise, false.</returns>
        public bool Equals(double other)
        {
            // The comparison is exact, so 0.1 + 0.2 does not equal 0.3. Zero and negative zero are
            // equal.
            return Value == other;
        }

        /// <summary>
        /// Compares the current instance with another number of the same type and returns an integer that indicates whether the current instance precedes, follows, or occurs in the same position in the sort order as the other number.
        /// </summary>
        /// <param name="other">A number to compare to this one.</param>
        /// <returns>
        /// Less than zero if this number precedes <paramref name="other" /> in the sort order or if <paramref name="other" /> is null; zero if they occur in the same position; greater than zero if this number follows <paramref name="other" />.
        /// </returns>
        public int CompareTo(JsonNumber other)
        {
            // A null other yields -1, so a non-null number always sorts before null.
            return other != null ? Value.CompareTo(other.Value) : -1;
        }

        /// <summary>
        /// Compares the current instance with another number of the same type and returns an integer that indicates whether the current instance precedes, follows, or occurs in the same position in the sort order as the other number.
        /// </summary>
        /// <param name="other">A number to compare to this one.</param>
        /// <returns>
        /// Less than zero if this number precedes <paramref name="other" /> in the sort order or if <paramref name="other" /> is null; zero if they occur in the same position; greater than zero if this number follows <paramref name="other" />.
        /// </returns>
        public int CompareTo(IJsonNumber other)
        {
            return other != null ? Value.CompareTo(other.Value) : -1;
        }

        /// <summary>
        /// Compares the current instance with a number and returns an integer that indicates whether the current instance precedes, follows, or occurs in the same position in the sort order as the other number.
        /// </summary>
        /// <param name="other">A number to compare with this instance.</param>
        /// <returns>
        /// Less than zero if this number precedes <paramref name="other" /> in the sort order; zero if they occur in the same position; greater than zero if this number follows <paramref name="other" />.
        /// </returns>
        public int CompareTo(double other)
        {
            // This follows Double.CompareTo, under which NaN would sort first, though an instance
            // never holds NaN.
            return Value.CompareTo(other);
        }

        /// <summary>
        /// Returns the hash code for this number.
        /// </summary>
        /// <returns>A 32-bit signed integer hash code.</returns>
        public override int GetHashCode()
        {
            return Value.GetHashCode();
        }

        /// <summary>
        /// Gets the associated double value for this number.
        /// </summary>
        public double Value
        {
            get { return _value; }
        }


        /// <summary>
        /// These shared instances can be reused freely because their value never changes after
        /// construction.
        /// </summary>
        public static readonly JsonNumber MinValue = new JsonNumber(Double.MinValue);
        public static readonly JsonNumber Zero = new JsonNumber(0);
        public static readonly JsonNumber MaxValue = new JsonNumber(Double.MaxValue);

        /// <summary>
        /// Determines whether the specified object instances are considered equal.
        /// </summary>
        /// <param name="a">The first value to compare.</param>
        /// <param name="b">The second value to compare.</param>
        /// <returns>true if objA is the same instance as objB or if both are null references or if objA.equals(objB) returns true; otherwise, false.</returns>
        public static bool Equals(JsonNumber a, JsonNumber b)
        {
            if (ReferenceEquals(a, b))
                return true;

            // The object casts keep these null checks off the overloaded ==, which would call back
            // into this method.
            if ((object)a == null || (object)b == null)
                return false;

            return a.Value == b.Value;
        }

        /// <summary>
        /// Determines whether the specified number instances are considered equal.
        /// </summary>
        /// <param name="a">The first value to compare.</param>
        /// <param name="b">The second value to compare.</param>
        /// <returns>true if objA is the same instance as objB or if both are null references or if objA.equals(objB) returns true; otherwise, false.</returns>
        public static bool operator ==(JsonNumber a, JsonNumber b)
        {
            return Equals(a, b);
        }

        /// <summary>
        /// Determines whether the specified number instances are not considered equal.
        /// </summary>
        /// <param name="a">The first value to compare.</param>
        /// <param name="b">The second value to compare.</param>
        /// <returns>true if objA is not considered equal to objB; otherwise, false.</returns>
        public static bool operator !=(JsonNumber a, JsonNumber b)
        {
            return !Equals(a, b);
        }

        /// <summary>
        /// Converts a value to a JsonNumber.
        /// </summary>
        /// <param name="value">The value to convert.</param>
        /// <returns>A JsonNumber instance representing the value.</returns>
        public static implicit operator JsonNumber(byte value)
        {
            return new JsonNumber(value);
        }

        /// <summary>
        /// Converts a value to a JsonNumber.
        /// </summary>
        /// <param name="value">The value to convert.</param>
        /// <returns>A JsonNumber instance representing the value.</returns>
        [CLSCompliant(false)]
        public static implicit operator JsonNumber(sbyte value)
        {
            return new JsonNumber(value);
        }

        /// <summary>
        /// Converts a value to a JsonNumber.
        /// </summary>
        /// <param name="value">The value to convert.</param>
        /// <returns>A JsonNumber instance representing the value.</returns>
        public static implicit operator JsonNumber(short value)
        {
            return new JsonNumber(value);
        }

        /// <summary>
        /// Converts a value to a JsonNumber.
        /// </summary>
        /// <param name="value">The value to convert.</param>
        /// <returns>A JsonNumber instance representing the value.</returns>
        [CLSCompliant(false)]
        public static implicit operator JsonNumber(ushort value)
        {
            return new JsonNumber(value);
        }

        /// <summary>
        /// Converts a value to a JsonNumber.
        /// </summary>
        /// <param name="value">The value to convert.</param>
        /// <returns>A JsonNumber instance representing the value.</returns>
        public static implicit operator JsonNumber(int value)
        {
            return new JsonNumber(value);
        }

        /// <summary>
        /// Converts a value to a JsonNumber.
        /// </summary>
        /// <param name="value">The value to convert.</param>
        /// <returns>A JsonNumber instance representing the value.</returns>
        [CLSCompliant(false)]
        public static implicit operator JsonNumber(uint value)
        {
            return new JsonNumber(value);
        }

        /// <summary>
        /// Converts a value to a JsonNumber.
        /// </summary>
        /// <param name="value">The value to convert.</param>
        /// <returns>A JsonNumber instance representing the value.</returns>
        public static implicit operator JsonNumber(long value)
        {
            return new JsonNumber(value);
        }

        /// <summary>
        /// Converts a value to a JsonNumber.
        /// </summary>
        /// <param name="value">The value to convert.</param>
        /// <returns>A JsonNumber instance representing the value.</returns>
        [CLSCompliant(false)]
        public static implicit operator JsonNumber(ulong value)
        {
            return new JsonNumber(value);
        }

        /// <summary>
        /// Converts a value to a JsonNumber.
        /// </summary>
        /// <param name="value">The value to convert.</param>
        /// <returns>A JsonNumber instance representing the value.</returns>
        public static implicit operator JsonNumber(double value)
        {
            // NaN or infinity throws ArgumentOutOfRangeException, so an implicit conversion from
            // double can fail.
            return new JsonNumber(value);
        }

        /// <summary>
        /// Converts a value to a JsonNumber.
        /// </summary>
        /// <param name="value">The value to convert.</param>
        /// <returns>A JsonNumber instance representing the value.</returns>
        public static implicit operator JsonNumber(JsonNull value)
        {
            // A JSON null converts to a null JsonNumber instead of failing the conversion.
            return null;
        }

        /// <summary>
        /// Converts a value from within a JsonNumber to its native CLR type.
        /// </summary>
        /// <param name="value">The JsonNumber instance to convert.</param>
        /// <returns>The CLR value associated with the JsonNumber.</returns>
        public static explicit operator double(JsonNumber value)
        {
            // This null check uses the overloaded ==. The exception carries no parameter name.
            if (value == null)
                throw new ArgumentNullException();

            return value.Value;
        }

        /// <summary>
        /// Converts a value from within a JsonNumber to its native CLR type.
        /// </summary>
        /// <param name="value">The JsonNumber instance to convert.</param>
        /// <returns>The CLR value associated with the JsonNumber.</returns>
        public static explicit operator byte(JsonNumber value)
        {
            if (value == null)
                throw new ArgumentNullException();

            // Narrowing casts truncate toward zero: 3.9 gives 3 and -3.9 gives -3. In an unchecked
            // context, a value outside the target range, such as 300 for byte, gives an
            // unspecified result instead of throwing.
            return (byte)value.Value;
        }

        /// <summary>
        /// Converts a value from within a JsonNumber to its native CLR type.
        /// </summary>
        /// <param name="value">The JsonNumber instance to convert.</param>
        /// <returns>The CLR value associated with the JsonNumber.</returns>
        [CLSCompliant(false)]
        public static explicit operator sbyte(JsonNumber value)
        {
            if (value == null)
                throw new ArgumentNullException();

            return (sbyte)value.Value;
        }

        /// <summary>
        /// Converts a value from within a JsonNumber to its native CLR type.
        /// </summary>
        /// <param name="value">The JsonNumber instance to convert.</param>
        /// <returns>The CLR value associated with the JsonNumber.</returns>
        public static explicit operator short(JsonNumber value)
        {
            if (value == null)
                throw new ArgumentNullException();

            return (short)value.Value;
        }

        /// <summary>
        /// Converts a value from within a JsonNumber to its native CLR type.
        /// </summary>
        /// <param name="value">The JsonNumber instance to convert.</param>
        /// <returns>The CLR value associated with the JsonNumber.</returns>
        [CLSCompliant(false)]
        public static explicit operator ushort(JsonNumber value)
        {
            if (value == null)
                throw new ArgumentNullException();

            return (ushort)value.Value;
        }

        /// <summary>
        /// Converts a value from within a JsonNumber to its native CLR type.
        /// </summary>
        /// <param name="value">The JsonNumber instance to convert.</param>
        /// <returns>The CLR value associated with the JsonNumber.</returns>
        public static explicit operator int(JsonNumber value)
        {
            if (value == null)
                throw new ArgumentNullException();

            return (int)value.Value;
        }

        /// <summary>
        /// Converts a value from within a JsonNumber to its native CLR type.
        /// </summary>
        /// <param name="value">The JsonNumber instance to convert.</param>
        /// <returns>The CLR value associated with the JsonNumber.</returns>
        [CLSCompliant(false)]
        public static explicit operator uint(JsonNumber value)
        {
            if (value == null)
                throw new ArgumentNullException();

            return (uint)value.Value;
        }

        /// <summary>
        /// Converts a value from within a JsonNumber to its native CLR type.
        /// </summary>
        /// <param name="value">The JsonNumber instance to convert.</param>
        /// <returns>The CLR value associated with the JsonNumber.</returns>
        public static explicit operator long(JsonNumber value)
        {
            if (value == null)
                throw new ArgumentNullException();

            return (long)value.Value;
        }

        /// <summary>
        /// Converts a value from within a JsonNumber to its native CLR type.
        /// </summary>
        /// <param name="value">The JsonNumber instance to convert.</param>
        /// <returns>The CLR value associated with the JsonNumber.</returns>
        [CLSCompliant(false)]
        public static explicit operator ulong(JsonNumber value)
        {
            if (value == null)
                throw new ArgumentNullException();

            // Negative values lie outside ulong's range, so only numbers from 0 upward convert
            // meaningfully here.
            return (ulong)value.Value;
        }
    }
}
