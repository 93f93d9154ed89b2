/*
 * Wraps a single bool, byte, ushort, float or double behind the abstract Number, so callers can
 * read the stored value as any of seven types. Static factory methods choose the concrete
 * subclass. No factory or subclass stores a UInt32 or UInt64. Each subclass returns its value
 * unchanged for its own type and for wider integer and floating types. It maps bool to 1 or 0,
 * treats any nonzero value as true, and returns 0 from integer accessors narrower than, or not
 * integral like, its stored type rather than converting. The stored value never changes after
 * construction.
 */
using System;

namespace iTalkSync.Clients
{
    public abstract class Number
    {
        public abstract bool BoolValue();
        public abstract byte ByteValue();
        public abstract UInt16 UInt16Value();
        public abstract UInt32 UInt32Value();
        public abstract UInt64 UInt64Value();
        public abstract float FloatValue();
        public abstract double DoubleValue();
        /// <summary>
        /// Each factory returns the concrete subclass typed as Number, so only the accessors are
        /// visible to the caller.
        /// </summary>
        public static Number NumberWithBool(bool value)
        {
            return new BoolNumber(value);
        }
        public static Number NumberWithByte(byte value)
        {
            return new ByteNumber(value);
        }
        public static Number NumberWithUInt16(ushort value)
        {
            return new UInt16Number(value);
        }
        public static Number NumberWithFloat(float value)
        {
            return new FloatNumber(value);
        }
        public static Number NumberWithDouble(double value)
        {
            return new DoubleNumber(value);
        }
    }

    public class BoolNumber : Number
    {
        private bool _value;
        public BoolNumber(bool value)
        {
            this._value = value;
        }
        public override bool BoolValue()
        {
            return this._value;
        }
        public override byte ByteValue()
        {
            // true maps to 1 and false to 0 for every numeric accessor, so
            // BoolNumber(true).UInt64Value() is 1.
            return (byte)(this._value ? 1 : 0);
        }
        public override ushort UInt16Value()
        {
            return (ushort)(this._value ? 1 : 0);
        }
        public override uint UInt32Value()
        {
            return (uint)(this._value ? 1 : 0);
        }
        public override ulong UInt64Value()
        {
            return (ulong)(this._value ? 1 : 0);
        }
        public override float FloatValue()
        {
            return this._value ? 1 : 0;
        }
        public override double DoubleValue()
        {
            return this._value ? 1 : 0;
        }
    }

    public class ByteNumber : Number
    {
        private byte _value;
        public ByteNumber(byte value)
        {
            this._value = value;
        }
        public override bool BoolValue()
        {
            // Any nonzero byte counts as true, so 7 gives true and 0 gives false.
            return (this._value == 0 ? false : true);
        }
        public override byte ByteValue()
        {
            return this._value;
        }
        /// <summary>
        /// These are implicit widening conversions, so no byte value is lost.
        /// </summary>
        public override ushort UInt16Value()
        {
            return this._value;
        }
        public override uint UInt32Value()
        {
            return this._value;
        }
        public override ulong UInt64Value()
        {
            return this._value;
        }
        public override float FloatValue()
        {
            return this._value;
        }
        public override double DoubleValue()
        {
            return this._value;
        }
    }

    public class UInt16Number : Number
    {
        private UInt16 _value;
        public UInt16Number(UInt16 value)
        {
            this._value = value;
        }
        public override bool BoolValue()
        {
            return (this._value == 0 ? false : true);
        }
        public override byte ByteValue()
        {
            // Returns 0 whatever is stored, so both 5 and 300 give 0 here.
            return 0;
        }
        public override ushort UInt16Value()
        {
            return this._value;
        }
        public override uint UInt32Value()
        {
            return this._value;
        }
        public override ulong UInt64Value()
        {
            return this._value;
        }
        public override float FloatValue()
        {
            return this._value;
        }
        public override double DoubleValue()
        {
            return this._value;
        }
    }
    public class FloatNumber : Number
    {
        private float _value;
        public FloatNumber(float value)
        {
            this._value = value;
        }
        public override bool BoolValue()
        {
            // NaN compares unequal to 0 and so gives true, while -0.0 equals 0 and gives false.
            return (this._value == 0 ? false : true);
        }
        public override byte ByteValue()
        {
            // Every integer accessor returns 0 with no truncation, so
            // FloatNumber(3.7f).UInt32Value() is 0, not 3.
            return 0;
        }
        public override ushort UInt16Value()
        {
            return 0;
        }
        public override uint UInt32Value()
        {
            return 0;
        }
        public override ulong UInt64Value()
        {
            return 0;
        }
        public override float FloatValue()
        {
            return this._value;
        }
        public override double DoubleValue()
        {
            // Widening float to double is exact.
            return this._value;
        }
    }
    public class DoubleNumber : Number
    {
        private double _value;
        public DoubleNumber(double value)
        {
            this._value = value;
        }
        public override bool BoolValue()
        {
            // Same test as the float case: NaN is true, and both 0.0 and -0.0 are false.
            return (this._value == 0 ? false : true);
        }
        public override byte ByteValue()
        {
            // Every integer accessor returns 0 with no truncation, so
            // DoubleNumber(3.7).ByteValue() is 0, not 3.
            return 0;
        }
        public override ushort UInt16Value()
        {
            return 0;
        }
        public override uint UInt32Value()
        {
            return 0;
        }
        public override ulong UInt64Value()
        {
            return 0;
        }
        public override float FloatValue()
        {
            // The explicit narrowing cast rounds to the nearest float, and a magnitude beyond the
            // float range becomes infinity.
            return (float)this._value;
        }
        public override double DoubleValue()
        {
            return this._value;
        }
    }
}
