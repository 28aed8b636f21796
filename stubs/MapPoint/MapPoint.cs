// Stand-in for the MapPoint host program's object model: only the members that the add-in
// calls, and Pushpin.Delete for what the user does on the map. Each change to the map is printed
// on one line and clears Saved, as in the real host.
using System;
using System.Collections;

namespace MapPoint
{
	public enum GeoUnits
	{
		geoMiles = 0,
		geoKm = 1
	}

	public class Location
	{
		public double Latitude;
		public double Longitude;
		public double Altitude;

		public override string ToString()
		{
			return string.Format("{0}, {1}", Latitude, Longitude);
		}
	}

	public class Pushpin
	{
		private _Map m_oMap;
		private Location m_oLocation;
		public string Name;
		public int Symbol;

		public Pushpin(_Map oMap, Location oLocation, string strName)
		{
			m_oMap = oMap;
			m_oLocation = oLocation;
			Name = strName;
		}

		public Location Location
		{
			get { return m_oLocation; }
			set
			{
				if(null == m_oMap)
				{
					throw new InvalidOperationException("the pushpin was deleted");
				}
				m_oLocation = value;
				m_oMap.Changed("pushpin " + Name + " moved to " + value);
			}
		}

		// as when the user deletes the pushpin from the map
		public void Delete()
		{
			m_oMap.Pushpins.Remove(this);
			m_oMap.Changed("pushpin " + Name + " deleted");
			m_oMap = null;
		}
	}

	public class _Map
	{
		private Location m_oLocation = new Location();
		private double m_dAltitude = 10.0;
		public ArrayList Pushpins = new ArrayList();
		public bool Saved = true;

		public Location GetLocation(double dLatitude, double dLongitude, double dAltitude)
		{
			Location oLocation = new Location();
			oLocation.Latitude = dLatitude;
			oLocation.Longitude = dLongitude;
			oLocation.Altitude = dAltitude;
			return oLocation;
		}

		public Pushpin AddPushpin(Location oLocation, string strName)
		{
			Pushpin oPushpin = new Pushpin(this, oLocation, strName);
			Pushpins.Add(oPushpin);
			Changed("pushpin " + strName + " added at " + oLocation);
			return oPushpin;
		}

		public Location Location
		{
			get { return m_oLocation; }
			set
			{
				m_oLocation = value;
				Changed("map centred on " + value);
			}
		}

		public double Altitude
		{
			get { return m_dAltitude; }
			set
			{
				m_dAltitude = value;
				Changed("map altitude set to " + value);
			}
		}

		internal void Changed(string strWhat)
		{
			Saved = false;
			Console.WriteLine(strWhat);
		}
	}

	public class Map : _Map
	{
	}

	public class _Application
	{
		private Map m_oActiveMap = new Map();
		// display name, method name and target of each command, in the order added
		public ArrayList Commands = new ArrayList();
		public GeoUnits Units = GeoUnits.geoMiles;

		public Map ActiveMap
		{
			get { return m_oActiveMap; }
		}

		public void AddCommand(string strDisplayName, string strMethodName, object oTarget)
		{
			Commands.Add(new object[] { strDisplayName, strMethodName, oTarget });
		}

		public void RemoveCommands(object oTarget)
		{
			for(int i = Commands.Count - 1; i >= 0; i--)
			{
				if(((object[])Commands[i])[2] == oTarget)
				{
					Commands.RemoveAt(i);
				}
			}
		}
	}
}
