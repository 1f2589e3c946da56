/*
 * Settings cell that only runs SettingCell's Initialize on construction.
 */
using Xamarin.Forms;

namespace GalreBex
{
	public class InfoCell : SettingCell
	{
		public InfoCell()
		{
			Initialize();
		}
	}
}
