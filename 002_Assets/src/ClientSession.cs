/// <summary>
/// Runs an HTTP session with the server as a state machine that advances on each Update after
/// Start. It first fetches a server address, then runs an RSA handshake that swaps RC4 secrets and
/// gets a session id, and then carries RC4-encoded requests. Only one MWWW is in flight at a time,
/// in currentRequest. Update_SessionEstablished turns its finished bytes into responseData, which
/// the caller takes with ConsumeResponseData. Most failures go through DoError, which resets the
/// session and reports through the delegate given at construction, so Start must be called again to
/// resume.
/// </summary>
public class ClientSession
{
	public delegate void DoErrorDelegate(string title, string message);

	/// <summary>
	/// Counts Update ticks in the address and handshake phases. Both phases wait until it reaches
	/// 10 before sending, and only Reset sets it back to 0.
	/// </summary>
	int updateCount;
	DEObjectData responseData;
	bool hasLocalRSA;
	System.Security.Cryptography.RSAParameters localRSA;
	DEObjectData remoteRSA;
	RC4 localRC4, remoteRC4;
	string sessionId;
	bool secureConnectionEstablished;
	bool started;
	string serverAddress;
	MWWW currentRequest;
	/// <summary>
	/// Envelope from the last Request call, kept so a timed-out request can be resent. Handshake
	/// requests never set it, so they are never resent.
	/// </summary>
	DEObjectData currentRequestData;
	System.DateTime currentRequestTime;
	/// <summary>
	/// Running totals that Reset leaves untouched, so they span sessions. Resent requests are
	/// counted again.
	/// </summary>
	int _bytesReceived, _bytesSent;
	DoErrorDelegate doErrorDelegate;

	public ClientSession (DoErrorDelegate doErrorDelegate)
	{
		this.doErrorDelegate = doErrorDelegate;
	}
	
	/// <summary>
	/// Keeps the delegate and byte counters. Because started becomes false, Update does nothing
	/// until Start is called.
	/// </summary>
	public void Reset ()
	{
		responseData = null;
		updateCount = 0;
		remoteRSA = null;
		localRC4 = null;
		remoteRC4 = null;
		sessionId = null;
		secureConnectionEstablished = false;
		serverAddress = null;
		hasLocalRSA = false;
		started = false;
		currentRequest = null;
		currentRequestData = null;
		currentRequestTime = System.DateTime.MinValue;
	}

	public int bytesReceived {
		get {
			return _bytesReceived;
		}	
	}

	public int bytesSent {
		get {
			return _bytesSent;
		}
	}
	
	public void Start ()
	{
		started = true;
	}
	
	/// <summary>
	/// Returns false before the handshake completes or while a request is in flight, so check
	/// IsReady first. The payload is RC4-encoded with a checksum and wrapped with the session id
	/// under key "E".
	/// </summary>
	public bool Request (DEObjectData requestData)
	{
		if (!SessionEstablished ()) {
			DEDebug.LogError ("Session not established. Cannot request!");
			return false;
		}
		
		if (currentRequest != null) {
			DEDebug.LogError ("Cannot make a request while there is one in progress!");
			return false;
		}
		
		DEObjectData encodedData = new DEObjectData ();
		DEObjectData cipherRequestData = localRC4.EncodeWithChecksum (requestData);
		encodedData.SetString (DE.sessionIdIdentifier, sessionId);
		encodedData.SetData ("E", cipherRequestData);
		currentRequestData = encodedData;
		
		IssueCurrentRequestData ();
		return true;
	}

	/// <summary>
	/// Resends the stored envelope as it is, without encoding again, and restarts the 60-second
	/// timeout clock.
	/// </summary>
	void IssueCurrentRequestData ()
	{
		currentRequest = CreateWWW (currentRequestData);
		currentRequestTime = System.DateTime.Now;
	}
	
	public bool ResponseReceived ()
	{
		return (responseData != null);
	}
	
	public DEObjectData ConsumeResponseData ()
	{
		return ConsumeResponseData (true);
	}
	
	/// <summary>
	/// Hands out the pending response once and clears it; with nothing pending it returns null
	/// without error. The handshake passes false to get the raw data. When decoding yields null,
	/// the session is reset through DoError and null is returned.
	/// </summary>
	public DEObjectData ConsumeResponseData (bool decode)
	{
		DEObjectData ret = responseData;
		if (ret == null) {
			return null;
		}
		
		if (decode) {
			ret = remoteRC4.DecodeWithChecksum (ret);
		}
		
		responseData = null;
		if (ret == null) {
			DEDebug.LogError ("null data returned");
			DoError (Priralin.UIText.Get ("info"), Priralin.UIText.Get ("sorry_an_error_happened"));
		}
		return ret;
	}
	
	public bool IsReady ()
	{
		// Ready means no request in flight, no unconsumed response and a completed handshake.
		return (currentRequest == null && responseData == null && SessionEstablished ());
	}
	
	public void Update ()
	{
		if (!started) {
			return;
		}
		
		if (!ServerAddressObtained ()) {
			Update_ObtainServerAddress ();
		} else if (!SessionEstablished ()) {
			Update_AcquireSession ();
		} else {
			Update_SessionEstablished ();
		}
	}
	
	public bool ServerAddressObtained ()
	{
		return (serverAddress != null);
	}
	
	public bool SessionEstablished ()
	{
		return secureConnectionEstablished;
	}

	/// <summary>
	/// The counter is stored modulo 20, but the check uses the unreduced local value. A stored 0
	/// (first run, or after 19 becomes 20 and is stored as 0) becomes 1 and creates a new keypair.
	/// So a new keypair comes once every 20 calls, or whenever no saved key exists; otherwise the
	/// saved private key is restored.
	/// </summary>
	void ObtainLocalRSAKeypair (out DEObjectData publicRSA, out System.Security.Cryptography.RSAParameters localRSA)
	{
		int generationCounter = UnityEngine.PlayerPrefs.GetInt ("__RSAGenerationCounter", 0);
		UnityEngine.PlayerPrefs.SetInt ("__RSAGenerationCounter", ((++generationCounter) % 20));
		
		if (generationCounter == 1 || !UnityEngine.PlayerPrefs.HasKey ("__localRSA")) {
			RSA.GenerateKeyPair (1024, out publicRSA, out localRSA);
			DEObjectData privateRSA = RSA.CreatePrivateKeyData (localRSA);
			UnityEngine.PlayerPrefs.SetString ("__localRSA", privateRSA.ToString ());
		} else {
			DEObjectData privateRSA = DEObjectData.FromString (UnityEngine.PlayerPrefs.GetString ("__localRSA"));
			localRSA = RSA.Restore (privateRSA);
			publicRSA = RSA.CreatePublicKeyData (localRSA);
		}
	}

	void Update_ObtainServerAddress ()
	{
		updateCount++;
		
		// After 10 ticks, sends one address lookup. A failure resets the session; on success the
		// response text becomes the address. The finished request stays in currentRequest until
		// the first handshake request replaces it.
		if (updateCount >= 10 && currentRequest == null) {
			string url = GetGameURL ();
			url += "&lb_cmd=get";
			currentRequest = new MWWW (url);
		}
		
		if (currentRequest != null && currentRequest.isDone) {
			if (currentRequest.error != null) {
				DoError (Priralin.UIText.Get ("error"), Priralin.UIText.Get ("unable_to_reach_server"));
			} else {
				serverAddress = currentRequest.text;
				DEDebug.Log ("Obtained server address: " + serverAddress);
			}
		}
	}
	
	void Update_AcquireSession ()
	{
		updateCount++;
		// Handshake step one: send the public RSA key under DE.newSessionIdentifier. This happens
		// once, because hasLocalRSA stays true until Reset.
		if (updateCount >= 10 && !hasLocalRSA) {
			DEObjectData publicRSA = null;
			ObtainLocalRSAKeypair (out publicRSA, out localRSA);
			if (publicRSA == null) {
				DEDebug.LogError ("Unable to generate RSA keys");
				return;
			}
			hasLocalRSA = true;
			DEObjectData request = new DEObjectData ();
			request.SetData (DE.newSessionIdentifier, publicRSA);
			currentRequest = CreateWWW (request);
		}
		
		// Step two: decrypt the reply with the local private key to get the server's RC4 secret,
		// the session id and the server's public RSA key. Then send a new local RC4 secret,
		// encrypted with that key, under "____CR-4".
		if (hasLocalRSA && localRC4 == null) {
			DEObjectData responseEncrypted = ConsumeResponseData (false);
			if (responseEncrypted != null) {
				DEObjectData response = RSA.DecryptFromTransferrableData (responseEncrypted, localRSA);
				string remoteRC4SecretString = response.GetString ("rc4Secret");
				remoteRC4 = new RC4 (remoteRC4SecretString);
				sessionId = response.GetString ("sessionId");
				remoteRSA = response.GetData ("publicRSA");
				
				// Each of the three values must be non-null and at least 10 long (in bytes for the
				// key); otherwise the session is reset.
				if (remoteRC4SecretString == null || remoteRC4SecretString.Length < 10 ||
				    sessionId == null || sessionId.Length < 10 ||
				    remoteRSA == null || remoteRSA.ToBytes().Length < 10) {
					DoError (Priralin.UIText.Get ("error"), Priralin.UIText.Get ("unable_to_establish_secure_connection"));
					return;
				}
				
				string localRC4SecretString = RC4.CreateSecret (204);
				localRC4 = new RC4 (localRC4SecretString);
				DEObjectData localRC4SecretInformation = new DEObjectData ();
				localRC4SecretInformation.SetString ("rc4Secret", localRC4SecretString);
				
				DEObjectData localRC4SecretEncrypted = RSA.EncryptToTransferrableData (localRC4SecretInformation, remoteRSA);
				DEObjectData request = new DEObjectData ();
				request.SetString (DE.sessionIdIdentifier, sessionId);
				request.SetData ("____CR-4", localRC4SecretEncrypted);
				currentRequest = CreateWWW (request);
			}
		}
		
		// Step three: only a reply whose status equals "ok" completes the handshake; any other
		// reply is consumed and dropped.
		if (localRC4 != null) {
			DEObjectData response = ConsumeResponseData (false);
			if (response != null && response.GetString ("status") == "ok") {
				DEDebug.Log ("Secure connection established.");				
				secureConnectionEstablished = true;
				return;
			}
		}
		
		// This polls the in-flight handshake request, which fills responseData for the checks on
		// the next tick.
		Update_SessionEstablished ();
	}
	
	void Update_SessionEstablished ()
	{
		if (currentRequest != null) {
			if (currentRequest.isDone) {
				if (currentRequest.error == null) {
					_bytesReceived += currentRequest.bytesDownloaded;
					if (currentRequest.bytes != null && currentRequest.bytes.Length > 0) {
						responseData = DEObjectData.FromBytes (currentRequest.bytes);
					}

					currentRequest = null;					
					// No bytes or unparseable bytes both end here. The delegate is called directly
					// without Reset, so the session state is kept.
					if (responseData == null) {
						DEDebug.LogError ("Unable to parse received data");
						doErrorDelegate ("Error", "Unable to parse received data");
						return;
					}
				} else {
					DEDebug.LogError ("ClientSession - error: " + currentRequest.error);
					// Only a host-resolution failure gives the unreachable message; every other
					// transport error gives the generic one. Both reset the session.
					if (currentRequest.error.IndexOf ("Could not resolve host") >= 0) {
						DoError (Priralin.UIText.Get ("error"), Priralin.UIText.Get ("unable_to_reach_server"));
					} else {
						DoError (Priralin.UIText.Get ("info"), Priralin.UIText.Get ("sorry_an_error_happened"));
					}
					currentRequest = null;
					return;
				}
			} else {
				// Times out only for requests made through Request. After 60 seconds without
				// completion, a fresh MWWW is created from the same envelope.
				if (currentRequestData != null) {
					int waitTimeMax = 60;
					double timeWaited = (System.DateTime.Now.Subtract (currentRequestTime)).TotalSeconds;
					if (timeWaited > waitTimeMax) {
						DEDebug.LogError ("Timeout happened. Trying sending last request again.");
						IssueCurrentRequestData ();
					}
				}
			}
		}
	}

	void DoError (string title, string message)
	{
		Reset ();
		doErrorDelegate (title, message);
	}
	
	string GetGameURL ()
	{
		string cmdURL = null;
		if (serverAddress == null) {
			// Before an address is known, the URL comes from config key prefix + "_server_url",
			// e.g. prefix "eu" reads "eu_server_url". The prefix is taken from PlayerPrefs,
			// falling back to the config default.
			string serverPrefix = UnityEngine.PlayerPrefs.GetString ("server_prefix", Game.configFileContents.GetString ("default_server_prefix"));

			cmdURL = Game.configFileContents.GetString (serverPrefix + "_server_url");
			if (cmdURL == null) {
				DEDebug.LogError ("Invalid server_url in config file?");
				return null;
			}
		} else {
			cmdURL = "http://" + serverAddress;
		}
		cmdURL += "/game.aspx?r=";
		cmdURL += UnityEngine.Random.value;
		return cmdURL;
	}
			
	MWWW CreateWWW (DEObjectData request)
	{
		string url = GetGameURL ();
				
		byte[] bytes = request.ToBytes ();
		MWWW m = new MWWW (url, bytes);
		_bytesSent += bytes.Length;
		
		return m;
	}

	string URLEncode (string url)
	{
		// Only '+' is escaped, as "%2B"; all other characters pass through unchanged.
		return url.Replace ("+", "%2B");
	}
}
