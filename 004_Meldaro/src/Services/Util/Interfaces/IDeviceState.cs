/*
 * Declares a network reachability check plus an event that carries the new connection status as a
 * bool.
 */
using Meldaro.Models.Database;

namespace Meldaro.Services.Util.Interfaces
{
	public interface IDeviceState
	{
		bool IsNetworkReachable();

		event System.EventHandler<bool> ConnectionStatusChange;
	}
}
