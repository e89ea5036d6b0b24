// Stand-in for SimpleJSON: parse, look up a key, set its value, write back; hands on to System.Text.Json.Nodes.
using System.Text.Json.Nodes;

namespace SimpleJSON
{
    public class JSONNode
    {
        JsonNode node;
        JsonObject parent;
        string key;

        internal JSONNode(JsonNode node, JsonObject parent = null, string key = null)
        {
            this.node = node;
            this.parent = parent;
            this.key = key;
        }

        public JSONNode this[string key] => new JSONNode(node?[key], node as JsonObject, key);

        public string Value
        {
            get => node?.ToString();
            set { node = value; parent[key] = node; }
        }

        public override string ToString() => node?.ToJsonString();
    }

    public static class JSON
    {
        public static JSONNode Parse(string json) => new JSONNode(JsonNode.Parse(json));
    }
}
