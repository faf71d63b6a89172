/*
 * Turns an int role value into a string of role names.
 */
using Meldaro.Models.Models;

namespace Meldaro.Services.Util.Interfaces
{
	public interface IRoleNameUtilService
	{
		string GetRoleNames(int myRole);
	}
}
