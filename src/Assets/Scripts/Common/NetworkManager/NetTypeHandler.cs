namespace Rugs.XNet.Utility
{
    // Base class for all NetType Handler Bindings
    public abstract class NetTypeHandler
    {
        public float floatValue;
        public int intValue;
        public short shortValue;
        public bool boolValue;
        public abstract void Serialise(PackedBitWriter bw);
        public abstract void Deserialise(PackedBitReader br);
        public abstract int GetTypeIndex();
    }

    // Contains a NetType Handler instance to be used in a net message
    public class FieldDataBinding
    {
        NetTypeHandler netTypeBinding;

        public void Serialise(PackedBitWriter bw)
        {
            bw.Write((byte)netTypeBinding.GetTypeIndex(), 8);
            netTypeBinding.Serialise(bw);
        }

        public void Deserialise(PackedBitReader br)
        {
            netTypeBinding = CreateBindingFromIndex(br.ReadByte(8));
            netTypeBinding.Deserialise(br);
        }

        // Utility for deserialising a local instance of a NetTypeHandler
        // Note: made this a static method for easier management of adding new
        // NetTypeHandler Types
        static NetTypeHandler CreateBindingFromIndex(int index)
        {
            if (index == 0) return new FloatNetTypeHandler();
            else if (index == 1) return new IntNetTypeHandler();
            else if (index == 2) return new ShortNetTypeHandler();
            else if (index == 3) return new BoolNetTypeHandler();
            return null;
        }

        public void InitFloat() { netTypeBinding = new FloatNetTypeHandler(); }
        public void InitInt() { netTypeBinding = new IntNetTypeHandler(); }
        public void InitShort() { netTypeBinding = new ShortNetTypeHandler(); }
        public void InitBool() { netTypeBinding = new BoolNetTypeHandler(); }
        public void SetFloat(float var) { netTypeBinding.floatValue = var; }
        public void SetInt(int var) { netTypeBinding.intValue = var; }
        public void SetBool(bool var) { netTypeBinding.boolValue = var; }
        public void SetShort(short var) { netTypeBinding.shortValue = var; }
        public float GetFloat() { return netTypeBinding.floatValue; }
        public int GetInt() { return netTypeBinding.intValue; }
        public bool GetBool() { return netTypeBinding.boolValue; }
        public short GetShort() { return netTypeBinding.shortValue; }
    }


    // Class for handling Floats in Net Messages
    public class FloatNetTypeHandler : NetTypeHandler
    {
        public override void Serialise(PackedBitWriter bw) { bw.Write(floatValue, 32);}
        public override void Deserialise(PackedBitReader br) { floatValue = br.ReadFloat(32); }
        public override int GetTypeIndex() { return 0; }
    }

    // Class for handling Integers in Net Messages
    public class IntNetTypeHandler : NetTypeHandler
    {
        public override void Serialise(PackedBitWriter bw) { bw.Write(intValue); } 
        public override void Deserialise(PackedBitReader br) { intValue = br.ReadInt(32); }
        public override int GetTypeIndex() { return 1; }
    }

    // Class for handling Shorts in Net Messages
    public class ShortNetTypeHandler : NetTypeHandler
    {
        public override void Serialise(PackedBitWriter bw) { bw.Write(shortValue, 16); }
        public override void Deserialise(PackedBitReader br) { shortValue = br.ReadShort(16); }
        public override int GetTypeIndex() { return 2; }
    }

    // Class for handling Bools in Net Messages
    public class BoolNetTypeHandler : NetTypeHandler
    {
        public override void Serialise(PackedBitWriter bw) { bw.Write(boolValue); }
        public override void Deserialise(PackedBitReader br) { boolValue = br.ReadBool(); }
        public override int GetTypeIndex() { return 3; }
    }
}
