/*
 * Base64 encoding and decoding of strings through UTF-8 bytes; decoding input that is not valid
 * base64 throws FormatException.
 */
using System.Text;

namespace BFStringExceptions
{
	public static class StringExtiensions
	{
		public static string Base64Encode(this string o)
		{
			var encBuff = System.Text.Encoding.UTF8.GetBytes( o );
			return System.Convert.ToBase64String( encBuff );
		}

		public static string Base64Decode(this string o)
		{
			byte[] decbuff = System.Convert.FromBase64String( o );
			return System.Text.Encoding.UTF8.GetString( decbuff );
		}
	}
}
