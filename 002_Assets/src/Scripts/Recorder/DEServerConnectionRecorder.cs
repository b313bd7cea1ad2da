/*
 * Wraps the server connection so that each request enqueued after the session is established is
 * logged with the time since the previous one. On Finalise it writes the whole log as text and
 * then lets the base connection finish.
 */
using System;

public class DEServerConnectionRecorder : DEServerConnection
{
	private DateTime lastEventTime = DateTime.MinValue;

	private DERequestEventList eventList = new DERequestEventList();

	public DEServerConnectionRecorder(ClientSession clientSession)
		: base(clientSession)
	{
	}

	public override void Enqueue(DEServerRequest r)
	{
		base.Enqueue(r);
		if (SessionEstablished())
		{
			DERequestEvent dERequestEvent = new DERequestEvent();
			// Until an Update has seen the established session, lastEventTime is still
			// DateTime.MinValue, so an event enqueued before then gets an interval measured from
			// that value.
			dERequestEvent.interval = DateTime.Now.Subtract(lastEventTime);
			dERequestEvent.requestData = r.GetCopy();
			eventList.Add(dERequestEvent);
			lastEventTime = DateTime.Now;
		}
	}

	public override void Update()
	{
		base.Update();
		if (SessionEstablished() && lastEventTime == DateTime.MinValue)
		{
			lastEventTime = DateTime.Now;
		}
	}

	public override void Finalise()
	{
		// Saved where DEStressTestClient loads it from (Resources/Config/StressTestData).
		string path = UnityEngine.Application.dataPath + "/Resources/" + DEStressTestClient.dataFilePath + ".txt";
		System.IO.File.WriteAllText(path, eventList.ToData().ToString());
		DEDebug.Log("Stress test data saved to " + path);
		base.Finalise();
	}
}
