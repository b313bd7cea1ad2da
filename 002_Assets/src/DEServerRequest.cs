/*
 * Turns an object payload into a server request that can carry a reply callback. The callback is
 * only stored and exposed read-only here; SetResponseCallback sets it.
 */
using UnityEngine;

public class DEServerRequest : DEObjectData
{
    public delegate void ServerResponseCallback(DEObjectData responseData);
 
    private ServerResponseCallback _responseCallback;
    public ServerResponseCallback responseCallback {get{return _responseCallback;}}    
 
    public void SetResponseCallback(ServerResponseCallback c)
    {
        _responseCallback=c;
    }

    public DEServerRequest()
    {
    }

    /// <summary>
    /// Builds a request from the strings, ints, floats, longs, dataDict and byteArrays of the given
    /// data. No callback is set.
    /// </summary>
    public static DEServerRequest FromData(DEObjectData data)
    {
        return new DEServerRequest()
        {
            strings=data.strings,
            ints=data.ints,
            floats=data.floats,
            longs=data.longs,
            dataDict=data.dataDict,
            byteArrays=data.byteArrays
        };
    }
}
