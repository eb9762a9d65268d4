using System;

namespace VerticalPlatform.Core.Services
{
	/// <summary>
	/// Hands out the platform's service classes.
	/// </summary>
	public static class ServiceFactory
	{
		public static T CreateService<T>() where T : class
		{
			return (T)Activator.CreateInstance(typeof(T));
		}
	}
}
