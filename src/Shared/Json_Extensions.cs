namespace YourBand.Shared
{
	/// <summary>
	/// Extension forms of the Constants JSON helpers.
	/// </summary>
	public static class Json_Extensions
	{
		public static string Json_SerializeObject(this object value, bool indented = false)
		{
			return Constants.Json_SerializeObject(value, indented);
		}
		public static T Json_DeserializeObject<T>(this string json)
		{
			return Constants.Json_DeserializeObject<T>(json);
		}
	}
}
