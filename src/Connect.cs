using System;
using System.Drawing.Drawing2D;
using Extensibility;
using System.Runtime.InteropServices;
using System.Diagnostics;
using System.Threading;
using System.Windows.Forms;
using MapPoint;

namespace NavPC
{
	[ProgId("NavPC.Connect")]
	[Guid("C48BC134-1AD3-4A4C-B3DE-EA02D16803B1")]
	public class Connect : IDTExtensibility2
	{
		private _Application m_oApplication;
		private object m_oAddInInstance;

		private Thread m_threadMain = null;

		private int m_intUpdateGPS = 1;
		private string m_strGPSComPort = "COM3";
		private bool m_boolEnableCenter = true;
		private bool m_boolEnableTrace = true;
		private int m_intUploadData = 10;
		private string m_strUploadURL = "http://gps-upload.example/where/data.asp";
		private double m_dSavedLatitude = 47.639850;
		private double m_dSavedLongitude = -122.130280;
		private double m_dSavedAltitude = 32.0;

		private bool m_bFirstLoop = true;
		private bool m_bFirstCenter = true;
		private Pushpin m_oGPSIcon = null;

		public Connect()
		{
		}

		public void OnConnection(object application, ext_ConnectMode connectMode, object addInInst, ref Array custom)
		{
			m_oApplication = (_Application)application;
			m_oAddInInstance = addInInst;

			// The worker starts before the command is registered; its loop runs only while
			// m_oApplication is non-null.
			ThreadMainStart();

			m_oApplication.RemoveCommands(this);
			m_oApplication.AddCommand("Configure NavPC",
									  "DoConfigure",
									  this);
		}

		public void OnDisconnection(ext_DisconnectMode disconnectMode, ref Array custom)
		{
			ThreadMainStop();

			if(null != m_oApplication)
			{
				m_oApplication.RemoveCommands(this);
				m_oApplication = null;
			}
		}

		public void OnAddInsUpdate(ref Array custom)
		{
		}

		public void OnStartupComplete(ref Array custom)
		{
		}

		public void OnBeginShutdown(ref Array custom)
		{
		}

		public void DoConfigure()
		{
			FormConfig oFormConfig = new FormConfig();
			if(DialogResult.OK == oFormConfig.ShowDialog())
			{
				ThreadMainStart();
			}
			oFormConfig.Dispose();
		}

		private void ThreadMainStart()
		{
			// Stopping first ensures only one worker loop owns the serial port at a time.
			ThreadMainStop();

			m_threadMain = new Thread(new ThreadStart(ThreadMain));
			if(null != m_threadMain)
			{
				m_threadMain.Start();
			}
		}

		private void ThreadMainStop()
		{
			if(null != m_threadMain)
			{
				// Interrupt wakes the worker out of Thread.Sleep; Join then waits until it has
				// left the loop and stopped the GPS port.
				m_threadMain.Interrupt();
				m_threadMain.Join();
				m_threadMain = null;
			}
		}

		private void LoadRegistry()
		{
			Utils.LoadRegistry();
			m_intUpdateGPS = Utils.m_intUpdateGPS;
			m_strGPSComPort = Utils.m_strGPSComPort;
			m_boolEnableCenter = Utils.m_boolEnableCenter;
			m_boolEnableTrace = Utils.m_boolEnableTrace;
			m_intUploadData = Utils.m_intUploadData;
			m_strUploadURL = Utils.m_strUploadURL;
			m_dSavedLatitude = Utils.m_dSavedLatitude;
			m_dSavedLongitude = Utils.m_dSavedLongitude;
			m_dSavedAltitude = Utils.m_dSavedAltitude;
		}

		private void ThreadMain()
		{
			string strCurrentPort = null;
			long lTicksAtLastUpload = 0;

			Utils.GPSPosition oLastGPSPosition = new Utils.GPSPosition();
			Utils.GPSPosition oGPSPosition = new Utils.GPSPosition();

			// a pushpin from an earlier run is moved, not added again
			m_bFirstLoop = (null == m_oGPSIcon);
			m_bFirstCenter = true;

			// Seeds the starting position from the saved coordinates before any fix is read.
			LoadRegistry();

			// load the saved lat, long, alt
			oGPSPosition.dLatitude = m_dSavedLatitude;
			oGPSPosition.dLongitude = m_dSavedLongitude;
			oGPSPosition.dAntennaAltitude = m_dSavedAltitude;

			// need to use this exception for exit, if worker thread is idle then we
			// can only interrupt it with exception
			try
			{
				// ThreadMainStop ends this loop by interrupting its sleep.
				while(null != m_oApplication)
				{
					long lTicksAtLoopEntrance = DateTime.Now.Ticks;

					// open port if not opened
					if(m_strGPSComPort != strCurrentPort &&
						0 == Utils.StartGPS(m_strGPSComPort))
					{
						strCurrentPort = m_strGPSComPort;
					}

					// only op if we are opened
					if(m_strGPSComPort == strCurrentPort)
					{
						// Keeps the previous fix so the map is only touched when the position
						// actually changes.
						oLastGPSPosition = oGPSPosition;

						oGPSPosition = Utils.GetLastKnownGPSPosition();

						if(Utils.PositionValid(oGPSPosition) &&
							!Utils.PositionsEqual(oGPSPosition, oLastGPSPosition))
						{
							// update map
							UpdateMap(oGPSPosition);
						}

						// upload every m_intUploadData seconds; a failed upload leaves the loop running
						if(m_intUploadData > 0 && Utils.PositionValid(oGPSPosition) &&
							DateTime.Now.Ticks - lTicksAtLastUpload >= m_intUploadData * TimeSpan.TicksPerSecond)
						{
							lTicksAtLastUpload = DateTime.Now.Ticks;
							try
							{
								Utils.UploadGPSData(m_strUploadURL, oGPSPosition, "");
							}
							catch(Exception oExce)
							{
								// an interrupt that came during the upload still ends the loop
								if(oExce is ThreadInterruptedException || oExce.InnerException is ThreadInterruptedException)
								{
									throw new ThreadInterruptedException();
								}
								Trace.WriteLine("Upload failed: " + oExce.Message);
							}
						}
					}

					// load the config
					LoadRegistry();

					// then go to sleep
					if(m_intUpdateGPS > 0)
					{
						int intMillisecondsTillUpdate = m_intUpdateGPS * 1000;
						long lTicksAtLoopExit = DateTime.Now.Ticks;
						long lMillisecondsElapsedInLoop = (lTicksAtLoopExit - lTicksAtLoopEntrance) / TimeSpan.TicksPerMillisecond;
						// Subtracts the time the loop body took so updates stay about
						// m_intUpdateGPS seconds apart; clamped at 0 so a slow pass sleeps not at
						// all rather than passing a negative timeout.
						intMillisecondsTillUpdate = (int)Math.Max(intMillisecondsTillUpdate - lMillisecondsElapsedInLoop, 0);

						Thread.Sleep(intMillisecondsTillUpdate);
					}
					else
					{
						// no wait between updates, but the interrupt from ThreadMainStop is taken here
						Thread.Sleep(0);
					}
				}
			}
			catch(ThreadInterruptedException)
			{
				Trace.WriteLine("Exiting ThreadMain's main loop...");
			}
			catch(Exception oExce)
			{
				// a failed map call ends the loop too, and the port is still closed; the pushpin may
				// be gone, so the next run adds a new one
				Trace.WriteLine("ThreadMain failed: " + oExce.Message);
				m_oGPSIcon = null;
			}

			// close port
			Utils.StopGPS();
		}

		private void UpdateMap(Utils.GPSPosition oGPSPosition)
		{
			GeoUnits oGeoUnits = m_oApplication.Units;

			Location oLocation = null;
			Map oMap = null;
			oMap = m_oApplication.ActiveMap;

			if(null != oMap)
			{
				// get the current location of the GPS...
				oLocation = oMap.GetLocation(oGPSPosition.dLatitude,		// latitude
												oGPSPosition.dLongitude,			// longitude
												oMap.Altitude);				// altitude
				if(null != oLocation)
				{
					// get the icon handle
					bool bSaved = false;
					if(m_bFirstLoop)
					{
						// add the icon to the map
						bSaved = oMap.Saved;

						m_oGPSIcon = oMap.AddPushpin(oLocation, "Start");
						m_oGPSIcon.Symbol = 65;

						oMap.Saved = bSaved;
					}
					else
					{
						// update icon's position on the map
						bSaved = oMap.Saved;

						m_oGPSIcon.Location = oLocation;

						oMap.Saved = bSaved;
					}

					if(m_boolEnableCenter)
					{
						// set the map to center
						bSaved = oMap.Saved;

						oMap.Location = oLocation;

						if(m_bFirstCenter)
						{
							m_bFirstCenter = false;

							// Altitude is in the map's current units, so 2 miles and 3.218 km give
							// the same view height; other unit settings leave the altitude
							// unchanged.
							switch(oGeoUnits)
							{
								case GeoUnits.geoMiles:
									oMap.Altitude = 2.0;
									break;
								case GeoUnits.geoKm:
									oMap.Altitude = 3.218;
									break;
							}
						}

						oMap.Saved = bSaved;
					}
					else
					{
						// reset our flag
						m_bFirstCenter = true;
					}

					// keep track of when things happen
					m_bFirstLoop = false;
				}
			}
		}
	}
}
