using Helper.Proxy;

namespace Helper
{
	public static class Global
	{
		public static Settings Settings = new Settings();

		/// <summary>
		/// The proxy that the front end creates and uses.
		/// </summary>
		public static AvServiceProxy Proxy;

		/// <summary>
		/// Nothing in this library registers or starts a trial.
		/// </summary>
		public static bool IsRegistered = false;
		public static bool TrialExpired = true;
	}
}
