// Stand-in for the SimpleJSON plug-in: only the members that the project's scripts call, handing
// the work on to System.Text.Json.
using System.Text.Json.Nodes;

namespace SimpleJSON
{
	public class JSONNode
	{
		internal JsonNode m_node;

		public static JSONNode Parse(string aJSON)
		{
			return new JSONNode { m_node = JsonNode.Parse(aJSON) };
		}

		/// <summary>
		/// The member of that name; null when the object has none.
		/// </summary>
		public JSONNode this[string aKey]
		{
			get
			{
				JsonNode member = m_node.AsObject()[aKey];
				return member == null ? null : new JSONNode { m_node = member };
			}
			set { m_node.AsObject()[aKey] = value == null ? null : value.m_node.DeepClone(); }
		}

		public static implicit operator JSONNode(string s)
		{
			return new JSONNode { m_node = JsonValue.Create(s) };
		}

		/// <summary>
		/// A string's own text, or any other value as JSON; null for a missing member.
		/// </summary>
		public static implicit operator string(JSONNode d)
		{
			if (d == null)
			{
				return null;
			}
			string s;
			return d.m_node is JsonValue && d.m_node.AsValue().TryGetValue(out s) ? s : d.m_node.ToJsonString();
		}

		public override string ToString()
		{
			return m_node.ToJsonString();
		}
	}

	public class JSONClass : JSONNode
	{
		public JSONClass()
		{
			m_node = new JsonObject();
		}
	}
}
