using CefSharp;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Steamworks;
using System.Drawing.Printing;
using Microsoft.Xna.Framework.Audio;
using Lidgren.Network;

#if DESKTOP
using System.Windows.Forms;
#endif

namespace Mist
{
	/// <summary>
	/// Global functions that can be used in any C# code.
	/// </summary>
	public static class Global
	{
		/// <summary>
		/// Gets the current engine.
		/// </summary>
		/// <value>
		/// The current engine.
		/// </value>
		public static Engine Engine;
	}
}
