/*
 * Defines the console window type as an empty class with a constructor that does nothing.
 */
namespace SsMgmtAgentNamespace
{
	using System.Windows.Forms;
	
	public class SsConsoleMainWindow
	{
		public SsConsoleMainWindow()
		{
			return;
		}
	}
}
