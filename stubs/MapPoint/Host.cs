// Stand-in for the MapPoint host program's part: loads the add-in assembly named on the command
// line, connects the class that carries a [ProgId], lists its commands and runs the one typed.
// "units km" or "units miles" switches the map units; "quit" or the end of input shuts down.
using System;
using System.Reflection;
using System.Runtime.InteropServices;
using Extensibility;

namespace MapPoint
{
	public class Host
	{
		[STAThread]
		public static int Main(string[] args)
		{
			if(1 != args.Length)
			{
				Console.WriteLine("usage: MapPoint.exe ADDIN.dll");
				return 2;
			}

			IDTExtensibility2 oAddIn = null;
			foreach(Type oType in Assembly.LoadFrom(args[0]).GetTypes())
			{
				ProgIdAttribute oProgId = (ProgIdAttribute)Attribute.GetCustomAttribute(oType, typeof(ProgIdAttribute));
				if(null != oProgId && typeof(IDTExtensibility2).IsAssignableFrom(oType))
				{
					oAddIn = (IDTExtensibility2)Activator.CreateInstance(oType);
					Console.WriteLine("loaded add-in " + oProgId.Value);
					break;
				}
			}
			if(null == oAddIn)
			{
				Console.WriteLine("no add-in with a ProgId in " + args[0]);
				return 1;
			}

			_Application oApplication = new _Application();
			Array oCustom = new object[0];
			oAddIn.OnConnection(oApplication, ext_ConnectMode.ext_cm_Startup, oAddIn, ref oCustom);
			oAddIn.OnStartupComplete(ref oCustom);

			foreach(object[] oCommand in oApplication.Commands)
			{
				Console.WriteLine("command: " + oCommand[0]);
			}

			string strLine;
			while(null != (strLine = Console.ReadLine()) && "quit" != strLine.Trim())
			{
				strLine = strLine.Trim();
				if("units km" == strLine || "units miles" == strLine)
				{
					oApplication.Units = "units km" == strLine ? GeoUnits.geoKm : GeoUnits.geoMiles;
					Console.WriteLine("units: " + oApplication.Units);
					continue;
				}

				object[] oFound = null;
				foreach(object[] oCommand in oApplication.Commands)
				{
					if((string)oCommand[0] == strLine)
					{
						oFound = oCommand;
					}
				}
				if(null == oFound)
				{
					Console.WriteLine("unknown command: " + strLine);
					continue;
				}
				// run it as the host's menu does: the named method on the target
				oFound[2].GetType().InvokeMember((string)oFound[1], BindingFlags.InvokeMethod, null, oFound[2], null);
			}

			oAddIn.OnBeginShutdown(ref oCustom);
			oAddIn.OnDisconnection(ext_DisconnectMode.ext_dm_HostShutdown, ref oCustom);
			return 0;
		}
	}
}
