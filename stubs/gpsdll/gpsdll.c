/* Stand-in for the native GPS library gpsdll.dll: a folder holds the serial ports (GPSDLL_PORTS,
   else ./ports); each COMn in it is a file of NMEA sentences, or a link to a serial device.
   A reader thread follows the open port as tail -f does and keeps the last known position from
   $GPGGA and $GPRMC sentences. */
#include <dirent.h>
#include <fcntl.h>
#include <pthread.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <unistd.h>

/* laid out as Utils.GPSPosition */
typedef struct
{
	double dLatitude;
	double dLongitude;
	double dBearing;
	double dSpeed;
	unsigned short wFixYear, wFixMonth, wFixDay, wFixHour, wFixMinute, wFixSecond;
	unsigned short nSatellites;
	double dAntennaAltitude;
	unsigned short wQualityIndicator;
} GPSPosition;

/* laid out as Utils.SerialPortInfo */
typedef struct
{
	char strDevPath[256];
	char strPortName[5];
	char strFriendlyName[64];
	char strPortDesc[64];
	int bUsbDevice;
} SerialPortInfo;

typedef void (*GetSerialPortsCallback)(SerialPortInfo oSerialPortInfo);

static pthread_mutex_t m_oLock = PTHREAD_MUTEX_INITIALIZER;
static GPSPosition m_oPosition;
static pthread_t m_oReader;
static int m_intPort = -1;
static volatile int m_bStop;

static const char *PortsFolder(void)
{
	const char *strFolder = getenv("GPSDLL_PORTS");
	return strFolder ? strFolder : "ports";
}

/* ddmm.mmmm with its hemisphere to signed degrees */
static double Degrees(const char *strValue, const char *strHemisphere)
{
	double d = atof(strValue);
	double dDegrees = (int)(d / 100) + (d - (int)(d / 100) * 100) / 60;
	return ('S' == *strHemisphere || 'W' == *strHemisphere) ? -dDegrees : dDegrees;
}

/* hhmmss.ss into the fix time */
static void FixTime(GPSPosition *pPos, const char *strTime)
{
	int intTime = atoi(strTime);
	pPos->wFixHour = intTime / 10000;
	pPos->wFixMinute = intTime / 100 % 100;
	pPos->wFixSecond = intTime % 100;
}

static void ParseSentence(char *strLine)
{
	char *pStar = strchr(strLine, '*');
	char *strFields[20];
	int intFields = 0;
	unsigned char bSum = 0;
	char *p;

	if('$' != strLine[0] || NULL == pStar)
		return;
	for(p = strLine + 1; p < pStar; p++)
		bSum ^= (unsigned char)*p;
	if(strtol(pStar + 1, NULL, 16) != bSum)
		return;
	*pStar = '\0';

	/* split on commas, keeping the empty fields */
	for(p = strLine; intFields < 20; p++)
	{
		strFields[intFields++] = p;
		if(NULL == (p = strchr(p, ',')))
			break;
		*p = '\0';
	}

	pthread_mutex_lock(&m_oLock);
	if(0 == strcmp(strFields[0], "$GPGGA") && intFields >= 10 && atoi(strFields[6]) > 0)
	{
		FixTime(&m_oPosition, strFields[1]);
		m_oPosition.dLatitude = Degrees(strFields[2], strFields[3]);
		m_oPosition.dLongitude = Degrees(strFields[4], strFields[5]);
		m_oPosition.wQualityIndicator = atoi(strFields[6]);
		m_oPosition.nSatellites = atoi(strFields[7]);
		m_oPosition.dAntennaAltitude = atof(strFields[9]);
	}
	else if(0 == strcmp(strFields[0], "$GPRMC") && intFields >= 10 && 'A' == strFields[2][0])
	{
		int intDate = atoi(strFields[9]);
		FixTime(&m_oPosition, strFields[1]);
		m_oPosition.dSpeed = atof(strFields[7]);
		m_oPosition.dBearing = atof(strFields[8]);
		m_oPosition.wFixDay = intDate / 10000;
		m_oPosition.wFixMonth = intDate / 100 % 100;
		m_oPosition.wFixYear = 2000 + intDate % 100;
	}
	pthread_mutex_unlock(&m_oLock);
}

static void *ReaderMain(void *pArg)
{
	char strLine[256];
	size_t intLength = 0;
	char c;
	ssize_t intRead;

	while(!m_bStop)
	{
		intRead = read(m_intPort, &c, 1);
		if(1 != intRead)
		{
			/* at the end for now: wait for more */
			usleep(50000);
			continue;
		}
		if('\n' == c || '\r' == c)
		{
			strLine[intLength] = '\0';
			if(intLength > 0)
				ParseSentence(strLine);
			intLength = 0;
		}
		else if(intLength < sizeof(strLine) - 1)
		{
			strLine[intLength++] = c;
		}
	}
	return pArg;
}

int StopGPS(void)
{
	if(m_intPort < 0)
		return 0;
	m_bStop = 1;
	pthread_join(m_oReader, NULL);
	close(m_intPort);
	m_intPort = -1;
	return 0;
}

int StartGPS(const char *strComPort)
{
	char strPath[512];

	StopGPS();
	snprintf(strPath, sizeof(strPath), "%s/%s", PortsFolder(), strComPort);
	m_intPort = open(strPath, O_RDONLY | O_NONBLOCK | O_NOCTTY);
	if(m_intPort < 0)
		return 1;

	pthread_mutex_lock(&m_oLock);
	memset(&m_oPosition, 0, sizeof(m_oPosition));
	pthread_mutex_unlock(&m_oLock);
	m_bStop = 0;
	if(0 != pthread_create(&m_oReader, NULL, ReaderMain, NULL))
	{
		close(m_intPort);
		m_intPort = -1;
		return 1;
	}
	return 0;
}

GPSPosition GetLastKnownGPSPosition(void)
{
	GPSPosition oPosition;
	pthread_mutex_lock(&m_oLock);
	oPosition = m_oPosition;
	pthread_mutex_unlock(&m_oLock);
	return oPosition;
}

static int ComparePorts(const void *p1, const void *p2)
{
	return strcmp((const char *)p1, (const char *)p2);
}

int GetSerialPorts(GetSerialPortsCallback oCallback)
{
	char strPorts[256][5];
	int intPorts = 0, i;
	struct dirent *pEntry;
	DIR *pFolder = opendir(PortsFolder());

	if(NULL == pFolder)
		return 0;
	while(NULL != (pEntry = readdir(pFolder)) && intPorts < 256)
	{
		/* COM and a number, in the 4 characters that a port name holds */
		if(0 == strncmp(pEntry->d_name, "COM", 3) && strlen(pEntry->d_name) <= 4 &&
			strspn(pEntry->d_name + 3, "0123456789") == strlen(pEntry->d_name + 3) && pEntry->d_name[3])
		{
			strcpy(strPorts[intPorts++], pEntry->d_name);
		}
	}
	closedir(pFolder);
	qsort(strPorts, intPorts, sizeof(strPorts[0]), ComparePorts);

	for(i = 0; i < intPorts; i++)
	{
		SerialPortInfo oInfo;
		memset(&oInfo, 0, sizeof(oInfo));
		snprintf(oInfo.strDevPath, sizeof(oInfo.strDevPath), "%s/%s", PortsFolder(), strPorts[i]);
		strcpy(oInfo.strPortName, strPorts[i]);
		snprintf(oInfo.strFriendlyName, sizeof(oInfo.strFriendlyName), "GPS receiver (%s)", strPorts[i]);
		snprintf(oInfo.strPortDesc, sizeof(oInfo.strPortDesc), "NMEA 0183 serial port");
		oCallback(oInfo);
	}
	return 0;
}
