/*
 * Declares secure storage calls that take no arguments and return nothing, so any stored values
 * stay inside the implementation.
 */
namespace Meldaro.Services.Util.Interfaces
{
	public interface IDeviceSecureStorage
	{
		public void CheckInitSecureStorage();
		public void GetSecureStorage();
		public void SetSecureStorage();
		public void ClearAllDeviceSecureStorage();
	}
}
