using log4net;
using log4net.Config;
using System;
using System.Configuration;
using System.IO;
using System.Windows.Forms;

namespace LandeRen.Foundation.Common
{

	/// <summary>
	/// Log class used to log messages
	/// </summary>
	public class Log
	{
		#region Fields

		private static ILog Logger;

		#endregion

		#region Constructor

		/// <summary>
		/// Private constructor to prevent instantiation
		/// </summary>
		private Log(){}

		/// <summary>
		/// static constructor to create log
		/// </summary>
		static Log()
		{
			Create();
		}

		#endregion

		/// <summary>
		/// Create Log file
		/// </summary>
		public static void Create()
		{
			// log4net is configured only when this app setting names a file, resolved against the
			// application startup folder. Otherwise the logger runs with whatever configuration
			// log4net already has.
			string configFile = ConfigurationManager.AppSettings["CaptureManager.log4net.config"];

			if (!string.IsNullOrEmpty(configFile))
			{
				XmlConfigurator.Configure(new FileInfo(Path.Combine(Application.StartupPath, configFile)));
			}
			Logger = LogManager.GetLogger(typeof(Log));
		}

		/// <summary>
		/// Does nothing.
		/// </summary>
		public static void Delete() { }

		/// <summary>
		/// Write information message in log
		/// </summary>
		/// <param name="message">Information message</param>
		public static void WriteInformation(string message)
		{
			Logger.Info(message);
		}
		/// <summary>
		/// Write warning message in log
		/// </summary>
		/// <param name="message">Warning message</param>
		public static void WriteWarning(string message)
		{
			Logger.Warn(message);
		}
		/// <summary>
		/// Write error message in log
		/// </summary>
		/// <param name="message">Error message</param>
		public static void WriteError(string message)
		{
			Logger.Error(message);
		}

		/// <summary>
		/// Write Exception object in log
		/// </summary>
		/// <param name="ex">Exception object that holds information about error</param>
		public static void WriteError(System.Exception ex)
		{
			Logger.Error(ex.Message, ex);
		}

	}
}
