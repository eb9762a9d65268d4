#region Using Directives

using System;
using MelraDex.Web.UI;
using VerticalPlatform.Core;
using MelraDex.Web;
using MelraDex.Web.Providers;
using VerticalPlatform.Core.Data.Entities;
#endregion

namespace ObmeMex.Modules.User
{
	/// <summary>
	/// Module for the password recovery.
	/// </summary>
	public class PasswordRecovery : ModuleBase
	{
		#region Event Handlers

		/// <summary>
		/// Overriding the OnLoad method.
		/// </summary>
		/// <param name="e"></param>
		protected override void OnLoad(EventArgs e)
		{
			// Only base loading runs; this module adds no behaviour of its own.
			base.OnLoad(e);
		}
		#endregion		
	}
}
