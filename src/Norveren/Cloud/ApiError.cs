namespace Norveren.Cloud
{
	public enum ApiError
	{
		AUTH_INCORRECT_LOGIN = 401
	}
}
