namespace Setup
{
	public static class LabelSetup
	{
		/// <summary>
		/// The product's label without spaces, used in folder and pipe names.
		/// </summary>
		public const string LabelNameNoSpace = "HelperAv";
	}
}
