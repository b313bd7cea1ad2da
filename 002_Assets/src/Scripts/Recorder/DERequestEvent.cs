/*
 * Holds one recorded server request together with the time since the previous one, and converts it
 * to and from a DEObjectData under the keys interval and requestData.
 */
using System;

public class DERequestEvent
{
	public TimeSpan interval;

	public DEObjectData requestData;

	public DERequestEvent()
	{
	}

	public DEObjectData ToData()
	{
		DEObjectData dEObjectData = new DEObjectData();
		dEObjectData.SetTimeSpan("interval", interval);
		dEObjectData.SetData("requestData", requestData);
		return dEObjectData;
	}

	public static DERequestEvent FromData(DEObjectData d)
	{
		return new DERequestEvent
		{
			interval = d.GetTimeSpan("interval"),
			requestData = d.GetData("requestData")
		};
	}
}
