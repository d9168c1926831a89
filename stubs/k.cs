// Stand-in for the program's hidden string store. It decodes nothing and holds no text: each
// hidden string comes back as its own number, an opaque token distinct from every other.

internal static class k
{
	public static string bb(int id)
	{
		return id.ToString(System.Globalization.CultureInfo.InvariantCulture);
	}
}
