// Replaces NiceJson, outside code that no registry serves: its nodes, with the parsing and
// writing handed on to System.Text.Json.
using System.Text.Json;

namespace NiceJson
{
    public class JsonNode
    {
        private readonly System.Text.Json.Nodes.JsonNode node;

        internal JsonNode(System.Text.Json.Nodes.JsonNode node)
        {
            this.node = node;
        }

        /// <summary>
        /// A JsonArray for a JSON array, a JsonNode for any other JSON value, null for other text.
        /// </summary>
        public static JsonNode ParseJsonString(string text)
        {
            System.Text.Json.Nodes.JsonNode node;
            try
            {
                node = System.Text.Json.Nodes.JsonNode.Parse(text);
            }
            catch (JsonException)
            {
                return null;
            }
            return node is System.Text.Json.Nodes.JsonArray ? new JsonArray(node) : new JsonNode(node);
        }

        public string ToJsonString()
        {
            return node == null ? "null" : node.ToJsonString();
        }

        public string ToJsonPrettyPrintString()
        {
            return node == null ? "null" : node.ToJsonString(new JsonSerializerOptions { WriteIndented = true });
        }
    }

    public class JsonArray : JsonNode
    {
        internal JsonArray(System.Text.Json.Nodes.JsonNode node) : base(node)
        {
        }
    }
}
