/*
 * Declares AppException, a class holding nothing but an empty constructor.
 */
namespace Norveren.Cloud
{
	public class AppException
	{
		public AppException()
		{
		}
	}
}
