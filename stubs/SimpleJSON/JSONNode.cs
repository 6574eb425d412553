// Stand-in for SimpleJSON's JSONNode (outside code): the members the game reads, with the
// parsing handed on to System.Text.Json.
using System.Text.Json;

namespace SimpleJSON
{
	public class JSONNode
	{
		private readonly JsonElement element;

		private JSONNode( JsonElement element ) { this.element = element; }

		public static JSONNode Parse( string aJSON )
		{
			return new JSONNode( JsonDocument.Parse( aJSON ).RootElement );
		}

		// A missing key gives an empty node, whose Value is empty and AsInt 0.
		public JSONNode this[string aKey]
		{
			get
			{
				JsonElement child;
				return element.ValueKind == JsonValueKind.Object && element.TryGetProperty( aKey, out child ) ? new JSONNode( child ) : new JSONNode( default( JsonElement ) );
			}
		}

		public string Value
		{
			get
			{
				if( element.ValueKind == JsonValueKind.String ) return element.GetString();
				return element.ValueKind == JsonValueKind.Undefined ? string.Empty : element.GetRawText();
			}
		}

		public int AsInt
		{
			get
			{
				int v;
				return int.TryParse( Value, out v ) ? v : 0;
			}
		}
	}
}
