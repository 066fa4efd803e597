// Stand-in for SimpleJSON's JSONArray: a JSON array. Reading past the end answers a missing node; giving that
// node a value puts it at that index (filling any gap with JSON nulls), so arrays can be built by index.
using System.Collections.Generic;
using System.Linq;

namespace SimpleJSON
{
    public class JSONArray : JSONNode
    {
        readonly List<JSONNode> items = new List<JSONNode>();

        public override JSONNode this[int index] =>
            index >= 0 && index < items.Count ? items[index] : new JSONMissing(index >= 0 ? this : null, null, index);

        public void Add(JSONNode item) => items.Add(item is null ? new JSONValue(null, JSONValue.Kind.Null) : item);

        /// <summary>
        /// SimpleJSON's own missing array node appends at the end, not at this index.
        /// </summary>
        internal void Put(int index, JSONNode item)
        {
            while (items.Count < index) Add(null);
            if (index < items.Count) items[index] = item;
            else Add(item);
        }

        public override int Count => items.Count;
        public override IEnumerable<JSONNode> Children => items.ToList();
        public override JSONArray AsArray => this;
    }
}
