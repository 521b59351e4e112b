/*
 * Builds UI automation ids by putting a control-kind tag (btn, swt, pop, lbl and so on) in front
 * of the given text turned into title case with its spaces removed.
 */
using System;

namespace DalleVik.Portable.Extensions
{
	public static class AutomationIdHelper
    {
		public static string GetButtonAutomationId(string text)
		{
			return $"btn{TextToTitleCase(text)}";
		}

		public static string GetSwitchAutomationId(string text)
		{
			return $"swt{TextToTitleCase(text)}";
		}

		public static string GetPopUpAutomationId(string text)
		{
			return $"pop{TextToTitleCase(text)}";
		}

		public static string GetSegmentAutomationId(string text)
		{
			return $"seg{TextToTitleCase(text)}";
		}

		public static string GetCustomControlAutomationId(string text)
		{
			return $"ctr{TextToTitleCase(text)}";
		}

		/// <summary>
		/// Unlike its siblings, this one is an extension method, so it can be called as
		/// text.GetLabelAutomationId().
		/// </summary>
		public static string GetLabelAutomationId(this string text)
		{
			return $"lbl{TextToTitleCase(text)}";
		}

		public static string GetTextBoxAutomationId(string text)
		{
			return $"txt{TextToTitleCase(text)}";
		}

		public static string GetTabAutomationId(string text)
		{
			return $"tab{TextToTitleCase(text)}";
		}

		public static string GetCustomRowAutomationId(string text)
		{
			return $"row{TextToTitleCase(text)}";
		}

		/// <summary>
		/// Spaces are removed after title-casing, so if ToTitleCase capitalizes each word, "save
		/// ride" becomes "SaveRide" and the button id becomes "btnSaveRide".
		/// </summary>
		static string TextToTitleCase(string text)
		{
			return text.ToTitleCase().Replace(" ", string.Empty);
		}
    }
}
