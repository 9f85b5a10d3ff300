/*
 * Carries the registration id returned for a notification registration.
 */
namespace BLL.ServiceAPI
{
	public class Notification_Register_Return
	{
		public Notification_Register_Return()
		{
		}

		public string RegistrationId { get; set; }
	}
}
