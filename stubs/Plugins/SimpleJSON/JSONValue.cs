// Stand-ins for the single-value nodes behind SimpleJSON's JSONNode: a string, number, bool or null (JSONValue),
// and the missing node answered for a key or index that is not there (JSONMissing). Numbers keep their text in
// invariant culture; AsBool reads true/false, a number (non-zero is true) or any other non-empty text as true.
using System.Collections.Generic;
using System.Globalization;

namespace SimpleJSON
{
    internal sealed class JSONValue : JSONNode
    {
        internal enum Kind { String, Number, Bool, Null }

        internal Kind kind;
        internal string text;

        internal JSONValue(string text, Kind kind) { this.text = text ?? ""; this.kind = kind; }

        internal override bool IsNull => kind == Kind.Null;
        public override string Value => kind == Kind.Null ? "" : text;

        public override int AsInt
        {
            get
            {
                if (kind == Kind.Bool) return text == "true" ? 1 : 0;
                if (int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out int i)) return i;
                return double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out double d) && !double.IsNaN(d)
                    ? (int)System.Math.Clamp(System.Math.Truncate(d), int.MinValue, int.MaxValue) : 0;
            }
            set { kind = Kind.Number; text = value.ToString(CultureInfo.InvariantCulture); }
        }

        public override float AsFloat
        {
            get
            {
                if (kind == Kind.Bool) return text == "true" ? 1f : 0f;
                return float.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out float f) ? f : 0f;
            }
            set
            {
                // NaN and the infinities are not JSON numbers: they are kept as strings, which AsFloat reads back.
                kind = float.IsFinite(value) ? Kind.Number : Kind.String;
                text = value.ToString(CultureInfo.InvariantCulture);
            }
        }

        public override bool AsBool
        {
            get
            {
                if (kind == Kind.Null || text.Length == 0) return false;
                if (bool.TryParse(text.Trim(), out bool b)) return b;
                if (double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out double d)) return d != 0;
                return true;
            }
            set { kind = Kind.Bool; text = value ? "true" : "false"; }
        }

        public override JSONArray AsArray => kind == Kind.Null ? new JSONArray() : null;
        public override JSONClass AsObject => kind == Kind.Null ? new JSONClass() : null;
    }

    /// <summary>The node for a key or index that is not there. It compares equal to null and reads as empty;
    /// given a value, it becomes that member of the object or array it came from (and reads as the value).</summary>
    internal sealed class JSONMissing : JSONNode
    {
        readonly JSONNode parent;   // JSONClass, JSONArray, another JSONMissing, or null when detached
        readonly string key;
        readonly int index;
        JSONNode made;              // what this slot holds once something was put in it

        internal JSONMissing(JSONNode parent, string key, int index) { this.parent = parent; this.key = key; this.index = index; }

        internal override bool IsNull => made is null || made.IsNull;
        internal JSONNode Made => made;

        JSONNode Make(JSONNode node)
        {
            if (!(made is null)) return made;
            made = node;
            switch ((object)parent) // (object): JSONNode's conversion to string would make this a switch on strings
            {
                case JSONClass obj: obj[key] = node; break;
                case JSONArray arr: arr.Put(index, node); break;
                case JSONMissing up when key != null: up.Make(new JSONClass())[key] = node; break;
                case JSONMissing up: (up.Make(new JSONArray()) as JSONArray)?.Put(index, node); break;
            }
            return made;
        }

        JSONNode Value0 => Make(new JSONValue("", JSONValue.Kind.Null));

        public override JSONNode this[string key]
        {
            get => made is null ? new JSONMissing(this, key, -1) : made[key];
            set => Make(new JSONClass())[key] = value;
        }

        public override JSONNode this[int index] =>
            made is null ? new JSONMissing(index >= 0 ? this : null, null, index) : made[index];

        public override string Value => made is null ? "" : made.Value;
        public override int Count => made is null ? 0 : made.Count;
        public override IEnumerable<string> Keys => made is null ? new string[0] : made.Keys;
        public override IEnumerable<JSONNode> Children => made is null ? new JSONNode[0] : made.Children;

        public override int AsInt { get => made is null ? 0 : made.AsInt; set => Value0.AsInt = value; }
        public override float AsFloat { get => made is null ? 0f : made.AsFloat; set => Value0.AsFloat = value; }
        public override bool AsBool { get => made is null ? false : made.AsBool; set => Value0.AsBool = value; }

        public override JSONArray AsArray => made is null ? new JSONArray() : made.AsArray;
        public override JSONClass AsObject => made is null ? new JSONClass() : made.AsObject;
    }
}
