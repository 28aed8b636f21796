/*
 * A modal settings dialog that moves configuration values between the static fields of Utils and
 * the controls on its tabs. On Load it fills the GPS device list through a Utils callback and then
 * reads the saved settings into the controls. Apply copies the controls back into Utils and saves
 * them while holding a lock on the Utils type, and OK runs Apply before closing. Two buttons send
 * a position to the URL in the upload text box: one sends the last known GPS fix, the other a
 * position typed into the test fields.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;

namespace NavPC
{
	/// <summary>
	/// Summary description for FormConfig.
	/// </summary>
	public class FormConfig : System.Windows.Forms.Form
	{
		private System.Windows.Forms.TabControl tabControl1;
		private System.Windows.Forms.TabPage tabGPS;
		private System.Windows.Forms.TabPage tabUpload;
		private System.Windows.Forms.TabPage tabTraffic;
		private System.Windows.Forms.TabPage tabWiFi;
		private System.Windows.Forms.TabPage tabRadar;
		private System.Windows.Forms.Button buttonOK;
		private System.Windows.Forms.Button buttonCancel;
		private System.Windows.Forms.Button buttonApply;
		private System.Windows.Forms.ComboBox comboGPSDevice;
		private System.Windows.Forms.Button buttonGPSRefresh;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.CheckBox checkUpdateGPS;
		private System.Windows.Forms.NumericUpDown numUpdateGPS;
		private System.Windows.Forms.CheckBox checkLockZoom;
		private System.Windows.Forms.TrackBar trackLockZoom;
		private System.Windows.Forms.CheckBox checkShowTrace;
		private System.Windows.Forms.TrackBar trackShowTrace;
		private System.Windows.Forms.CheckBox checkShowPosition;
		private System.Windows.Forms.NumericUpDown numShowPositionY;
		private System.Windows.Forms.NumericUpDown numShowPositionX;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.NumericUpDown numUploadData;
		private System.Windows.Forms.CheckBox checkUploadData;
		private System.Windows.Forms.Label label4;
		private System.Windows.Forms.TextBox textUploadURL;
		private System.Windows.Forms.Button buttonUploadNow;
		private System.Windows.Forms.GroupBox groupBox1;
		private System.Windows.Forms.TextBox textTestLat;
		private System.Windows.Forms.Label label5;
		private System.Windows.Forms.Label label6;
		private System.Windows.Forms.TextBox textTestLong;
		private System.Windows.Forms.TextBox textTestAlt;
		private System.Windows.Forms.Label label7;
		private System.Windows.Forms.TextBox textTestBearing;
		private System.Windows.Forms.Label label8;
		private System.Windows.Forms.TextBox textTestSpeed;
		private System.Windows.Forms.Label label9;
		private System.Windows.Forms.TextBox textTestComment;
		private System.Windows.Forms.Label label10;
		private System.Windows.Forms.Button buttonTest;
		private System.Windows.Forms.Label label11;
		private System.Windows.Forms.ComboBox comboMetropolitan;
		private System.Windows.Forms.Label label12;
		private System.Windows.Forms.TextBox textTrafficURL;
		private System.Windows.Forms.CheckBox checkUpdateTraffic;
		private System.Windows.Forms.NumericUpDown numUpdateTraffic;
		private System.Windows.Forms.Label label13;
		private System.Windows.Forms.Button buttonTrafficUpdate;
		private System.Windows.Forms.CheckBox checkTrafficLegend;
		private System.Windows.Forms.CheckBox checkTrafficMessages;
		private System.Windows.Forms.GroupBox groupBox2;
		private System.Windows.Forms.RadioButton radioTrafficSpeed;
		private System.Windows.Forms.RadioButton radioTrafficCongestion;
		private System.Windows.Forms.RadioButton radioTrafficVolume;
		private System.Windows.Forms.Label label14;
		private System.Windows.Forms.Label label15;


		private System.ComponentModel.Container components = null;

		// the port name of each entry in comboGPSDevice, in the same order
		private ArrayList m_oPortNames = new ArrayList();

		public FormConfig()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
		}

		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.tabControl1 = new System.Windows.Forms.TabControl();
			this.tabGPS = new System.Windows.Forms.TabPage();
			this.comboGPSDevice = new System.Windows.Forms.ComboBox();
			this.numShowPositionY = new System.Windows.Forms.NumericUpDown();
			this.numShowPositionX = new System.Windows.Forms.NumericUpDown();
			this.trackShowTrace = new System.Windows.Forms.TrackBar();
			this.trackLockZoom = new System.Windows.Forms.TrackBar();
			this.label2 = new System.Windows.Forms.Label();
			this.numUpdateGPS = new System.Windows.Forms.NumericUpDown();
			this.checkShowPosition = new System.Windows.Forms.CheckBox();
			this.checkShowTrace = new System.Windows.Forms.CheckBox();
			this.checkLockZoom = new System.Windows.Forms.CheckBox();
			this.checkUpdateGPS = new System.Windows.Forms.CheckBox();
			this.buttonGPSRefresh = new System.Windows.Forms.Button();
			this.label1 = new System.Windows.Forms.Label();
			this.tabUpload = new System.Windows.Forms.TabPage();
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this.buttonTest = new System.Windows.Forms.Button();
			this.textTestComment = new System.Windows.Forms.TextBox();
			this.label10 = new System.Windows.Forms.Label();
			this.textTestSpeed = new System.Windows.Forms.TextBox();
			this.label8 = new System.Windows.Forms.Label();
			this.textTestBearing = new System.Windows.Forms.TextBox();
			this.label9 = new System.Windows.Forms.Label();
			this.textTestAlt = new System.Windows.Forms.TextBox();
			this.label7 = new System.Windows.Forms.Label();
			this.textTestLong = new System.Windows.Forms.TextBox();
			this.label6 = new System.Windows.Forms.Label();
			this.textTestLat = new System.Windows.Forms.TextBox();
			this.label5 = new System.Windows.Forms.Label();
			this.buttonUploadNow = new System.Windows.Forms.Button();
			this.textUploadURL = new System.Windows.Forms.TextBox();
			this.label4 = new System.Windows.Forms.Label();
			this.label3 = new System.Windows.Forms.Label();
			this.numUploadData = new System.Windows.Forms.NumericUpDown();
			this.checkUploadData = new System.Windows.Forms.CheckBox();
			this.tabTraffic = new System.Windows.Forms.TabPage();
			this.buttonTrafficUpdate = new System.Windows.Forms.Button();
			this.groupBox2 = new System.Windows.Forms.GroupBox();
			this.radioTrafficVolume = new System.Windows.Forms.RadioButton();
			this.radioTrafficCongestion = new System.Windows.Forms.RadioButton();
			this.radioTrafficSpeed = new System.Windows.Forms.RadioButton();
			this.checkTrafficMessages = new System.Windows.Forms.CheckBox();
			this.checkTrafficLegend = new System.Windows.Forms.CheckBox();
			this.label13 = new System.Windows.Forms.Label();
			this.numUpdateTraffic = new System.Windows.Forms.NumericUpDown();
			this.checkUpdateTraffic = new System.Windows.Forms.CheckBox();
			this.textTrafficURL = new System.Windows.Forms.TextBox();
			this.label12 = new System.Windows.Forms.Label();
			this.comboMetropolitan = new System.Windows.Forms.ComboBox();
			this.label11 = new System.Windows.Forms.Label();
			this.tabWiFi = new System.Windows.Forms.TabPage();
			this.label14 = new System.Windows.Forms.Label();
			this.tabRadar = new System.Windows.Forms.TabPage();
			this.label15 = new System.Windows.Forms.Label();
			this.buttonOK = new System.Windows.Forms.Button();
			this.buttonCancel = new System.Windows.Forms.Button();
			this.buttonApply = new System.Windows.Forms.Button();
			this.tabControl1.SuspendLayout();
			this.tabGPS.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.numShowPositionY)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.numShowPositionX)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.trackShowTrace)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.trackLockZoom)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.numUpdateGPS)).BeginInit();
			this.tabUpload.SuspendLayout();
			this.groupBox1.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.numUploadData)).BeginInit();
			this.tabTraffic.SuspendLayout();
			this.groupBox2.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.numUpdateTraffic)).BeginInit();
			this.tabWiFi.SuspendLayout();
			this.tabRadar.SuspendLayout();
			this.SuspendLayout();
			// 
			// tabControl1
			// 
			this.tabControl1.Controls.AddRange(new System.Windows.Forms.Control[] {
																					  this.tabGPS,
																					  this.tabUpload,
																					  this.tabTraffic,
																					  this.tabWiFi,
																					  this.tabRadar});
			this.tabControl1.Location = new System.Drawing.Point(8, 16);
			this.tabControl1.Name = "tabControl1";
			this.tabControl1.SelectedIndex = 0;
			this.tabControl1.Size = new System.Drawing.Size(496, 304);
			this.tabControl1.TabIndex = 2;
			// 
			// tabGPS
			// 
			this.tabGPS.Controls.AddRange(new System.Windows.Forms.Control[] {
																				 this.comboGPSDevice,
																				 this.numShowPositionY,
																				 this.numShowPositionX,
																				 this.trackShowTrace,
																				 this.trackLockZoom,
																				 this.label2,
																				 this.numUpdateGPS,
																				 this.checkShowPosition,
																				 this.checkShowTrace,
																				 this.checkLockZoom,
																				 this.checkUpdateGPS,
																				 this.buttonGPSRefresh,
																				 this.label1});
			this.tabGPS.Location = new System.Drawing.Point(4, 22);
			this.tabGPS.Name = "tabGPS";
			this.tabGPS.Size = new System.Drawing.Size(488, 278);
			this.tabGPS.TabIndex = 0;
			this.tabGPS.Text = "GPS";
			// 
			// comboGPSDevice
			// 
			this.comboGPSDevice.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.comboGPSDevice.Location = new System.Drawing.Point(152, 16);
			this.comboGPSDevice.Name = "comboGPSDevice";
			this.comboGPSDevice.Size = new System.Drawing.Size(272, 21);
			this.comboGPSDevice.TabIndex = 1;
			// 
			// numShowPositionY
			// 
			this.numShowPositionY.Location = new System.Drawing.Point(336, 240);
			this.numShowPositionY.Name = "numShowPositionY";
			this.numShowPositionY.Size = new System.Drawing.Size(56, 20);
			this.numShowPositionY.TabIndex = 12;
			// 
			// numShowPositionX
			// 
			this.numShowPositionX.Location = new System.Drawing.Point(232, 240);
			this.numShowPositionX.Name = "numShowPositionX";
			this.numShowPositionX.Size = new System.Drawing.Size(56, 20);
			this.numShowPositionX.TabIndex = 11;
			// 
			// trackShowTrace
			// 
			this.trackShowTrace.Location = new System.Drawing.Point(200, 184);
			this.trackShowTrace.Name = "trackShowTrace";
			this.trackShowTrace.Size = new System.Drawing.Size(224, 45);
			this.trackShowTrace.TabIndex = 9;
			// 
			// trackLockZoom
			// 
			this.trackLockZoom.Location = new System.Drawing.Point(200, 136);
			this.trackLockZoom.Name = "trackLockZoom";
			this.trackLockZoom.Size = new System.Drawing.Size(224, 45);
			this.trackLockZoom.TabIndex = 7;
			// 
			// label2
			// 
			this.label2.Location = new System.Drawing.Point(272, 96);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(56, 16);
			this.label2.TabIndex = 5;
			this.label2.Text = "seconds";
			// 
			// numUpdateGPS
			// 
			this.numUpdateGPS.Location = new System.Drawing.Point(200, 96);
			this.numUpdateGPS.Maximum = new System.Decimal(new int[] {
																		 600,
																		 0,
																		 0,
																		 0});
			this.numUpdateGPS.Minimum = new System.Decimal(new int[] {
																		 1,
																		 0,
																		 0,
																		 0});
			this.numUpdateGPS.Name = "numUpdateGPS";
			this.numUpdateGPS.Size = new System.Drawing.Size(64, 20);
			this.numUpdateGPS.TabIndex = 4;
			this.numUpdateGPS.Value = new System.Decimal(new int[] {
																	   1,
																	   0,
																	   0,
																	   0});
			// 
			// checkShowPosition
			// 
			this.checkShowPosition.Location = new System.Drawing.Point(80, 240);
			this.checkShowPosition.Name = "checkShowPosition";
			this.checkShowPosition.Size = new System.Drawing.Size(136, 16);
			this.checkShowPosition.TabIndex = 10;
			this.checkShowPosition.Text = "Always show position:";
			// 
			// checkShowTrace
			// 
			this.checkShowTrace.Location = new System.Drawing.Point(80, 192);
			this.checkShowTrace.Name = "checkShowTrace";
			this.checkShowTrace.Size = new System.Drawing.Size(128, 16);
			this.checkShowTrace.TabIndex = 8;
			this.checkShowTrace.Text = "Show route tracing:";
			// 
			// checkLockZoom
			// 
			this.checkLockZoom.Location = new System.Drawing.Point(80, 144);
			this.checkLockZoom.Name = "checkLockZoom";
			this.checkLockZoom.Size = new System.Drawing.Size(128, 16);
			this.checkLockZoom.TabIndex = 6;
			this.checkLockZoom.Text = "Lock zoom level:";
			// 
			// checkUpdateGPS
			// 
			this.checkUpdateGPS.Location = new System.Drawing.Point(80, 96);
			this.checkUpdateGPS.Name = "checkUpdateGPS";
			this.checkUpdateGPS.Size = new System.Drawing.Size(128, 16);
			this.checkUpdateGPS.TabIndex = 3;
			this.checkUpdateGPS.Text = "Update map every";
			// 
			// buttonGPSRefresh
			// 
			this.buttonGPSRefresh.Location = new System.Drawing.Point(80, 48);
			this.buttonGPSRefresh.Name = "buttonGPSRefresh";
			this.buttonGPSRefresh.Size = new System.Drawing.Size(344, 24);
			this.buttonGPSRefresh.TabIndex = 2;
			this.buttonGPSRefresh.Text = "Refresh";
			this.buttonGPSRefresh.Click += new System.EventHandler(this.buttonRefresh_Click);
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(80, 24);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(72, 16);
			this.label1.TabIndex = 0;
			this.label1.Text = "GPS Device:";
			// 
			// tabUpload
			// 
			this.tabUpload.Controls.AddRange(new System.Windows.Forms.Control[] {
																					this.groupBox1,
																					this.buttonUploadNow,
																					this.textUploadURL,
																					this.label4,
																					this.label3,
																					this.numUploadData,
																					this.checkUploadData});
			this.tabUpload.Location = new System.Drawing.Point(4, 22);
			this.tabUpload.Name = "tabUpload";
			this.tabUpload.Size = new System.Drawing.Size(488, 278);
			this.tabUpload.TabIndex = 1;
			this.tabUpload.Text = "Upload";
			// 
			// groupBox1
			// 
			this.groupBox1.Controls.AddRange(new System.Windows.Forms.Control[] {
																					this.buttonTest,
																					this.textTestComment,
																					this.label10,
																					this.textTestSpeed,
																					this.label8,
																					this.textTestBearing,
																					this.label9,
																					this.textTestAlt,
																					this.label7,
																					this.textTestLong,
																					this.label6,
																					this.textTestLat,
																					this.label5});
			this.groupBox1.Location = new System.Drawing.Point(8, 88);
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.Size = new System.Drawing.Size(472, 176);
			this.groupBox1.TabIndex = 6;
			this.groupBox1.TabStop = false;
			this.groupBox1.Text = "Test Data";
			// 
			// buttonTest
			// 
			this.buttonTest.Location = new System.Drawing.Point(8, 144);
			this.buttonTest.Name = "buttonTest";
			this.buttonTest.Size = new System.Drawing.Size(456, 23);
			this.buttonTest.TabIndex = 12;
			this.buttonTest.Text = "Test";
			this.buttonTest.Click += new System.EventHandler(this.buttonTest_Click);
			// 
			// textTestComment
			// 
			this.textTestComment.Location = new System.Drawing.Point(72, 104);
			this.textTestComment.Name = "textTestComment";
			this.textTestComment.Size = new System.Drawing.Size(392, 20);
			this.textTestComment.TabIndex = 11;
			this.textTestComment.Text = "Test from NavPC";
			// 
			// label10
			// 
			this.label10.Location = new System.Drawing.Point(8, 112);
			this.label10.Name = "label10";
			this.label10.Size = new System.Drawing.Size(64, 16);
			this.label10.TabIndex = 10;
			this.label10.Text = "Comment:";
			// 
			// textTestSpeed
			// 
			this.textTestSpeed.Location = new System.Drawing.Point(232, 64);
			this.textTestSpeed.Name = "textTestSpeed";
			this.textTestSpeed.Size = new System.Drawing.Size(72, 20);
			this.textTestSpeed.TabIndex = 9;
			this.textTestSpeed.Text = "1.0";
			// 
			// label8
			// 
			this.label8.Location = new System.Drawing.Point(184, 72);
			this.label8.Name = "label8";
			this.label8.Size = new System.Drawing.Size(64, 16);
			this.label8.TabIndex = 8;
			this.label8.Text = "Speed:";
			// 
			// textTestBearing
			// 
			this.textTestBearing.Location = new System.Drawing.Point(72, 64);
			this.textTestBearing.Name = "textTestBearing";
			this.textTestBearing.Size = new System.Drawing.Size(72, 20);
			this.textTestBearing.TabIndex = 7;
			this.textTestBearing.Text = "270.0";
			// 
			// label9
			// 
			this.label9.Location = new System.Drawing.Point(16, 72);
			this.label9.Name = "label9";
			this.label9.Size = new System.Drawing.Size(64, 16);
			this.label9.TabIndex = 6;
			this.label9.Text = "Bearing:";
			// 
			// textTestAlt
			// 
			this.textTestAlt.Location = new System.Drawing.Point(384, 24);
			this.textTestAlt.Name = "textTestAlt";
			this.textTestAlt.Size = new System.Drawing.Size(72, 20);
			this.textTestAlt.TabIndex = 5;
			this.textTestAlt.Text = "10.0";
			// 
			// label7
			// 
			this.label7.Location = new System.Drawing.Point(328, 32);
			this.label7.Name = "label7";
			this.label7.Size = new System.Drawing.Size(64, 16);
			this.label7.TabIndex = 4;
			this.label7.Text = "Altitude:";
			// 
			// textTestLong
			// 
			this.textTestLong.Location = new System.Drawing.Point(232, 24);
			this.textTestLong.Name = "textTestLong";
			this.textTestLong.Size = new System.Drawing.Size(72, 20);
			this.textTestLong.TabIndex = 3;
			this.textTestLong.Text = "-122.33207";
			// 
			// label6
			// 
			this.label6.Location = new System.Drawing.Point(168, 32);
			this.label6.Name = "label6";
			this.label6.Size = new System.Drawing.Size(64, 16);
			this.label6.TabIndex = 2;
			this.label6.Text = "Longitude:";
			// 
			// textTestLat
			// 
			this.textTestLat.Location = new System.Drawing.Point(72, 24);
			this.textTestLat.Name = "textTestLat";
			this.textTestLat.Size = new System.Drawing.Size(72, 20);
			this.textTestLat.TabIndex = 1;
			this.textTestLat.Text = "47.60621";
			// 
			// label5
			// 
			this.label5.Location = new System.Drawing.Point(16, 32);
			this.label5.Name = "label5";
			this.label5.Size = new System.Drawing.Size(64, 16);
			this.label5.TabIndex = 0;
			this.label5.Text = "Latitude:";
			// 
			// buttonUploadNow
			// 
			this.buttonUploadNow.Location = new System.Drawing.Point(408, 16);
			this.buttonUploadNow.Name = "buttonUploadNow";
			this.buttonUploadNow.Size = new System.Drawing.Size(72, 56);
			this.buttonUploadNow.TabIndex = 3;
			this.buttonUploadNow.Text = "Upload Now";
			this.buttonUploadNow.Click += new System.EventHandler(this.buttonUpload_Click);
			// 
			// textUploadURL
			// 
			this.textUploadURL.Location = new System.Drawing.Point(96, 48);
			this.textUploadURL.Name = "textUploadURL";
			this.textUploadURL.Size = new System.Drawing.Size(304, 20);
			this.textUploadURL.TabIndex = 5;
			this.textUploadURL.Text = "http://tracker.example/pv/where/data.asp";
			// 
			// label4
			// 
			this.label4.Location = new System.Drawing.Point(16, 56);
			this.label4.Name = "label4";
			this.label4.Size = new System.Drawing.Size(72, 16);
			this.label4.TabIndex = 4;
			this.label4.Text = "Upload URL:";
			// 
			// label3
			// 
			this.label3.Location = new System.Drawing.Point(200, 16);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(48, 16);
			this.label3.TabIndex = 2;
			this.label3.Text = "seconds";
			// 
			// numUploadData
			// 
			this.numUploadData.Location = new System.Drawing.Point(136, 16);
			this.numUploadData.Maximum = new System.Decimal(new int[] {
																		  600,
																		  0,
																		  0,
																		  0});
			this.numUploadData.Minimum = new System.Decimal(new int[] {
																		  10,
																		  0,
																		  0,
																		  0});
			this.numUploadData.Name = "numUploadData";
			this.numUploadData.Size = new System.Drawing.Size(56, 20);
			this.numUploadData.TabIndex = 1;
			this.numUploadData.Value = new System.Decimal(new int[] {
																		10,
																		0,
																		0,
																		0});
			// 
			// checkUploadData
			// 
			this.checkUploadData.Location = new System.Drawing.Point(16, 16);
			this.checkUploadData.Name = "checkUploadData";
			this.checkUploadData.Size = new System.Drawing.Size(120, 16);
			this.checkUploadData.TabIndex = 0;
			this.checkUploadData.Text = "Upload data every";
			// 
			// tabTraffic
			// 
			this.tabTraffic.Controls.AddRange(new System.Windows.Forms.Control[] {
																					 this.buttonTrafficUpdate,
																					 this.groupBox2,
																					 this.checkTrafficMessages,
																					 this.checkTrafficLegend,
																					 this.label13,
																					 this.numUpdateTraffic,
																					 this.checkUpdateTraffic,
																					 this.textTrafficURL,
																					 this.label12,
																					 this.comboMetropolitan,
																					 this.label11});
			this.tabTraffic.Location = new System.Drawing.Point(4, 22);
			this.tabTraffic.Name = "tabTraffic";
			this.tabTraffic.Size = new System.Drawing.Size(488, 278);
			this.tabTraffic.TabIndex = 2;
			this.tabTraffic.Text = "Traffic";
			// 
			// buttonTrafficUpdate
			// 
			this.buttonTrafficUpdate.Location = new System.Drawing.Point(352, 104);
			this.buttonTrafficUpdate.Name = "buttonTrafficUpdate";
			this.buttonTrafficUpdate.Size = new System.Drawing.Size(104, 80);
			this.buttonTrafficUpdate.TabIndex = 7;
			this.buttonTrafficUpdate.Text = "Update Now";
			// 
			// groupBox2
			// 
			this.groupBox2.Controls.AddRange(new System.Windows.Forms.Control[] {
																					this.radioTrafficVolume,
																					this.radioTrafficCongestion,
																					this.radioTrafficSpeed});
			this.groupBox2.Location = new System.Drawing.Point(8, 208);
			this.groupBox2.Name = "groupBox2";
			this.groupBox2.Size = new System.Drawing.Size(472, 56);
			this.groupBox2.TabIndex = 10;
			this.groupBox2.TabStop = false;
			this.groupBox2.Text = "Mode";
			// 
			// radioTrafficVolume
			// 
			this.radioTrafficVolume.Location = new System.Drawing.Point(356, 24);
			this.radioTrafficVolume.Name = "radioTrafficVolume";
			this.radioTrafficVolume.Size = new System.Drawing.Size(80, 16);
			this.radioTrafficVolume.TabIndex = 2;
			this.radioTrafficVolume.Text = "Volume";
			// 
			// radioTrafficCongestion
			// 
			this.radioTrafficCongestion.Location = new System.Drawing.Point(196, 24);
			this.radioTrafficCongestion.Name = "radioTrafficCongestion";
			this.radioTrafficCongestion.Size = new System.Drawing.Size(80, 16);
			this.radioTrafficCongestion.TabIndex = 1;
			this.radioTrafficCongestion.Text = "Congestion";
			// 
			// radioTrafficSpeed
			// 
			this.radioTrafficSpeed.Location = new System.Drawing.Point(36, 24);
			this.radioTrafficSpeed.Name = "radioTrafficSpeed";
			this.radioTrafficSpeed.Size = new System.Drawing.Size(104, 16);
			this.radioTrafficSpeed.TabIndex = 0;
			this.radioTrafficSpeed.Text = "Speed";
			// 
			// checkTrafficMessages
			// 
			this.checkTrafficMessages.Location = new System.Drawing.Point(32, 168);
			this.checkTrafficMessages.Name = "checkTrafficMessages";
			this.checkTrafficMessages.Size = new System.Drawing.Size(208, 16);
			this.checkTrafficMessages.TabIndex = 9;
			this.checkTrafficMessages.Text = "Automatically show new messages";
			// 
			// checkTrafficLegend
			// 
			this.checkTrafficLegend.Location = new System.Drawing.Point(32, 136);
			this.checkTrafficLegend.Name = "checkTrafficLegend";
			this.checkTrafficLegend.Size = new System.Drawing.Size(104, 16);
			this.checkTrafficLegend.TabIndex = 8;
			this.checkTrafficLegend.Text = "Show legend";
			// 
			// label13
			// 
			this.label13.Location = new System.Drawing.Point(256, 104);
			this.label13.Name = "label13";
			this.label13.Size = new System.Drawing.Size(48, 16);
			this.label13.TabIndex = 6;
			this.label13.Text = "seconds";
			// 
			// numUpdateTraffic
			// 
			this.numUpdateTraffic.Location = new System.Drawing.Point(184, 104);
			this.numUpdateTraffic.Maximum = new System.Decimal(new int[] {
																			 600,
																			 0,
																			 0,
																			 0});
			this.numUpdateTraffic.Minimum = new System.Decimal(new int[] {
																			 300,
																			 0,
																			 0,
																			 0});
			this.numUpdateTraffic.Name = "numUpdateTraffic";
			this.numUpdateTraffic.Size = new System.Drawing.Size(64, 20);
			this.numUpdateTraffic.TabIndex = 5;
			this.numUpdateTraffic.Value = new System.Decimal(new int[] {
																		   300,
																		   0,
																		   0,
																		   0});
			// 
			// checkUpdateTraffic
			// 
			this.checkUpdateTraffic.Location = new System.Drawing.Point(32, 104);
			this.checkUpdateTraffic.Name = "checkUpdateTraffic";
			this.checkUpdateTraffic.Size = new System.Drawing.Size(160, 16);
			this.checkUpdateTraffic.TabIndex = 4;
			this.checkUpdateTraffic.Text = "Update traffic data every";
			// 
			// textTrafficURL
			// 
			this.textTrafficURL.Location = new System.Drawing.Point(96, 56);
			this.textTrafficURL.Name = "textTrafficURL";
			this.textTrafficURL.ReadOnly = true;
			this.textTrafficURL.Size = new System.Drawing.Size(360, 20);
			this.textTrafficURL.TabIndex = 3;
			this.textTrafficURL.Text = "http://images.wsdot.wa.gov/nwflow/wireless/";
			// 
			// label12
			// 
			this.label12.Location = new System.Drawing.Point(32, 64);
			this.label12.Name = "label12";
			this.label12.Size = new System.Drawing.Size(64, 16);
			this.label12.TabIndex = 2;
			this.label12.Text = "Data URL:";
			// 
			// comboMetropolitan
			// 
			this.comboMetropolitan.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.comboMetropolitan.Items.AddRange(new object[] {
																   "Seattle"});
			this.comboMetropolitan.Location = new System.Drawing.Point(136, 16);
			this.comboMetropolitan.Name = "comboMetropolitan";
			this.comboMetropolitan.Size = new System.Drawing.Size(200, 21);
			this.comboMetropolitan.TabIndex = 1;
			// 
			// label11
			// 
			this.label11.Location = new System.Drawing.Point(32, 24);
			this.label11.Name = "label11";
			this.label11.Size = new System.Drawing.Size(100, 16);
			this.label11.TabIndex = 0;
			this.label11.Text = "Metropolitan Area:";
			// 
			// tabWiFi
			// 
			this.tabWiFi.Controls.AddRange(new System.Windows.Forms.Control[] {
																				  this.label14});
			this.tabWiFi.Location = new System.Drawing.Point(4, 22);
			this.tabWiFi.Name = "tabWiFi";
			this.tabWiFi.Size = new System.Drawing.Size(488, 278);
			this.tabWiFi.TabIndex = 3;
			this.tabWiFi.Text = "WiFi";
			// 
			// label14
			// 
			this.label14.Location = new System.Drawing.Point(172, 131);
			this.label14.Name = "label14";
			this.label14.Size = new System.Drawing.Size(152, 16);
			this.label14.TabIndex = 0;
			this.label14.Text = "TODO: Not Yet Implemented";
			// 
			// tabRadar
			// 
			this.tabRadar.Controls.AddRange(new System.Windows.Forms.Control[] {
																				   this.label15});
			this.tabRadar.Location = new System.Drawing.Point(4, 22);
			this.tabRadar.Name = "tabRadar";
			this.tabRadar.Size = new System.Drawing.Size(488, 278);
			this.tabRadar.TabIndex = 4;
			this.tabRadar.Text = "Radar";
			// 
			// label15
			// 
			this.label15.Location = new System.Drawing.Point(172, 131);
			this.label15.Name = "label15";
			this.label15.Size = new System.Drawing.Size(152, 16);
			this.label15.TabIndex = 1;
			this.label15.Text = "TODO: Not Yet Implemented";
			// 
			// buttonOK
			// 
			this.buttonOK.Location = new System.Drawing.Point(248, 328);
			this.buttonOK.Name = "buttonOK";
			this.buttonOK.TabIndex = 1;
			this.buttonOK.Text = "OK";
			this.buttonOK.Click += new System.EventHandler(this.buttonOK_Click);
			// 
			// buttonCancel
			// 
			this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.buttonCancel.Location = new System.Drawing.Point(336, 328);
			this.buttonCancel.Name = "buttonCancel";
			this.buttonCancel.TabIndex = 2;
			this.buttonCancel.Text = "Cancel";
			// 
			// buttonApply
			// 
			this.buttonApply.Location = new System.Drawing.Point(424, 328);
			this.buttonApply.Name = "buttonApply";
			this.buttonApply.TabIndex = 3;
			this.buttonApply.Text = "Apply";
			this.buttonApply.Click += new System.EventHandler(this.buttonApply_Click);
			// 
			// FormConfig
			// 
			this.AcceptButton = this.buttonOK;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.buttonCancel;
			this.ClientSize = new System.Drawing.Size(512, 358);
			this.Controls.AddRange(new System.Windows.Forms.Control[] {
																		  this.buttonApply,
																		  this.buttonCancel,
																		  this.buttonOK,
																		  this.tabControl1});
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "FormConfig";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "NavPC Configuration";
			this.Load += new System.EventHandler(this.FormConfig_Load);
			this.tabControl1.ResumeLayout(false);
			this.tabGPS.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.numShowPositionY)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.numShowPositionX)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.trackShowTrace)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.trackLockZoom)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.numUpdateGPS)).EndInit();
			this.tabUpload.ResumeLayout(false);
			this.groupBox1.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.numUploadData)).EndInit();
			this.tabTraffic.ResumeLayout(false);
			this.groupBox2.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.numUpdateTraffic)).EndInit();
			this.tabWiFi.ResumeLayout(false);
			this.tabRadar.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// Called once for each port that GetSerialPorts finds. The combo shows the friendly name;
		/// the port name is kept at the same index in m_oPortNames.
		/// </summary>
		private void GetSerialPortsCallback(Utils.SerialPortInfo oSerialPortInfo)
		{
			// The combo box is not sorted, so this item and the port name added next share the
			// same index, and Apply relies on that to turn a selected index into a port name.
			comboGPSDevice.Items.Add(oSerialPortInfo.strFriendlyName);
			m_oPortNames.Add(oSerialPortInfo.strPortName);
		}

		public void RefreshSerialPorts()
		{
			// remember which one (if any) is selected
			int iOldIndex = comboGPSDevice.SelectedIndex;
			
			// clear combo box
			comboGPSDevice.Items.Clear();
			// Both lists are cleared together so their indexes stay paired; clearing only one
			// would make Apply read the wrong port name.
			m_oPortNames.Clear();

			// set cursor to wait
			System.Windows.Forms.Cursor cursorOld = this.Cursor;
			// The exception is caught below, so the old cursor is restored even when port
			// enumeration fails.
			this.Cursor = System.Windows.Forms.Cursors.WaitCursor;
			
			try
			{
				// refresh (load) combo box
				Utils.GetSerialPorts(new Utils.GetSerialPortsCallbackDelegate(GetSerialPortsCallback));
			}
			catch(Exception ex)
			{
				MessageBox.Show(ex.Message, "Exception in GetSerialPorts");
			}

			// On the first call nothing was selected, so the first port is chosen; with no ports
			// found the count check below leaves the selection empty.
			if(-1 == iOldIndex)
			{
				// first time: set to first item
				iOldIndex = 0;
			}

			// select previous (or first) item
			if(iOldIndex < comboGPSDevice.Items.Count)
			{
				// The old selection is kept by position, not by name, so after a refresh it can
				// point to a different port if the list changed.
				comboGPSDevice.SelectedIndex = iOldIndex;
			}

			// reset cursor
			this.Cursor = cursorOld;
		}

		private void FormConfig_Load(object sender, System.EventArgs e)
		{
			// This must run before IndexOf below, because m_oPortNames is empty until the ports
			// are listed.
			RefreshSerialPorts();

			// show the saved settings
			Utils.LoadRegistry();
			// IndexOf uses string equality and returns -1 when the saved port is not listed, which
			// leaves the default selection made by RefreshSerialPorts.
			int intPort = m_oPortNames.IndexOf(Utils.m_strGPSComPort);
			if(-1 != intPort)
			{
				comboGPSDevice.SelectedIndex = intPort;
			}
			// A stored interval of 0 means the feature is off; for example, 0 leaves the box
			// unchecked and shows the minimum of 1 in the spinner, because 0 is outside its range.
			checkUpdateGPS.Checked = Utils.m_intUpdateGPS > 0;
			numUpdateGPS.Value = Math.Max(Utils.m_intUpdateGPS, numUpdateGPS.Minimum);
			checkShowPosition.Checked = Utils.m_boolEnableCenter;
			checkShowTrace.Checked = Utils.m_boolEnableTrace;
			checkUploadData.Checked = Utils.m_intUploadData > 0;
			// A stored value of 0 shows as 10, the minimum, with the box unchecked.
			numUploadData.Value = Math.Max(Utils.m_intUploadData, numUploadData.Minimum);
			textUploadURL.Text = Utils.m_strUploadURL;
		}

		private void buttonOK_Click(object sender, System.EventArgs e)
		{
			// Write/Apply configuration settings
			buttonApply.PerformClick();

			// Apply runs first so the settings are written before the dialog closes with OK.
			this.DialogResult = DialogResult.OK;
		}

		private void buttonApply_Click(object sender, System.EventArgs e)
		{
			// the worker loads the settings on every loop, so they are set and saved together
			lock(typeof(Utils))
			{
				// With no ports listed the index is -1, and the previously saved port is kept
				// unchanged.
				if(-1 != comboGPSDevice.SelectedIndex)
				{
					Utils.m_strGPSComPort = (string)m_oPortNames[comboGPSDevice.SelectedIndex];
				}
				// An unchecked box stores 0, whatever the spinner shows; for example, a checked
				// box with 30 stores 30.
				Utils.m_intUpdateGPS = checkUpdateGPS.Checked ? (int)numUpdateGPS.Value : 0;
				Utils.m_boolEnableCenter = checkShowPosition.Checked;
				Utils.m_boolEnableTrace = checkShowTrace.Checked;
				Utils.m_intUploadData = checkUploadData.Checked ? (int)numUploadData.Value : 0;
				Utils.m_strUploadURL = textUploadURL.Text;
				Utils.SaveRegistry();
			}
		}

		private void buttonRefresh_Click(object sender, System.EventArgs e)
		{
			RefreshSerialPorts();
		}

		private void buttonUpload_Click(object sender, System.EventArgs e)
		{
			// Get GPS data and upload it
			String strURL = textUploadURL.Text;
			// This uses the URL currently in the text box, even if it has not been applied, and
			// sends an empty comment.
			Utils.UploadGPSData(strURL, Utils.GetLastKnownGPSPosition(), "");
		}

		private void buttonTest_Click(object sender, System.EventArgs e)
		{
			String strURL = textUploadURL.Text;
			String strComment = textTestComment.Text;
			Utils.GPSPosition oGPSPosition = new Utils.GPSPosition();
			oGPSPosition.dLatitude = Convert.ToDouble(textTestLat.Text, CultureInfo.InvariantCulture);
			oGPSPosition.dLongitude = Convert.ToDouble(textTestLong.Text, CultureInfo.InvariantCulture);
			oGPSPosition.dAntennaAltitude = Convert.ToDouble(textTestAlt.Text, CultureInfo.InvariantCulture);
			oGPSPosition.dBearing = Convert.ToDouble(textTestBearing.Text, CultureInfo.InvariantCulture);
			oGPSPosition.dSpeed = Convert.ToDouble(textTestSpeed.Text, CultureInfo.InvariantCulture);
			Utils.UploadGPSData(strURL, oGPSPosition, strComment);
		}
	}
}
