// Stand-in for SimpleJSON's JSONClass: a JSON object whose members keep the order they were added or read in.
// It is read by key and by position, and enumerates as key/value pairs.
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace SimpleJSON
{
    public class JSONClass : JSONNode, IEnumerable<KeyValuePair<string, JSONNode>>
    {
        readonly List<string> order = new List<string>();
        readonly Dictionary<string, JSONNode> members = new Dictionary<string, JSONNode>();

        public override JSONNode this[string key]
        {
            get => key != null && members.TryGetValue(key, out var node) ? node : new JSONMissing(this, key, -1);
            set
            {
                if (!members.ContainsKey(key)) order.Add(key);
                members[key] = value is null ? new JSONValue(null, JSONValue.Kind.Null) : value;
            }
        }

        /// <summary>The member at this position, or a missing node past the end.</summary>
        public override JSONNode this[int index] =>
            index >= 0 && index < order.Count ? members[order[index]] : new JSONMissing(null, null, index);

        public override int Count => order.Count;
        public override IEnumerable<string> Keys => order.ToList();
        public override IEnumerable<JSONNode> Children => order.Select(k => members[k]).ToList();
        public override JSONClass AsObject => this;

        public IEnumerator<KeyValuePair<string, JSONNode>> GetEnumerator() =>
            order.Select(k => new KeyValuePair<string, JSONNode>(k, members[k])).ToList().GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
