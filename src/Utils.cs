/*
 * Keeps the add-in's settings in static fields that LoadRegistry and SaveRegistry copy from and to
 * one per-user registry key, calls a native GPS library through P/Invoke, and offers helpers for
 * positions. The helpers can jitter a position, compare two, reject zero coordinates, and send one
 * to a web address as query parameters.
 */
using System;
using System.Runtime.InteropServices;
using System.Web;
using System.Net;
using System.IO;
using System.Globalization;
using Microsoft.Win32;

namespace NavPC
{
	public class Utils
	{
		/// <summary>
		/// GetSerialPorts hands this delegate to native code, which calls it back with
		/// SerialPortInfo records.
		/// </summary>
		public delegate void GetSerialPortsCallbackDelegate(SerialPortInfo oSerialPortInfo);

		// the settings, kept in the registry
		public static int m_intUpdateGPS = 1;
		public static string m_strGPSComPort = "COM3";
		public static bool m_boolEnableCenter = true;
		public static bool m_boolEnableTrace = true;
		public static int m_intUploadData = 10;
		public static string m_strUploadURL = "http://gps-upload.example/where/data.asp";
		public static double m_dSavedLatitude = 47.639850;
		public static double m_dSavedLongitude = -122.130280;
		public static double m_dSavedAltitude = 32.0;

		[DllImport("gpsdll.dll")]
		public static extern int StartGPS(string pszComPort);

		[DllImport("gpsdll.dll")]
		public static extern int StopGPS();

		[DllImport("gpsdll.dll")]
		public static extern int GetSerialPorts(GetSerialPortsCallbackDelegate oGetSerialPortsCallback);

		[DllImport("gpsdll.dll")]
		public static extern GPSPosition GetLastKnownGPSPosition();

		// one generator for all calls, so calls in quick succession give different offsets
		private static Random m_oRandom = new Random();

		public static GPSPosition GetRandomGPSPosition(GPSPosition oPos)
		{
			// Each difference of two NextDouble values lies between -1 and 1, so the shift stays
			// within ±0.0005 degrees; for example, 0.7 - 0.2 gives +0.00025. The struct arrives as
			// a copy, so the caller's value is unchanged until it takes the return.
			oPos.dLatitude = oPos.dLatitude + (m_oRandom.NextDouble() - m_oRandom.NextDouble()) * 0.0005;
			oPos.dLongitude = oPos.dLongitude + (m_oRandom.NextDouble() - m_oRandom.NextDouble()) * 0.0005;
			oPos.dAntennaAltitude = oPos.dAntennaAltitude + (m_oRandom.NextDouble() - m_oRandom.NextDouble()) * 0.5;

			return oPos;
		}

		public static bool PositionsEqual(GPSPosition oPos1, GPSPosition oPos2)
		{
			// Exact floating-point equality on five fields only; fix time, satellite count and
			// quality indicator are not compared.
			if ((oPos1.dLatitude == oPos2.dLatitude) &&
				(oPos1.dLongitude == oPos2.dLongitude) &&
				(oPos1.dAntennaAltitude == oPos2.dAntennaAltitude) &&
				(oPos1.dBearing == oPos2.dBearing) &&
				(oPos1.dSpeed == oPos2.dSpeed))
				return true;

			return false;
		}

		public static bool PositionValid(GPSPosition oPos)
		{
			// Either coordinate being exactly zero marks the position invalid, so a point at
			// latitude 0 also counts as invalid.
			if ((oPos.dLatitude == 0) || (oPos.dLongitude == 0))
				return false;

			return true;
		}

		public static void UploadGPSData(string strUploadURL, GPSPosition oGPSPosition, string strComment)
		{
			try
			{
				// Numbers are formatted with a decimal point in any culture; only the comment is
				// URL-encoded.
				string strURL = string.Format(CultureInfo.InvariantCulture,
					"{0}?LAT={1}&LONG={2}&ALT={3}&BEARING={4}&SPEED={5}&COMMENT={6}",
					strUploadURL,
					oGPSPosition.dLatitude,
					oGPSPosition.dLongitude,
					oGPSPosition.dAntennaAltitude,
					oGPSPosition.dBearing,
					oGPSPosition.dSpeed,
					HttpUtility.UrlEncode(strComment));

				WebClient oWebClient = new WebClient();
				// OpenRead sends a GET; the body is read to the end and discarded, so the upload's
				// only output is the query string.
				Stream oResponseStream = oWebClient.OpenRead(strURL);
				StreamReader oStreamReader = new StreamReader(oResponseStream);
				oStreamReader.ReadToEnd();
				// closing frees the connection for the next upload
				oStreamReader.Close();
			}
			catch (Exception oExce)
			{
				throw oExce;
			}
		}

		private static void DoRegistry(bool bSave)
		{
			string strRegistryPath = "Software\\Microsoft\\MapPoint\\AddIns\\NavPC.Connect";

			RegistryKey oCurrentUser = Registry.CurrentUser;
			// The lock keeps two load or save passes from interleaving over the same static
			// fields.
			lock(typeof(Utils))
			{
				// CreateSubKey opens the key or creates it, so on first load no values exist and
				// every field keeps its default.
				RegistryKey oKey = oCurrentUser.CreateSubKey(strRegistryPath);
				// Load and save walk the same list, so a new setting needs only one line here, and
				// its field type fixes how it is read back.
				m_intUpdateGPS = (int)DoValue(oKey, bSave, "UpdateGPS", m_intUpdateGPS);
				m_strGPSComPort = (string)DoValue(oKey, bSave, "GPSComPort", m_strGPSComPort);
				m_boolEnableCenter = (bool)DoValue(oKey, bSave, "EnableCenter", m_boolEnableCenter);
				m_boolEnableTrace = (bool)DoValue(oKey, bSave, "EnableTrace", m_boolEnableTrace);
				m_intUploadData = (int)DoValue(oKey, bSave, "UploadData", m_intUploadData);
				m_strUploadURL = (string)DoValue(oKey, bSave, "UploadURL", m_strUploadURL);
				m_dSavedLatitude = (double)DoValue(oKey, bSave, "SavedLatitude", m_dSavedLatitude);
				m_dSavedLongitude = (double)DoValue(oKey, bSave, "SavedLongitude", m_dSavedLongitude);
				m_dSavedAltitude = (double)DoValue(oKey, bSave, "SavedAltitude", m_dSavedAltitude);
				oKey.Close();
			}
		}

		// writes one value as culture-independent text, or reads it back; an absent value keeps oValue
		private static object DoValue(RegistryKey oKey, bool bSave, string strName, object oValue)
		{
			if(bSave)
			{
				oKey.SetValue(strName, Convert.ToString(oValue, CultureInfo.InvariantCulture));
				return oValue;
			}

			object oSaved = oKey.GetValue(strName);
			if(null == oSaved)
			{
				return oValue;
			}
			// Saved text is converted to the type of the current field value; for example,
			// "47.63985" becomes a double for SavedLatitude and "True" becomes a bool.
			return Convert.ChangeType(oSaved, oValue.GetType(), CultureInfo.InvariantCulture);
		}

		public static void LoadRegistry()
		{
			DoRegistry(false);
		}

		public static void SaveRegistry()
		{
			DoRegistry(true);
		}

		/// <summary>
		/// Fields keep declaration order in memory, and GetLastKnownGPSPosition returns this struct
		/// by value, so reordering fields changes how native data is read.
		/// </summary>
		public struct GPSPosition
		{
			public double dLatitude;
			public double dLongitude;
			public double dBearing;
			public double dSpeed;
			public ushort wFixYear;
			public ushort wFixMonth;
			public ushort wFixDay;
			public ushort wFixHour;
			public ushort wFixMinute;
			public ushort wFixSecond;
			public ushort nSatellites;
			public double dAntennaAltitude;
			public ushort wQualityIndicator;
		}

		public struct SerialPortInfo
		{
			/// <summary>
			/// ByValTStr marshals a fixed character buffer of SizeConst characters, including the
			/// terminator, so longer text is cut.
			/// </summary>
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
			public string strDevPath;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 5)]
			public string strPortName;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
			public string strFriendlyName;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
			public string strPortDesc;
			public bool bUsbDevice;
		}
	}
}
