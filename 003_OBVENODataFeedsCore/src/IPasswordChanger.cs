/*
 * Changes a password without a return value. Success or the exception arrives through one of the
 * two events.
 */
namespace OBVENO.DataFeedsCore
{
	using System;

	public interface IPasswordChanger
	{
		event Action PasswordChangedSuccessfully;
		event Action<Exception> PasswordChangingFailed;

		void ChangePassword(string oldPassword, string newPassword);
	}
}
