/*
 * Static front for DualParameters: each call fetches the service through GetService and forwards
 * to it. A null string is saved as an empty string, and integers as their ToString text.
 */
namespace GalreBex
{
	public static class Parameters
	{
		private static DualParameters parameters { get => DualParameters.GetService(); }

		public static void ClearPreFlight()
		{
			DualParameters.ClearPreFlight();
		}

		public static string GetParameter(string name)
		{
			return parameters.GetParameter(name);
		}

		public static void SaveParameter(string name, string paramValue)
		{
			parameters.SaveParameter(name, paramValue ?? "");
		}

		public static void SaveParameter(string name, int paramValue)
		{
			parameters.SaveParameter(name, paramValue.ToString());
		}
	}
}
