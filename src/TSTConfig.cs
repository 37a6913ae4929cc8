/*
 * Exposes log configuration to COM clients by forwarding every call, with its arguments unchanged,
 * to one TSTConfigImp and returning that call's result.
 */
using System;
using System.Runtime.InteropServices;

namespace com.renterix
{
 /// <summary>
 /// With ClassInterfaceType.None, COM sees only the members of ITSTConfig, and registered clients
 /// bind to this fixed Guid, so changing it breaks them.
 /// </summary>
 [ComVisible(true)]
	[ClassInterface(ClassInterfaceType.None)]
	[Guid("b3f28b41-56dc-11dc-93de-00037af116c5")]	
 public class TSTConfig:ITSTConfig
	{
	
			/// <summary>
			/// One TSTConfigImp per COM instance; the log settings it makes are process-wide, so
			/// every instance and every job sees them.
			/// </summary>
			private com.renterix.security.TSTConfigImp tstConfigImp = new com.renterix.security.TSTConfigImp();

			public void SetLogConfiguration(string logPath, int logLevel) 
			{
				tstConfigImp.SetLogConfiguration(logPath, logLevel);
			}
			public void SetLogConfiguration(string logPath, int logLevel, long maxFileSize) 
			{
				tstConfigImp.SetLogConfiguration(logPath, logLevel, maxFileSize);
			}
			public void SetTempLogConfiguration(string logName, int logLevel)
			{
				tstConfigImp.SetTempLogConfiguration(logName, logLevel);
			}
			public void ResetLogConfiguration() 
			{
				tstConfigImp.ResetLogConfiguration();
			}
			public void ResetLogConfiguration(string logPathCopy) 
			{
				tstConfigImp.ResetLogConfiguration(logPathCopy);
			}
			/// <summary>
			/// Calls the Imp's separately named SetLogConfiguration1, not the overload above; COM
			/// exposes overloads under decorated names, so each numbered method gives its signature
			/// a plain name of its own.
			/// </summary>
			public void SetLogConfiguration1(string logPath, int logLevel) 
			{
				tstConfigImp.SetLogConfiguration1(logPath, logLevel);
			}
			public void SetLogConfiguration2(string logPath, int logLevel, long maxFileSize) 
			{
				tstConfigImp.SetLogConfiguration2(logPath, logLevel, maxFileSize);
			}
			public void ResetLogConfiguration1() 
			{
				tstConfigImp.ResetLogConfiguration1();
			}
			public void ResetLogConfiguration2(string logPathCopy) 
			{
				tstConfigImp.ResetLogConfiguration2(logPathCopy);
			}
			public string GetMessages()
			{
				return tstConfigImp._GetMessages();
			}

	}
}
