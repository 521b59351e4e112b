/*
 * Holds three notification switches: app notifications disabled, text, and email.
 */
using System.ComponentModel.DataAnnotations;

namespace DalleVik.Portable.Models
{
	public class NotificationPreferences
	{
        public bool AppDisabled { get; set; }

        public bool Text { get; set; }

        public bool Email { get; set; }
	}
}
