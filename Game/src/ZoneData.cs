using System.Collections.Generic;

// A gaming zone from the main server's zone list, with the button that shows it.
public class ZoneData
{
	public string ZoneName;
	public List<string> GameServerIps;
	public ZoneButton Button;
	public float AvgPing;
}
