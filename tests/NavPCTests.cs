/*
 * Drives the NavPC add-in through xUnit against an in-process _Application, a directory of port
 * files named in GPSDLL_PORTS, the current user's registry and local HTTP listeners. Fix appends
 * checksummed $GPGGA sentences to a port file, and the tests expect the GPS library to read them
 * as receiver output. Start and Stop connect and disconnect the add-in, Worker reads its private
 * thread, and FormConfig is driven by control name. Settings live in Utils' static fields and the
 * registry key, so the constructor resets both before each test and Dispose stops the GPS before
 * removing the port directory.
 */
using System;
using System.Collections;
using System.Globalization;
using System.Linq;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Extensibility;
using MapPoint;
using Microsoft.Win32;
using NavPC;
using Xunit;

// the GPS library, the registry and the environment are shared by the whole process
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace NavPC.Tests
{
	public class NavPCTests : IDisposable
	{
		private const string KEY = "Software\\Microsoft\\MapPoint\\AddIns\\NavPC.Connect";
		/// <summary>
		/// The GUID gives each test instance its own port directory, so fixes left by an earlier
		/// test cannot be read.
		/// </summary>
		private string m_strPorts = Path.Combine(Path.GetTempPath(), "navpc-ports-" + Guid.NewGuid().ToString("N"));

		public NavPCTests()
		{
			Directory.CreateDirectory(m_strPorts);
			// An empty COM3 file gives one port with no fix yet; the dialog test adds COM4 by
			// writing a fix to it.
			File.WriteAllText(Path.Combine(m_strPorts, "COM3"), "");
			Environment.SetEnvironmentVariable("GPSDLL_PORTS", m_strPorts);

			// the defaults, with no periodic upload
			Registry.CurrentUser.DeleteSubKeyTree(KEY, false);
			// Writing these back after deleting the key gives each test the same stored settings:
			// update interval 1, port COM3, centring on and uploads off.
			Utils.m_intUpdateGPS = 1;
			Utils.m_strGPSComPort = "COM3";
			Utils.m_boolEnableCenter = true;
			Utils.m_intUploadData = 0;
			Utils.SaveRegistry();
		}

		public void Dispose()
		{
			// The GPS is stopped first so that nothing is reading the port files when the
			// directory is deleted.
			Utils.StopGPS();
			Directory.Delete(m_strPorts, true);
		}

		// appends a $GPGGA fix with its checksum to a port
		private void Fix(string strPort, string strPosition)
		{
			// The NMEA checksum is the XOR of every character between $ and *, written as two
			// uppercase hex digits; strBody holds exactly those characters.
			string strBody = "GPGGA,123519," + strPosition + ",1,08,0.9,545.4,M,46.9,M,,";
			int intSum = 0;
			foreach(char c in strBody)
			{
				intSum ^= c;
			}
			File.AppendAllText(Path.Combine(m_strPorts, strPort), "$" + strBody + "*" + intSum.ToString("X2") + "\r\n");
		}

		private static bool WaitFor(Func<bool> oCondition)
		{
			// Polls for up to 200 × 50 ms, about 10 s, then checks once more so a condition that
			// turned true during the last sleep still counts.
			for(int i = 0; i < 200 && !oCondition(); i++)
			{
				Thread.Sleep(50);
			}
			return oCondition();
		}

		private static Connect Start(_Application oApplication)
		{
			Connect oConnect = new Connect();
			Array oCustom = new object[0];
			// Unlike Host.Main, this passes null as the add-in instance and skips
			// OnStartupComplete; the tests expect OnConnection alone to add the command and start
			// the worker.
			oConnect.OnConnection(oApplication, ext_ConnectMode.ext_cm_Startup, null, ref oCustom);
			return oConnect;
		}

		private static void Stop(Connect oConnect)
		{
			Array oCustom = new object[0];
			oConnect.OnDisconnection(ext_DisconnectMode.ext_dm_HostShutdown, ref oCustom);
		}

		private static Thread Worker(Connect oConnect)
		{
			// GetField returns null if the field is renamed, and this line then throws a
			// NullReferenceException.
			return (Thread)typeof(Connect).GetField("m_threadMain", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(oConnect);
		}

		private static Control Find(Form oForm, string strName)
		{
			// Searches nested containers as well, since some controls sit on tab pages; an unknown
			// name throws IndexOutOfRangeException.
			return oForm.Controls.Find(strName, true)[0];
		}

		private static int FreePort()
		{
			// Port 0 lets the system pick a free loopback port; stopping the listener leaves a
			// port where nothing listens, which the failed upload tests rely on.
			TcpListener oListener = new TcpListener(IPAddress.Loopback, 0);
			oListener.Start();
			int intPort = ((IPEndPoint)oListener.LocalEndpoint).Port;
			oListener.Stop();
			return intPort;
		}

		// a listener on 127.0.0.1 that answers 200 and keeps each request's URL and time
		private class Tracker : IDisposable
		{
			private HttpListener m_oListener = new HttpListener();
			public string URL;
			/// <summary>
			/// Synchronized because Serve adds from its own thread while the test reads the counts.
			/// </summary>
			public ArrayList Requests = ArrayList.Synchronized(new ArrayList());
			public ArrayList Times = ArrayList.Synchronized(new ArrayList());

			public Tracker()
			{
				string strPrefix = "http://127.0.0.1:" + FreePort() + "/";
				URL = strPrefix + "data.asp";
				m_oListener.Prefixes.Add(strPrefix);
				m_oListener.Start();
				// A background thread does not keep the process alive; Serve ends when Dispose
				// closes the listener and GetContext throws.
				new Thread(Serve) { IsBackground = true }.Start();
			}

			private void Serve()
			{
				try
				{
					while(true)
					{
						HttpListenerContext oContext = m_oListener.GetContext();
						// Both lists are filled by the one serving thread in order, so Times[i]
						// belongs to Requests[i].
						Times.Add(DateTime.Now);
						Requests.Add(oContext.Request.RawUrl);
						oContext.Response.StatusCode = 200;
						oContext.Response.Close();
					}
				}
				catch(Exception)
				{
					// stopped
				}
			}

			public void Dispose()
			{
				m_oListener.Close();
			}
		}

		[Fact]
		public void ConnectionRegistersConfigureAndDisconnectionEndsTheWorker()
		{
			// "Update map every" unchecked: the worker does not wait between loops
			Utils.m_intUpdateGPS = 0;
			Utils.SaveRegistry();
			_Application oApplication = new _Application();
			Connect oConnect = Start(oApplication);

			// Assert.Single also fails if the command was added twice.
			object[] oCommand = (object[])Assert.Single(oApplication.Commands);
			Assert.Equal("Configure NavPC", oCommand[0]);
			Assert.Equal("DoConfigure", oCommand[1]);
			Assert.Same(oConnect, oCommand[2]);

			Thread oWorker = Worker(oConnect);
			// Stop runs on its own thread so a disconnect that never returns fails the 10 s Join
			// instead of hanging the run.
			Thread oStop = new Thread(() => Stop(oConnect));
			oStop.Start();
			Assert.True(oStop.Join(10000));
			Assert.Empty(oApplication.Commands);
			Assert.False(oWorker.IsAlive);
		}

		[Fact]
		public void FixesPlaceAndMoveThePushpinAndCentreTheMap()
		{
			_Application oApplication = new _Application();
			Map oMap = oApplication.ActiveMap;
			Connect oConnect = Start(oApplication);
			try
			{
				// no fix yet: the map is left alone
				Thread.Sleep(1500);
				// The sleep lets the worker loop over a port with no fix before anything is
				// checked.
				Assert.Empty(oMap.Pushpins);

				Fix("COM3", "4807.038,N,01131.000,E");
				// Every map change clears Saved, so waiting for Saved to be true again waits until
				// the add-in has finished its changes and marked the map saved.
				Assert.True(WaitFor(() => 2.0 == oMap.Altitude && oMap.Saved));
				Pushpin oPushpin = (Pushpin)Assert.Single(oMap.Pushpins);
				Assert.Equal("Start", oPushpin.Name);
				Assert.Equal(65, oPushpin.Symbol);
				// The position is degrees and minutes: 4807.038 gives 48 + 7.038/60 = 48.1173, and
				// 01131.000 gives 11 + 31/60 = 11.516667.
				Assert.Equal(48.1173, oPushpin.Location.Latitude, 6);
				Assert.Equal(11.516667, oPushpin.Location.Longitude, 6);
				Assert.Equal(48.1173, oMap.Location.Latitude, 6);

				Fix("COM3", "4807.100,S,01131.100,W");
				Assert.True(WaitFor(() => oMap.Location.Latitude < 0 && oMap.Saved));
				Assert.Single(oMap.Pushpins);
				// S and W negate the values: -(48 + 7.100/60) = -48.118333 and -(11 + 31.100/60) =
				// -11.518333.
				Assert.Equal(-48.118333, oPushpin.Location.Latitude, 6);
				Assert.Equal(-11.518333, oPushpin.Location.Longitude, 6);

				// the user deletes the pushpin: moving it fails, and the worker ends and closes the port
				Thread oWorker = Worker(oConnect);
				// After Delete the pushpin has no map, so the worker's next move throws
				// InvalidOperationException, which the test expects to end the worker.
				oPushpin.Delete();
				Fix("COM3", "4807.038,N,01131.000,E");
				Assert.True(WaitFor(() => !oWorker.IsAlive));
				Fix("COM3", "4807.100,S,01131.100,W");
				Thread.Sleep(500);
				// The last known position is still the fix read before the worker ended, so the
				// later fix was never read.
				Assert.Equal(48.1173, Utils.GetLastKnownGPSPosition().dLatitude, 6);
			}
			finally
			{
				Stop(oConnect);
			}
		}

		[Fact]
		public void PositionRules()
		{
			Utils.GPSPosition oPos = new Utils.GPSPosition();
			// The default position, and one with only latitude set, are not valid; it takes both
			// coordinates non-zero here.
			Assert.False(Utils.PositionValid(oPos));
			oPos.dLatitude = 47.6;
			Assert.False(Utils.PositionValid(oPos));
			oPos.dLongitude = -122.3;
			Assert.True(Utils.PositionValid(oPos));

			Utils.GPSPosition oOther = oPos;
			oOther.wFixSecond = 12;
			oOther.nSatellites = 8;
			// Fix second and satellite count are left out of the comparison; bearing is part of
			// it.
			Assert.True(Utils.PositionsEqual(oPos, oOther));
			oOther.dBearing = 90.0;
			Assert.False(Utils.PositionsEqual(oPos, oOther));
		}

		[Fact]
		public void AppliedSettingsAreWhatTheWorkerUsesAndTheDialogShowsAgain()
		{
			// This creates the COM4 port file for the device list and gives the worker a fix once
			// it switches to COM4.
			Fix("COM4", "4807.038,N,01131.000,E");
			_Application oApplication = new _Application();
			Map oMap = oApplication.ActiveMap;
			Connect oConnect = Start(oApplication);
			try
			{
				FormConfig oForm = new FormConfig();
				oForm.Show();
				ComboBox oDevice = (ComboBox)Find(oForm, "comboGPSDevice");
				Assert.Equal(new object[] { "GPS receiver (COM3)", "GPS receiver (COM4)" }, oDevice.Items.Cast<object>());
				oDevice.SelectedIndex = 1;
				((NumericUpDown)Find(oForm, "numUpdateGPS")).Value = 2;
				((CheckBox)Find(oForm, "checkShowPosition")).Checked = false;
				((Button)Find(oForm, "buttonApply")).PerformClick();
				oForm.Close();

				// the worker opens COM4 and places the pushpin without centring the map
				Assert.True(WaitFor(() => 1 == oMap.Pushpins.Count));
				Assert.Equal(48.1173, ((Pushpin)oMap.Pushpins[0]).Location.Latitude, 6);
				// The map centre stays at its default 0 because "Show position" was unchecked.
				Assert.Equal(0.0, oMap.Location.Latitude);

				oForm = new FormConfig();
				oForm.Show();
				Assert.Equal(1, ((ComboBox)Find(oForm, "comboGPSDevice")).SelectedIndex);
				Assert.True(((CheckBox)Find(oForm, "checkUpdateGPS")).Checked);
				Assert.Equal(2, ((NumericUpDown)Find(oForm, "numUpdateGPS")).Value);
				Assert.False(((CheckBox)Find(oForm, "checkShowPosition")).Checked);
				Assert.False(((CheckBox)Find(oForm, "checkUploadData")).Checked);
				((Button)Find(oForm, "buttonOK")).PerformClick();
				Assert.Equal(DialogResult.OK, oForm.DialogResult);
				oForm.Close();
			}
			finally
			{
				Stop(oConnect);
			}
		}

		[Fact]
		public void RegistryKeepsDefaultsForAbsentValuesAndDoublesInAnyCulture()
		{
			Registry.CurrentUser.DeleteSubKeyTree(KEY, false);
			// The value uses a point and is read under de-DE, whose separator is a comma; ComPort
			// is absent, so the field keeps COM7.
			Registry.CurrentUser.CreateSubKey(KEY).SetValue("SavedLatitude", "1.5");
			CultureInfo oCulture = Thread.CurrentThread.CurrentCulture;
			Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
			try
			{
				Utils.m_strGPSComPort = "COM7";
				Utils.LoadRegistry();
				Assert.Equal(1.5, Utils.m_dSavedLatitude);
				Assert.Equal("COM7", Utils.m_strGPSComPort);

				Utils.m_dSavedLongitude = -2.25;
				Utils.SaveRegistry();
				Assert.Equal("-2.25", Registry.CurrentUser.OpenSubKey(KEY).GetValue("SavedLongitude"));
			}
			finally
			{
				Thread.CurrentThread.CurrentCulture = oCulture;
			}
		}

		[Fact]
		public void TestAndUploadNowSendThePositionToTheUploadURL()
		{
			Fix("COM3", "4807.038,N,01131.000,E");
			// 0 is the expected result of a successful start.
			Assert.Equal(0, Utils.StartGPS("COM3"));
			Assert.True(WaitFor(() => Utils.PositionValid(Utils.GetLastKnownGPSPosition())));
			// the query takes points whatever the culture's decimal separator
			CultureInfo oCulture = Thread.CurrentThread.CurrentCulture;
			Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
			try
			{
				using(Tracker oTracker = new Tracker())
				{
					FormConfig oForm = new FormConfig();
					oForm.Show();
					((TabControl)Find(oForm, "tabControl1")).SelectedIndex = 1;
					Find(oForm, "textUploadURL").Text = oTracker.URL;

					((Button)Find(oForm, "buttonTest")).PerformClick();
					((Button)Find(oForm, "buttonUploadNow")).PerformClick();
					oForm.Close();

					Assert.Equal(2, oTracker.Requests.Count);
					// Test sends fixed sample values, while Upload now sends the last fix with an
					// empty comment; both use points under de-DE.
					Assert.Equal("/data.asp?LAT=47.60621&LONG=-122.33207&ALT=10&BEARING=270&SPEED=1&COMMENT=Test+from+NavPC", oTracker.Requests[0]);
					Assert.StartsWith("/data.asp?LAT=48.1173&LONG=11.51666", (string)oTracker.Requests[1]);
					Assert.EndsWith("&ALT=545.4&BEARING=0&SPEED=0&COMMENT=", (string)oTracker.Requests[1]);
				}
			}
			finally
			{
				Thread.CurrentThread.CurrentCulture = oCulture;
			}
		}

		[Fact]
		public void WorkerUploadsAtTheIntervalAndGoesOnAfterAFailedUpload()
		{
			Fix("COM3", "4807.038,N,01131.000,E");
			Utils.m_intUploadData = 1;
			// A free port with nothing listening makes the first uploads fail.
			Utils.m_strUploadURL = "http://127.0.0.1:" + FreePort() + "/data.asp";
			Utils.SaveRegistry();
			Connect oConnect = Start(new _Application());
			try
			{
				using(Tracker oTracker = new Tracker())
				{
					// the first uploads fail: nothing listens there
					Thread.Sleep(1500);
					Utils.m_strUploadURL = oTracker.URL;
					// The worker is expected to pick up the saved URL while it runs.
					Utils.SaveRegistry();

					// more uploads than the two connections that a host is allowed at once
					Assert.True(WaitFor(() => oTracker.Requests.Count >= 3));
					Assert.StartsWith("/data.asp?LAT=48.1173&LONG=11.51666", (string)oTracker.Requests[0]);
					// With an interval of 1, consecutive uploads must be more than 0.9 s apart,
					// which leaves room for timing slack.
					Assert.True(((DateTime)oTracker.Times[1] - (DateTime)oTracker.Times[0]).TotalSeconds > 0.9);
				}
			}
			finally
			{
				Stop(oConnect);
			}
		}

		[Fact]
		public void UploadToAnUnreachableURLThrows()
		{
			Utils.GPSPosition oPos = new Utils.GPSPosition();
			// ThrowsAny also accepts subclasses of WebException; the refused connection must
			// surface to the caller.
			Assert.ThrowsAny<WebException>(() => Utils.UploadGPSData("http://127.0.0.1:" + FreePort() + "/data.asp", oPos, ""));
		}
	}
}
