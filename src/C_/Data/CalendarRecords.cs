/*
 * Calendar reward collection record: the last collection timestamp and the count for this month
 * are held in SecuredInt fields and exposed as plain int properties.
 */
using UnityEngine;
using System;

[Serializable]
public class CalendarRecords
{
	SecuredInt _lastCalendarCollectionTimestamp = new SecuredInt();
	SecuredInt _numOfCalendarCollectionThisMonth = new SecuredInt();
	public CalendarData[] CalendarRewards;
	
	public int  LastCalendarCollectionTimestamp{
		get{ return _lastCalendarCollectionTimestamp.Value; }
		set{ _lastCalendarCollectionTimestamp.Value = value; }
	}
	
	public int  NumOfCalendarCollectionThisMonth{
		get{ return _numOfCalendarCollectionThisMonth.Value; }
		set{ _numOfCalendarCollectionThisMonth.Value = value;  }
	}
}
