using System;

namespace OEM_Helper
{
	public class InputBox
	{
		/// <summary>
		/// Asks for a line of text; returns "" on Cancel.
		/// </summary>
		public static string Show(string prompt, string title, string defaultResponse)
		{
			return Microsoft.VisualBasic.Interaction.InputBox(prompt, title, defaultResponse);
		}
	}
}
