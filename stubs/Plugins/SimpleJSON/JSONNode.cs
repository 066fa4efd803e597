// Stand-in for SimpleJSON's JSONNode: the base of the node tree. Reading never fails: a key or index that is
// not there answers a "missing" node that compares equal to null, whose Value is "" and whose AsInt/AsFloat/AsBool
// are 0/0/false; giving it a value (AsInt = …, AsBool = …) adds it to the object or array it was asked from.
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;

namespace SimpleJSON
{
    public abstract class JSONNode
    {
        /// <summary>True for a missing node and for JSON null: such nodes compare equal to null.</summary>
        internal virtual bool IsNull => false;

        public virtual JSONNode this[string key]
        {
            // A missing node here is not a null reference, only equal to null: SimpleJSON's base
            // getter returns null itself.
            get => new JSONMissing(null, key, -1);
            // SimpleJSON's base setter ignores this instead of throwing.
            set => throw new System.InvalidOperationException("SimpleJSON: cannot set key '" + key + "' on a " + GetType().Name);
        }

        public virtual JSONNode this[int index] => new JSONMissing(null, null, index);

        /// <summary>The text of a string, number or bool; "" for objects, arrays, null and missing nodes.</summary>
        public virtual string Value => "";
        public virtual int Count => 0;
        public virtual IEnumerable<string> Keys => new string[0];
        public virtual IEnumerable<JSONNode> Children => new JSONNode[0];

        /// <summary>
        /// SimpleJSON's base setters ignore a value instead of throwing.
        /// </summary>
        public virtual int AsInt { get => 0; set => throw CannotHoldValue(); }
        public virtual float AsFloat { get => 0f; set => throw CannotHoldValue(); }
        public virtual bool AsBool { get => false; set => throw CannotHoldValue(); }

        /// <summary>This node if it is an array, else null (an empty array for missing and null nodes).</summary>
        public virtual JSONArray AsArray => null;
        /// <summary>This node if it is an object, else null (an empty object for missing and null nodes).</summary>
        public virtual JSONClass AsObject => null;

        System.Exception CannotHoldValue() => new System.InvalidOperationException("SimpleJSON: a " + GetType().Name + " cannot hold a single value");

        /// <summary>Compact JSON text of the node ("" for a missing node).</summary>
        public override string ToString() => JsonText.Write(this);

        /// <summary>Writes the node as UTF-8 JSON text; <see cref="LoadFromStream"/> reads it back.</summary>
        public void SaveToStream(Stream stream) => JsonText.Write(this, stream);

        /// <summary>Reads UTF-8 JSON text from the stream; malformed or empty text throws a JsonException.</summary>
        public static JSONNode LoadFromStream(Stream stream) => JsonText.Read(stream);

        /// <summary>Parses the TextAsset at Resources/&lt;path&gt;. A file that is absent or malformed is logged
        /// as an error and answers a missing node (== null, reads as empty).</summary>
        public static JSONNode LoadFromResources(string path)
        {
            var asset = UnityEngine.Resources.Load<UnityEngine.TextAsset>(path);
            JSONNode node = asset == null ? null : JSON.Parse(asset.text);
            if (!(node is null)) return node;
            UnityEngine.Debug.LogError("SimpleJSON: no JSON data at Resources/" + path);
            return new JSONMissing(null, null, -1);
        }

        public static implicit operator JSONNode(string s) => new JSONValue(s, s == null ? JSONValue.Kind.Null : JSONValue.Kind.String);
        public static implicit operator string(JSONNode node) => node is null || node.IsNull ? null : node.Value;

        public static bool operator ==(JSONNode a, object b)
        {
            if (ReferenceEquals(a, b)) return true;
            bool aNull = a is null || a.IsNull;
            bool bNull = b is null || (b is JSONNode n && n.IsNull);
            return aNull && bNull;
        }

        public static bool operator !=(JSONNode a, object b) => !(a == b);
        public override bool Equals(object obj) => this == obj;
        public override int GetHashCode() => RuntimeHelpers.GetHashCode(this);
    }
}
