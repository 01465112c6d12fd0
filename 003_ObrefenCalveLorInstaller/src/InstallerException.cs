using System;
using System.Resources;
using System.Windows.Forms;
using System.Runtime.Serialization;
using System.Security.Permissions;

namespace Obrefen.CalveLor.Installer
{
    /// <summary>
	/// {Documentation}
	/// </summary>
	[Serializable]
	public class InstallerException : Exception
	{
		/// <summary>
		/// {Documentation}
		/// </summary>
		public InstallerException()
		{
		}

		/// <summary>
		/// {Documentation}
		/// </summary>
		public InstallerException(string message) : base(message)
		{
		}

		/// <summary>
		/// {Documentation}
		/// </summary>
		public InstallerException(string message, Exception innerException) : 
			base(message, innerException)
		{
		}
	
		/// <summary>
		/// {Documentation}
		/// </summary>
		protected InstallerException(SerializationInfo info, StreamingContext context) : 
			base(info, context)
		{
		}
	}
}
